using UnityEngine;

/// <summary>
/// Plays the rider's clips on the Animation beside it. While a gadget is equipped, the gadget's
/// version of each clip plays ("atv_ollie" for "ollie").
/// </summary>
public class PlayerAnimation : MonoBehaviour
{
	const float FADE_TIME = 0.1f;

	static readonly string[] CLIPS_BONK = { "bonk_air", "bonk", "bonk_grind", "bonk_grind_upsidedown" };

	Animation _animation;
	string _item = string.Empty;
	string _clip = "idle";

	void Awake()
	{
		_animation = GetComponent<Animation>();
	}

	void Play( string clip )
	{
		_clip = clip;
		_animation.CrossFade( _item + clip, FADE_TIME );
	}

	public void Play_Start()	{ Play( "start" ); }
	public void Play_Entry()	{ Play( "entry" ); }
	public void Play_Exit()		{ Play( "exit" ); }
	public void Play_Idle()		{ Play( "idle" ); }
	public void Play_Nav()		{ Play( "nav" ); }

	/// <summary>
	/// A jump plays the ollie; rolling off an edge (or dropping from the copter seat) plays the fall.
	/// </summary>
	public void Play_Ollie( bool jump, bool fromIdle )
	{
		Play( jump ? "ollie" : ( fromIdle ? "drop" : "fall" ) );
	}

	/// <summary>
	/// Left spins are backflips, right spins frontflips; the end of a spin goes back to the air pose.
	/// </summary>
	public void Play_Trick( bool start, bool left )
	{
		Play( start ? ( left ? "backflip" : "frontflip" ) : "air" );
	}

	public void Play_Grind( bool upsideDown )	{ Play( upsideDown ? "grind_upsidedown" : "grind" ); }
	public void Play_Slam( bool slam )			{ Play( slam ? "slam" : "air" ); }
	public void Play_Slide( bool slide )		{ Play( slide ? "slide" : "nav" ); }
	public void Play_Glider( bool open )		{ Play( open ? "glide" : "air" ); }

	/// <summary>
	/// Kind 0 is in the air, 1 on the ground, 2 on a rail, 3 upside down on a rail.
	/// </summary>
	public void Play_Bonk( int kind )			{ Play( CLIPS_BONK[kind] ); }

	/// <summary>
	/// A boost plays the boost clip; a boost ending on plain ground plays the charge clip.
	/// </summary>
	public void Play_Boost( bool boost, bool charge )
	{
		if( boost )
		{
			Play( "boost" );
		}
		else if( charge )
		{
			Play( "charge" );
		}
	}

	/// <summary>
	/// Poses the lean clip on its own layer, over whatever plays: 0 leans back, 0.5 is flat, 1
	/// leans forward.
	/// </summary>
	public void Set_Lean_Angle( float angle )
	{
		AnimationState lean = _animation["lean"];
		lean.layer = 1;
		lean.speed = 0f;
		lean.normalizedTime = angle;
		_animation.Blend( "lean", 1f, 0f );
	}

	/// <summary>
	/// Switches to the gadget's clips and plays its version of the current clip.
	/// </summary>
	public void SetItemAnims( PlayerPhysics.ItemFlags flag )
	{
		_item = flag.ToString().ToLowerInvariant() + "_";
		Play( _clip );
	}

	public void ResetItemAnims()
	{
		_item = string.Empty;
		Play( _clip );
	}
}

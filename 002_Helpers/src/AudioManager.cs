using UnityEngine;
using System.Collections;

public class AudioManager : MonoBehaviour
{
    // Enumeration of audio types
    public enum SourceType
    {
        PLAYER_ACTION, PLAYER_AMBIENT, PLAYER_STATE, PLAYER_ITEM, COPTER, COPTER_ALT,
        ENVIRONMENT, ENVIRONMENT_OBJECT, ENVIRONMENT_GLOBAL, LAVA, LAVA_ALT, COLLECTIBLE,
        MUSIC, USERINTERFACE, USERINTERFACE_ALT, USERINTERFACE_UNIQUE
    };

    public enum VolumeType
    {
        MUSIC, SFX
    };

    // Source Variables
    private GlobalAudio _globalAudio;
    private LevelAudio _levelAudio;
    private UIAudio _uiAudio;

    private AudioClip _music;
    private float _volumeSFX;
    private float _volumeMusic;

    private AudioManagerSource[] audioSources;

    // Instance of AudioManager
    static AudioManager _instance;
    public static AudioManager Instance { get { return _instance; } }

    public float VolumeSFX
    {
        get { return _volumeSFX; }
        set { AdjustVolume( VolumeType.SFX, value ); }
    }

    public float VolumeMusic
    {
        get { return _volumeMusic; }
        set { AdjustVolume( VolumeType.MUSIC, value ); }
    }

    void Awake()
    {
        if( _instance )
        {
#if UNITY_EDITOR
            Debug.LogWarning( "AudioManager.Awake(): Duplicate audio managers detected!" );
#endif
            Destroy( gameObject );
            return;
        }

        // Assign instance
        _instance = this;

        // Initialize Volumes
        if( PlayerPrefs.HasKey( "volumeSFX" ) )
        {
#if UNITY_EDITOR
            Debug.Log( "AudioManager.Awake(): Loading saved volume for SFX = " + PlayerPrefs.GetFloat( "volumeSFX" ) );
#endif
            _volumeSFX = PlayerPrefs.GetFloat( "volumeSFX" );
        }
        else
        {
            _volumeSFX = 0.6f;
            PlayerPrefs.SetFloat( "volumeSFX", 0.6f );
        }

        if( PlayerPrefs.HasKey( "volumeMusic" ) )
        {
#if UNITY_EDITOR
            Debug.Log( "AudioManager.Awake(): Loading saved volume for Music = " + PlayerPrefs.GetFloat( "volumeMusic" ) );
#endif
            _volumeMusic = PlayerPrefs.GetFloat( "volumeMusic" );
        }
        else
        {
            _volumeMusic = 0.6f;
            PlayerPrefs.SetFloat( "volumeMusic", 0.6f );
        }

        PlayerPrefs.Save();

        // Find the audio source prefab and instantiate an audio source for each type
        GameObject asObj;
        GameObject asPrefab = (GameObject)Resources.Load( "Audio/Global/AudioManagerSource", typeof( GameObject ) );

        audioSources = new AudioManagerSource[System.Enum.GetValues( typeof( SourceType ) ).Length];

        for( int i = 0; i < audioSources.Length; i++ )
        {
            asObj = (GameObject)Instantiate( asPrefab );
            asObj.transform.parent = gameObject.transform;
            asObj.name = ( (SourceType)i ) + "_Source";
            audioSources[i] = asObj.GetComponent<AudioManagerSource>();
        }

        // Load UI Audio
        asPrefab = (GameObject)Resources.Load( "Audio/Global/UI_Audio", typeof( GameObject ) );
        asObj = (GameObject)Instantiate( asPrefab );
        asObj.transform.parent = gameObject.transform;
        _uiAudio = asObj.GetComponent<UIAudio>();
        _uiAudio.Initialize();

        // Apply volumes for the loaded sources
        AdjustVolume( VolumeType.SFX, _volumeSFX );
        AdjustVolume( VolumeType.MUSIC, _volumeMusic );
    }

    // Unloads the current music and loads the menu or in-game music
    public IEnumerator LoadLevelMusic( bool menu = false )
    {
        // Unload Current Music
        if( _music )
        {
            audioSources[(int)SourceType.MUSIC].StopAudio();
            Resources.UnloadAsset( _music );
            _music = null;
        }

        yield return null;

        // Load New Music
        if( menu )
        {
#if UNITY_EDITOR
            Debug.Log( "Loading Menu Music..." );
#endif
            _music = (AudioClip)Resources.Load( "Audio/Music/MSTR_SnowFall_Menu_v1", typeof( AudioClip ) );
        }
        else
        {
#if UNITY_EDITOR
            Debug.Log( "Loading In-Game Music..." );
#endif
            _music = (AudioClip)Resources.Load( "Audio/Music/MSTR_SnowFall_InGame_V2", typeof( AudioClip ) );
        }

        if( _music == null )
        {
            Debug.Log( "Music was not loaded successfully" );
        }
        else
        {
            Debug.Log( "Music loaded successfully!" );
        }
    }

    // Loads the global audio & level audio for the given world
    public void LoadLevelAudio( string worldName )
    {
        GameObject asObj;
        GameObject asPrefab;

        // Load Global Audio
        asPrefab = (GameObject)Resources.Load( "Audio/Global/Global_Audio", typeof( GameObject ) );
        asObj = (GameObject)Instantiate( asPrefab );
        asObj.transform.parent = gameObject.transform;
        _globalAudio = asObj.GetComponent<GlobalAudio>();
        _globalAudio.Initialize();

        // Load Level Audio
        asPrefab = (GameObject)Resources.Load( "Audio/Level/" + worldName + "_Audio", typeof( GameObject ) );
        asObj = (GameObject)Instantiate( asPrefab );
        asObj.transform.parent = gameObject.transform;
        _levelAudio = asObj.GetComponent<LevelAudio>();
        _levelAudio.Initialize();
    }

    // Unloads the level-specific audio
    public void UnloadLevelAudio()
    {
        if( _levelAudio )
        {
            Destroy( _levelAudio.gameObject );
            _levelAudio = null;
        }

        if( _globalAudio )
        {
            Destroy( _globalAudio.gameObject );
            _globalAudio = null;
        }

        // Stop every source except music
        for( int i = 0; i < audioSources.Length; i++ )
        {
            if( i != (int)SourceType.MUSIC )
            {
                audioSources[i].StopAudio();
            }
        }
    }

    // Stops all audio sources
    public void StopAllAudio()
    {
        for( int i = 0; i < audioSources.Length; i++ )
        {
            audioSources[i].StopAudio();
        }
    }

    // Returns a random clip from the given array
    private AudioClip GetClip( AudioClip[] clips )
    {
        if( clips.Length > 0 )
        {
            return clips[Random.Range( 0, clips.Length )];
        }
        return null;
    }

    // Finds the correct audio to play based on the given audio type & key
    private void GetAudioGroup( SourceType source, string key, out AudioGroup ag )
    {
        switch( source )
        {
            case SourceType.PLAYER_ACTION:
                if( !_globalAudio.PlayerActionSFX.TryGetValue( key, out ag ) )
                {
#if UNITY_EDITOR
                    Debug.LogWarning( "AudioManager.GetAudioGroup(): No player action audio found with key = " + key );
#endif
                    return;
                }

                break;
            case SourceType.PLAYER_AMBIENT:
                if( !_globalAudio.PlayerAmbientSFX.TryGetValue( key, out ag ) )
                {
#if UNITY_EDITOR
                    Debug.LogWarning( "AudioManager.GetAudioGroup(): No player ambient audio found with key = " + key );
#endif
                    return;
                }

                break;
            case SourceType.PLAYER_STATE:

                if( !_globalAudio.PlayerStateSFX.TryGetValue( key, out ag ) )
                {
#if UNITY_EDITOR
                    Debug.LogWarning( "AudioManager.GetAudioGroup(): No player state audio found with key = " + key );
#endif
                    return;
                }

                break;

            case SourceType.PLAYER_ITEM:

                if( !_globalAudio.PlayerItemSFX.TryGetValue( key, out ag ) )
                {
#if UNITY_EDITOR
                    Debug.LogWarning( "AudioManager.GetAudioGroup(): No player item audio found with key = " + key );
#endif
                    return;
                }

                break;

            case SourceType.ENVIRONMENT:

                if( !_levelAudio.EnviroSFX.TryGetValue( key, out ag ) )
                {
#if UNITY_EDITOR
                    Debug.LogWarning( "AudioManager.GetAudioGroup(): No environment audio found with key = " + key );
#endif
                    return;
                }

                break;

            case SourceType.ENVIRONMENT_OBJECT:

                if( !_levelAudio.ObstacleSFX.TryGetValue( key, out ag ) )
                {
#if UNITY_EDITOR
                    Debug.LogWarning( "AudioManager.GetAudioGroup(): No environment object audio found with key = " + key );
#endif
                    return;
                }

                break;

            case SourceType.COPTER:
            case SourceType.COPTER_ALT:

                if( !_globalAudio.CopterSFX.TryGetValue( key, out ag ) )
                {
#if UNITY_EDITOR
                    Debug.LogWarning( "AudioManager.GetAudioGroup(): No helicopter audio found with key = " + key );
#endif
                    return;
                }

                break;

            case SourceType.LAVA:
            case SourceType.LAVA_ALT:

                if( !_globalAudio.LavaSFX.TryGetValue( key, out ag ) )
                {
#if UNITY_EDITOR
                    Debug.LogWarning( "AudioManager.GetAudioGroup(): No lava audio found with key = " + key );
#endif
                    return;
                }

                break;

            case SourceType.COLLECTIBLE:

                if( !_globalAudio.CollectibleSFX.TryGetValue( key, out ag ) )
                {
#if UNITY_EDITOR
                    Debug.LogWarning( "AudioManager.GetAudioGroup(): No collectible audio found with key = " + key );
#endif
                    return;
                }

                break;

            case SourceType.MUSIC:

                if( !_levelAudio.MusicSFX.TryGetValue( key, out ag ) )
                {
#if UNITY_EDITOR
                    Debug.LogWarning( "AudioManager.GetAudioGroup(): No music found with key = " + key );
#endif
                    return;
                }

                break;

            case SourceType.ENVIRONMENT_GLOBAL:
            case SourceType.USERINTERFACE:
            case SourceType.USERINTERFACE_ALT:
            case SourceType.USERINTERFACE_UNIQUE:

                if( !_uiAudio.UISFX.TryGetValue( key, out ag ) )
                {
#if UNITY_EDITOR
                    Debug.LogWarning( "AudioManager.GetAudioGroup(): No UI audio found with key = " + key );
#endif
                    return;
                }

                break;

            default:

#if UNITY_EDITOR
                Debug.LogWarning( "AudioManager.GetAudioGroup(): Unrecognized source type!" );
#endif
                ag = null;
                break;
        }
    }

    // Plays the specified audio
    public void PlayAudio( SourceType source, string key, bool loop = false, float pitch = 1.0f )
    {
        AudioGroup ag = null;

        GetAudioGroup( source, key, out ag );

        if( ag != null && ag.clips != null )
        {
            audioSources[(int)source].PlayAudio( GetClip( ag.clips ), ag.volume, loop, pitch );
        }
    }

    // Queues audio for the given source
    public void PlayAudioQueued( SourceType source, string key, bool loop, float pitch,
        float fadeIn, float fadeOut, float prevFadeOut, float delay, float volume = 1.0f )
    {
        AudioGroup ag = null;

        GetAudioGroup( source, key, out ag );

        if( ag != null && ag.clips != null )
        {
            audioSources[(int)source].PlayAudioQueued( GetClip( ag.clips ), ag.volume * volume,
                loop, pitch, fadeIn, fadeOut, prevFadeOut, delay );
        }
    }

    // Plays the given audio with pitch & volume control based on player speed
    public void PlaySpeedBasedAudio( PlayerPhysics player, SourceType source, string key, float fade, float delay,
        float pitchMin = 0.2f, float pitchMax = 1.0f )
    {
        AudioGroup ag = null;

        GetAudioGroup( source, key, out ag );

        if( ag != null && ag.clips != null )
        {
            audioSources[(int)source].PlaySpeedBasedAudio( player,
                GetClip( ag.clips ), ag.volume, true, pitchMin, pitchMax, fade, delay );
        }
    }

    // Fades audio to a specific volume based on distance from lava
    public void PlayDistanceBasedAudio( LavaController lava, SourceType source, string key,
        float volMin, float volMax )
    {
        AudioGroup ag = null;

        GetAudioGroup( source, key, out ag );

        if( ag != null && ag.clips != null )
        {
            audioSources[(int)source].PlayDistanceBasedAudio( lava,
                GetClip( ag.clips ), ag.volume, true, volMin, volMax );
        }
    }

    // Pauses or resumes all sources; music is lowered instead and UI audio keeps playing
    public void PauseAudio( bool pause )
    {
        for( int i = 0; i < audioSources.Length; i++ )
        {
            switch( (SourceType)i )
            {
                case SourceType.MUSIC:
                    if( pause )
                    {
                        audioSources[i].AdjustVolume( _volumeMusic * 0.2f );
                    }
                    else
                    {
                        audioSources[i].AdjustVolume( _volumeMusic );
                    }
                    break;
                case SourceType.USERINTERFACE:
                case SourceType.USERINTERFACE_ALT:
                case SourceType.USERINTERFACE_UNIQUE:
                    break;
                default:
                    audioSources[i].PauseAudio( pause );
                    break;
            }
        }
    }

    // Stops the audio of the specified source
    public void StopAudio( SourceType source )
    {
        audioSources[(int)source].StopAudio();
    }

    // Fades the audio of the specified source
    public void FadeAudio( SourceType source, float fade )
    {
        audioSources[(int)source].FadeAudio( fade );
    }

    // Adjusts the volume of the given audio type
    private void AdjustVolume( VolumeType t, float v )
    {
        switch( t )
        {
            case VolumeType.MUSIC:
                audioSources[(int)SourceType.MUSIC].AdjustVolume( v );
                _volumeMusic = v;
                break;
            case VolumeType.SFX:
                for( int i = 0; i < audioSources.Length; i++ )
                {
                    if( i != (int)SourceType.MUSIC )
                    {
                        audioSources[i].AdjustVolume( v );
                    }
                }
                _volumeSFX = v;
                break;
        }
    }

    public void PlayMusic( float fade = 0.0f )
    {
        if( _music != null && _uiAudio != null && !audioSources[(int)SourceType.MUSIC].IsPlaying )
        {
            if( fade > 0.0f )
            {
                audioSources[(int)SourceType.MUSIC].PlayAudioQueued( _music, _uiAudio.musicVolume, true, 1.0f, fade, 0.0f, 0.0f, 0.0f );
            }
            else
            {
                audioSources[(int)SourceType.MUSIC].PlayAudio( _music, _uiAudio.musicVolume, true, 1.0f );
            }
        }
    }
}

/*
 * Builds the gadget screen and runs its purchase flow. InitializePanel creates one tile and one 3D
 * preview for each gadget type and sizes the layout to the screen. RedrawGadget then shows the
 * selected tile's name, level, stats and price. A purchase tap goes through OnButton_Purchase,
 * which picks rush, upgrade or unlock from the tile's state. Each path checks the save data's
 * transaction flag, spends gadgetCost, asks the save data to craft, rush or unlock, and then
 * refreshes the tile and plays effects. In a level, DisplayGadgets may first reveal newly earned
 * gadgets and run scripted tutorials, whose coroutines wait on the unlockProgress and
 * tutorialProgress flags.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// The enable hooks, selection and refresh code index gadgetObjects and gadgetPreviews by the
/// integer value of an ItemFlags type. They therefore depend on InitializePanel having built one
/// entry per type, in enum order.
/// </summary>
public class PanelGadget : _PanelBase {

	/// <summary>
	/// Width added to the full-width backgrounds, used as the grid's inset from the left edge, and
	/// subtracted for the out-of-game scroll clip width.
	/// </summary>
	public const float WIDTH_CORNERS = 150f;
	/// <summary>
	/// Subtracted from the screen width to get widthA, the space left beside the monitor. widthA
	/// sizes the info background and the lock overlay.
	/// </summary>
	public const float WIDTH_MONITOR = 565f;
	/// <summary>
	/// Divisor that turns widthA into a whole count of tile slots for sizing the info background.
	/// </summary>
	public const float WIDTH_GADGET = 210f;

	public UIPanel dragPanel;
	public UIGrid grid;

	public UILabel labelTitle;
	public UILabel labelDescName;
	public UILabel labelLevel;
	public UILabel labelPrice;
	public UILabel labelPriceButton;
	public UILabel labelUnlock;
	public UILabel labelUpgradeMax;
	public UILabel labelLocked;
	public UISprite spritePrice;
	public UISprite spritePriceIcon;
	public UISprite spriteInfoBkg;
	public UISprite spriteMonitorBkg;
	public UISprite spriteUpgradeBkg;
	public UISprite spriteHighlight;
	public UISprite spriteTitleRight;
	public UISprite spriteTitleLeft;
	public UISprite spriteLocked;
	public UISprite spriteLockedIcon;
	public UIScrollBar scrollBar;
	public UIProgressBar upgradeBar;

	public Animation glowAnim;

	public ParticleSystem purchaseVFX;
	public ParticleSystem unlockVFX;
	public ParticleSystem upgradeVFX;
	public ParticleSystem unlockPurchaseVFX;

	/// <summary>
	/// Stat rows filled by RedrawGadget. The position tables there have three entries, one per row.
	/// </summary>
	public GadgetStatObject[] gadgetStatObjs;

	public GameObject monitorObjs;

	public GameObject titleObjs;

	public GameObject gadgetObjs;

	public GameObject infoObjs;

	public Transform selectObjs;

	public UISprite[] spriteBackgrounds;

	/// <summary>
	/// The inspector only needs element 0, which is used as the template. InitializePanel replaces
	/// the array with one tile per gadget type, so index i holds the tile for (ItemFlags)i.
	/// </summary>
	public GadgetObject[] gadgetObjects;
	public Material materialLocked;

	public GameObject tutorialBlock;
	public GameObject tutorialCollider;
	public ParticleSystem tutorialVFX;

	/// <summary>
	/// Null until InitializeSelectedGadget runs. RedrawGadget, RefreshGadget, the tutorials and the
	/// purchase coroutines all dereference it.
	/// </summary>
	private GadgetObject selectedGadget;
	/// <summary>
	/// Parallel to gadgetObjects: element i is the preview for (ItemFlags)i.
	/// </summary>
	private GadgetPreviewObject[] gadgetPreviews;

	/// <summary>
	/// Written by RedrawGadget only while the selected level is below 3. At max level it keeps
	/// whatever cost was stored last. The purchase coroutines and ShowCurrencyPopup read it.
	/// </summary>
	private Cost gadgetCost;

	/// <summary>
	/// True when a LevelManager exists. It enables the gadget highlights, the unlock reveal and the
	/// tutorials.
	/// </summary>
	private bool inGame;

	/// <summary>
	/// Set by OnButton_TutorialProgress and polled by TutorialProgress.
	/// </summary>
	private bool tutorialProgress;
	/// <summary>
	/// Set by OnSpringFinished when the scroll spring ends, and polled by ShowGadget.
	/// </summary>
	private bool unlockProgress;
	/// <summary>
	/// True for the duration of DelayedUnlockEffect. While set, taps on tiles are ignored and
	/// RedrawGadget leaves the lock overlay to the fade.
	/// </summary>
	private bool unlockEffect;

	/// <summary>
	/// Assigned in InitializePanel, so Instance is null until then.
	/// </summary>
	private static PanelGadget _instance;
	public static PanelGadget Instance { get { return _instance; } }

	public bool EffectActive { get { return unlockEffect; } }

	private List<PlayerPhysics.ItemFlags> unlockedGadgets;

	/// <summary>
	/// Maps a gadget type to its icon sprite name. Any type not listed, None included, falls back
	/// to the safety gear icon.
	/// </summary>
	public static string GetGadgetSprite(PlayerPhysics.ItemFlags type) {
		switch (type) {
			case PlayerPhysics.ItemFlags.BailShield: return "UI_Gadget_Icon_SafetyGear";
			case PlayerPhysics.ItemFlags.Magnet: return "UI_Gadget_Icon_MagnetBoard";
			case PlayerPhysics.ItemFlags.Glider: return "UI_Gadget_Icon_HangGlider";
			case PlayerPhysics.ItemFlags.SnowMobile: return "UI_Gadget_Icon_Snowmobile";
			case PlayerPhysics.ItemFlags.GrindBooster: return "UI_Gadget_Icon_GrindBooster";
			case PlayerPhysics.ItemFlags.SlamBooster: return "UI_Gadget_Icon_BionicArm";
			case PlayerPhysics.ItemFlags.FlipBooster: return "UI_Gadget_Icon_FlipBooster";
			case PlayerPhysics.ItemFlags.GoldBoard: return "UI_Gadget_Icon_PointsMultiplier";
			case PlayerPhysics.ItemFlags.ATV: return "UI_Gadget_Icon_ATV";
		}
		return "UI_Gadget_Icon_SafetyGear";
	}

	/// <summary>
	/// Builds the level text: -1 reads as locked, 0 as unlocked but not built, 3 as max. Any other
	/// level appends the number, so 2 gives the localized "GadgetLevel" text followed by " 2".
	/// </summary>
	private string GetGadgetLevel(int level) {
		switch (level) {
			case -1: 	return Localization.Get("GadgetLevelLocked");
			case 0: 	return Localization.Get("GadgetLevelUnlocked");
			case 3: 	return Localization.Get("GadgetLevelMax");
		}
		return Localization.Get("GadgetLevel")+" "+level;
	}

	/// <summary>
	/// Returns a localization key rather than text. A state not listed yields a key beginning with
	/// "!!GadgetStatus".
	/// </summary>
	private string GetGadgetStatus(GadgetObject.GadgetState state, bool highlight) {
		switch (state) {
			case GadgetObject.GadgetState.AVAILABLE:
			case GadgetObject.GadgetState.AVAILABLE_MAX: 	return "GadgetStatusAvailable";
			case GadgetObject.GadgetState.BUILDING: 		return "GadgetStatusBuilding";
			case GadgetObject.GadgetState.UPGRADING: 		return "GadgetStatusUpgrading";
			case GadgetObject.GadgetState.UNLOCKED: 		return "GadgetStatusUnlocked";
			case GadgetObject.GadgetState.LOCKED: 			return "GadgetStatusLocked";
		}
		return "!!GadgetStatus"+state.ToString();
	}

	/// <summary>
	/// Returns the prefab name that InitializePanel loads from Prefabs/UI/Gadgets/.
	/// </summary>
	private string GetGadgetPreview(PlayerPhysics.ItemFlags type) {
		switch (type) {
			case PlayerPhysics.ItemFlags.BailShield: 	return "GadgetPreview_SafetyGear";
			case PlayerPhysics.ItemFlags.Magnet: 		return "GadgetPreview_MagnetBoard";
			case PlayerPhysics.ItemFlags.Glider: 		return "GadgetPreview_HangGlider";
			case PlayerPhysics.ItemFlags.SnowMobile: 	return "GadgetPreview_Snowmobile";
			case PlayerPhysics.ItemFlags.GrindBooster: 	return "GadgetPreview_GrindBooster";
			case PlayerPhysics.ItemFlags.SlamBooster: 	return "GadgetPreview_BionicArm";
			case PlayerPhysics.ItemFlags.FlipBooster: 	return "GadgetPreview_Gyroscope";
			case PlayerPhysics.ItemFlags.GoldBoard: 	return "GadgetPreview_GoldenBoard";
			case PlayerPhysics.ItemFlags.ATV: 			return "GadgetPreview_ATV";
		}
		return "!!"+type.ToString();
	}

	/// <summary>
	/// Returns the localization key for the price button. AVAILABLE_MAX gives an empty key, and
	/// rush is offered both while building and while upgrading.
	/// </summary>
	private string GetButtonText(GadgetObject.GadgetState state, int level) {
		switch (state) {
			case GadgetObject.GadgetState.AVAILABLE: 		return "GadgetButtonUpgrade";
			case GadgetObject.GadgetState.AVAILABLE_MAX: 	return string.Empty;
			case GadgetObject.GadgetState.BUILDING: 		
			case GadgetObject.GadgetState.UPGRADING: 		return "GadgetButtonRush";
			case GadgetObject.GadgetState.UNLOCKED: 		return "GadgetButtonBuild";
			case GadgetObject.GadgetState.LOCKED: 			return "GadgetButtonUnlock";
		}
		return "!!GadgetStatus"+state.ToString();
	}

	/// <summary>
	/// Derives a tile's state from its saved level and crafting flag. While crafting, level 0 means
	/// a first build and any other level means an upgrade. Otherwise -1 is locked, 0 is unlocked
	/// awaiting a build, 5 is max, and any other level is available, so level 2 with no craft
	/// running gives AVAILABLE.
	/// </summary>
	private GadgetObject.GadgetState GetGadgetState(int level, PlayerPhysics.ItemFlags type) {
		if (GameManager.SaveData.IsGadgetCrafting(type)) {
			switch (level) {
				case 0: 	return GadgetObject.GadgetState.BUILDING;
				default: 	return GadgetObject.GadgetState.UPGRADING;
			}
		} else {
			switch (level) {
				case -1: 	return GadgetObject.GadgetState.LOCKED;
				case 0: 	return GadgetObject.GadgetState.UNLOCKED;
				case 5: 	return GadgetObject.GadgetState.AVAILABLE_MAX;
				default: 	return GadgetObject.GadgetState.AVAILABLE;
			}
		}
	}

	/// <summary>
	/// Sets up the panel: creates all tiles and previews, places the monitor and title, sizes
	/// backgrounds, clip region and grid for UIManager.RelativeSize, and subscribes to craft
	/// completion.
	/// </summary>
	public override void InitializePanel() {
		_instance = this;
		inGame = LevelManager.Instance != null;

		//create gadgets
		PlayerPhysics.ItemFlags type;
		GadgetObject tmp = null;
		GadgetPreviewObject prev = null;
		GameObject obj;
		// The first inspector tile is the clone template and is itself reused as tile 0 instead of
		// being instantiated.
		GameObject gadget = gadgetObjects[0].gameObject;
		int lvl;

		List<GadgetObject> objArray = new List<GadgetObject>();
		List<GadgetPreviewObject> prevArray = new List<GadgetPreviewObject>();

		// Each loop index is cast straight to ItemFlags, so tiles are created for enum values 0 to
		// count-1, one fewer than the enum holds.
		int count = Enum.GetValues(typeof(PlayerPhysics.ItemFlags)).Length - 1;
		for (int i = 0; i < count; i++) {
			if (i > 0) {
				obj = Instantiate(gadget, Vector3.zero, Quaternion.identity) as GameObject;
				obj.name = i + "_Gadget";
				obj.transform.parent = grid.transform;
				// The tutorial code restores tiles to this 0.9 scale after pulsing them.
				obj.transform.localScale = Vector3.one * 0.9f;
				tmp = obj.GetComponent<GadgetObject>();
			} else {
				tmp = gadgetObjects[0];
			}

			type = (PlayerPhysics.ItemFlags)i;
			lvl = GameManager.SaveData.GetGadgetLevel(type);
			tmp.InitializeGadget(type, GetGadgetSprite(type), lvl, GetGadgetState(lvl, type));
			objArray.Add(tmp);

			// Loads the preview prefab for this type and parents it under the monitor. A negative
			// level shows it with materialLocked.
			GameObject prefab = Resources.Load("Prefabs/UI/Gadgets/"+GetGadgetPreview((PlayerPhysics.ItemFlags)i), typeof(GameObject)) as GameObject;
			obj = Instantiate(prefab) as GameObject;
			prev = obj.GetComponent<GadgetPreviewObject>();
			prev.Initialize(monitorObjs.transform);
			prev.UpdatePreviewMaterial(lvl < 0, materialLocked);
			prevArray.Add(prev);
		}
		// Replaces the inspector array, so from here on gadgetObjects[i] belongs to type i.
		gadgetObjects = objArray.ToArray();
		gadgetPreviews = prevArray.ToArray();

		float width = UIManager.RelativeSize.x;
		float height = UIManager.RelativeSize.y;

		// Puts the monitor at the right edge and the title at the top-left corner, using the
		// centred coordinates of the relative screen size.
		monitorObjs.transform.localPosition = new Vector3(width/2f, 0f, 0f);
		titleObjs.transform.localPosition = new Vector3(-width/2f, height/2f, 0f);

		// These fields are null from here on, so no later method can use them.
		monitorObjs = null;
		titleObjs = null;

		//set backgrounds
		foreach (UISprite sprite in spriteBackgrounds)
			sprite.width = (int)width+(int)WIDTH_CORNERS;

		//adjust monitor UI and grid panel
		float widthA = width - WIDTH_MONITOR;

		// Pins the right title piece to the screen's right edge, then stretches the left piece to
		// reach it. With width 1136 and a left x of -400, the width is 568 - 400 + 568 = 736.
		Vector3 pos = spriteTitleRight.cachedTransform.localPosition;
		pos.x = width/2f;
		spriteTitleRight.cachedTransform.localPosition = pos;
		pos = spriteTitleLeft.cachedTransform.localPosition;
		spriteTitleLeft.width = (int)(width/2f + pos.x + (spriteTitleRight.cachedTransform.localPosition.x));

		// Number of tile slots beside the monitor, at least 2. With width 1136, widthA is 571 and
		// 571/210 is 2.72, which truncates to 2 and gives an info width of 400. With width 2000,
		// the same steps give 6 slots and 1200.
		int amount = (int)Mathf.Max((widthA/WIDTH_GADGET), 2f);
		spriteInfoBkg.width = 200 * amount;

		// The clip width is region.z. In game it is width - 300. Out of game the panel also shifts
		// 75 right and clips to width - 150.
		Vector4 region = dragPanel.baseClipRegion;
		if (inGame) {
			region.z = width - 300f;
		} else {
			Vector3 poss = dragPanel.cachedTransform.localPosition;
			poss.x+= 75f;
			dragPanel.cachedTransform.localPosition = poss;
			region.z = width - WIDTH_CORNERS;
		}
		dragPanel.baseClipRegion = region;

		Vector3 gridPos = grid.transform.localPosition;
		// The grid starts WIDTH_CORNERS in from the left screen edge.
		gridPos.x = -width/2f + WIDTH_CORNERS;
		grid.transform.localPosition = gridPos;

		// The lock overlay covers the area beside the monitor plus 50.
		spriteLocked.width = (int)widthA + 50;

		// Also unused after layout, and null from here on.
		spriteInfoBkg = null;
		spriteBackgrounds = null;

		//event subscriptions
		GameManager.OnCraftComplete += OnCraftComplete;

		//set label text
		labelTitle.text = Localization.Get("GadgetTitleGrid");
	}

	/// <summary>
	/// Highlights the gadgets listed by ObjectManager (in game only), using each type's integer
	/// value as the tile index. It then re-reads every tile's level and state from save data and
	/// starts DisplayGadgets.
	/// </summary>
	public override void PrepareEnablePanel(bool instant) {
		if (inGame) {
			PlayerPhysics.ItemFlags[] gadgets = ObjectManager.Instance.GadgetHighlights;
			if (gadgets != null) {
				for (int i = 0; i < gadgets.Length; i++) {
					gadgetObjects[(int)gadgets[i]].HighlightGadget();
				}
			}
		}
		//update gadgets
		for (int i = 0; i < gadgetObjects.Length; i++) {
			PlayerPhysics.ItemFlags type = gadgetObjects[i].GadgetType;
			int lvl = GameManager.SaveData.GetGadgetLevel(type);
			gadgetObjects[i].UpdateGadget(lvl, GetGadgetState(lvl, type));
		}
		AudioManager.Instance.PlayAudio(AudioManager.SourceType.USERINTERFACE_UNIQUE, "Gadget_View");
		StartCoroutine("DisplayGadgets");
	}

	/// <summary>
	/// Scrolls the grid to the current gadget, treating None as BailShield. The same mapping is
	/// used in InitializeSelectedGadget.
	/// </summary>
	public override void EnablePanel() {
		int gadgetType = (int)(GameManager.PersistentData.CurrentGadget == PlayerPhysics.ItemFlags.None ? PlayerPhysics.ItemFlags.BailShield : GameManager.PersistentData.CurrentGadget);
		StartCoroutine("ShowGadget", gadgetObjects[gadgetType].transform);
	}

	/// <summary>
	/// Stops and clears three of the particle systems and clears unlockEffect, so a panel closed
	/// mid-unlock does not keep blocking selection.
	/// </summary>
	public override void PrepareDisablePanel(bool instant) {
		unlockEffect = false;
		purchaseVFX.Stop();
		purchaseVFX.Clear();
		unlockPurchaseVFX.Stop();
		unlockPurchaseVFX.Clear();
		upgradeVFX.Stop();
		upgradeVFX.Clear();
	}

	/// <summary>
	/// Chooses between the tutorials and the normal path. Outside a level the tutorial state is
	/// forced to NONE. The select tutorial runs only while its PlayerPrefs key is missing; once the
	/// key exists, control falls through to the normal path. The purchase tutorial runs only if the
	/// Magnet has level 0 or below and is not crafting. The upgrade tutorial runs only if
	/// BailShield is at exactly level 1.
	/// </summary>
	private IEnumerator DisplayGadgets() {
		UIManager.TutorialState tutState = inGame ? UIManager.Instance.StateTutorial : UIManager.TutorialState.NONE;
		switch (tutState) {
			case UIManager.TutorialState.GADGET_SELECT: {
				if (!PlayerPrefs.HasKey("tutorialGadgetSelect")) {
					InitializeSelectedGadget();
					StartCoroutine("StartTutorial", tutState);
					yield break;
				}
				break;
			}

			case UIManager.TutorialState.GADGET_PURCHASE: {
				InitializeSelectedGadget();
				yield return StartCoroutine("UnlockGadgets");
				PlayerPhysics.ItemFlags gadgetToPurchase = PlayerPhysics.ItemFlags.Magnet;
				if (GameManager.SaveData.GetGadgetLevel(gadgetToPurchase) <= 0 && !GameManager.SaveData.IsGadgetCrafting(gadgetToPurchase)) {
					StartCoroutine("StartTutorial", tutState);
				}
				yield break;
			}

			case UIManager.TutorialState.GADGET_UPGRADE: {
				InitializeSelectedGadget();
				yield return StartCoroutine("UnlockGadgets");
				if (GameManager.SaveData.GetGadgetLevel(PlayerPhysics.ItemFlags.BailShield) == 1)
					StartCoroutine("StartTutorial", tutState);
				yield break;
			}
		}

		// Normal path: select the current gadget, then reveal any newly earned gadgets, but only
		// in a level.
		InitializeSelectedGadget();
		if (inGame)
			StartCoroutine("UnlockGadgets");
	}

	/// <summary>
	/// Selects the current gadget (None maps to BailShield). Its preview is hidden first;
	/// RedrawGadget then displays the selected preview again and fills the info area.
	/// </summary>
	private void InitializeSelectedGadget() {
		int gadgetType = (int)(GameManager.PersistentData.CurrentGadget == PlayerPhysics.ItemFlags.None ? PlayerPhysics.ItemFlags.BailShield : GameManager.PersistentData.CurrentGadget);
		//select default gadget
		selectedGadget = gadgetObjects[gadgetType];
		gadgetPreviews[gadgetType].Display(false);
		RedrawGadget();
		UIManager.Instance.UpdateSelectedGadget(selectedGadget);
	}

	/// <summary>
	/// Reveals each newly earned gadget in enum order, not list order. A screen-sized collider 50
	/// larger than the screen blocks input while each one shows a popup, scrolls into view, is
	/// saved, plays its VFX and, after 2 seconds, swaps its preview to the unlocked material.
	/// </summary>
	private IEnumerator UnlockGadgets() {
		List<PlayerPhysics.ItemFlags> unlockedGadgets = GameManager.GadgetData.GetGadgetsToUnlock();
		if (unlockedGadgets.Count > 0) {
			tutorialBlock.SetActive(true);
			BoxCollider box = tutorialBlock.GetComponent<BoxCollider>();
			box.size = new Vector3(UIManager.RelativeSize.x + 50f, UIManager.RelativeSize.y + 50f, 1f);

			// Waits one second after raising the input block before the first reveal starts.
			yield return new WaitForSeconds(1f);

			PlayerPhysics.ItemFlags gadgetType = PlayerPhysics.ItemFlags.None;
			int gadgetMax = Enum.GetValues(typeof(PlayerPhysics.ItemFlags)).Length-1;
			for (int i = 0; i < gadgetMax; i++) {
				gadgetType = (PlayerPhysics.ItemFlags)i;
				if (unlockedGadgets.Contains(gadgetType)) {
					//info popup
					UIManager.Instance.ShowPopup(PanelPopup.PopupType.GADGET, "GadgetName"+gadgetType, "GadgetUnlock"+gadgetType, null);

					//show gadget
					yield return StartCoroutine("ShowGadget", gadgetObjects[i].transform);

					//save
					yield return StartCoroutine(GameManager.SaveData.UnlockGadget(gadgetType, false, null));

					//play vfx
					unlockVFX.transform.position = gadgetObjects[i].transform.position;
					// Moves the VFX 10 units toward the camera in local z so it draws in front of
					// the tile.
					unlockVFX.transform.localPosition += new Vector3(0f, 0f, -10f);
					unlockVFX.Play();
					// Tells the tile itself that it is now unlocked, while the effect plays over
					// it.
					gadgetObjects[i].UnlockGadget();

					yield return new WaitForSeconds(2f);

					// The preview keeps its locked material until the two-second effect has
					// finished.
					gadgetPreviews[i].UpdatePreviewMaterial(false, null);
				}
			}
			if (unlockedGadgets.Count > 0) {
				//tutorial
				yield return 0;
				// After the reveals, the last unlocked gadget in the list is selected. Its tile's
				// reveal can end a frame later than this, so the tile is set to its unlocked level first.
				gadgetObjects[(int)unlockedGadgets[unlockedGadgets.Count-1]].UpdateGadget(1, GadgetObject.GadgetState.AVAILABLE);
				OnButton_Select(gadgetObjects[(int)unlockedGadgets[unlockedGadgets.Count-1]].gameObject);

				//save and retain
				GameManager.SaveData.Save();
			}

			// Waits one frame after the reveals before lowering the input block.
			yield return 0;
			tutorialBlock.SetActive(false);
		}
	}

	/// <summary>
	/// Scrolls the grid until target sits at the panel's centre and waits for the spring to finish.
	/// The offset is measured in the panel's local space, and axes the scroll view cannot move are
	/// zeroed. For example, a target at local x 700 with the centre at x 300 gives an offset of
	/// 400, so the panel springs to localPosition.x - 400.
	/// </summary>
	private IEnumerator ShowGadget(Transform target) {
		Transform panelTrans = dragPanel.cachedTransform;
		UIScrollView mDrag = dragPanel.GetComponent<UIScrollView>();

		Vector3[] corners = dragPanel.worldCorners;
		Vector3 panelCenter = (corners[2] + corners[0]) * 0.5f;

		Vector3 cp = panelTrans.InverseTransformPoint(target.position);
		Vector3 cc = panelTrans.InverseTransformPoint(panelCenter);
		Vector3 localOffset = cp - cc;

		if (!mDrag.canMoveHorizontally) localOffset.x = 0f;
		if (!mDrag.canMoveVertically) localOffset.y = 0f;
		localOffset.z = 0f;

		float springStrength = 6f;
		SpringPanel.Begin(dragPanel.cachedGameObject, panelTrans.localPosition - localOffset, springStrength, false).onFinished = OnSpringFinished;

		// Reset just before waiting, so an earlier spring's finish is not counted. The loop exits
		// only when OnSpringFinished runs.
		unlockProgress = false;
		while (!unlockProgress)
			yield return 0;
	}

	private void OnSpringFinished() {
		unlockProgress = true;
	}

	/// <summary>
	/// Redraws the info area for selectedGadget: the name (with a locked variant), the level text,
	/// the glow, the lock overlay, the stat rows, the price button, the preview and the upgrade
	/// bar. Level 3 or more counts as max here, and levels above 1 pick an idle glow clip, so level
	/// 2 plays "PanelGadget_Glow_Idle_02".
	/// </summary>
	private void RedrawGadget() {
		PlayerPhysics.ItemFlags type = selectedGadget.GadgetType;
		int level = selectedGadget.GadgetLevel;
		bool locked = level < 0;
		bool isMax = level >= 3;

		labelDescName.text = Localization.Get("GadgetName"+(locked ? "Locked" : string.Empty)+type.ToString());
		labelLevel.text = GetGadgetLevel(level);

		glowAnim.Play((level > 1) ? "PanelGadget_Glow_Idle_0"+level : "PanelGadget_Glow_Off");

		//if locked, show unlock background and text
		if (locked) {
			labelUnlock.text = Localization.Get("GadgetDescLocked"+type.ToString());
			spriteUpgradeBkg.enabled = true;
			// While the unlock fade runs, the overlay and label are left alone so
			// DelayedUnlockEffect can fade and hide them.
			if (!unlockEffect) {
				labelUnlock.enabled = true;
				spriteLocked.gameObject.SetActive(true);
			}
		} else {
			spriteUpgradeBkg.enabled = false;
			if (!unlockEffect) {
				labelUnlock.enabled = false;
				spriteLocked.gameObject.SetActive(false);
			}
		}

		// The highlight only shows on gadgets that have been built (level above 0).
		spriteHighlight.enabled = level > 0 && selectedGadget.GadgetHighlight;
		labelDescName.color = locked ? Color.black : Color.white;
		spriteMonitorBkg.color = locked ? new Color(1f, 0.95f, 0f, 1f) : new Color(0.2f, 0.24f, 0.31f, 1f);

		//move select objects and reset localpos
		selectObjs.parent = selectedGadget.transform;
		// The selection marker is reparented to the chosen tile and zeroed so it sits on that
		// tile.
		selectObjs.localPosition = Vector3.zero;

		//update each gadgets stat
		int i = 0;
		GadgetStat[] gadgStats = GameManager.GadgetData.GetGadgetStats(type);
		List<Vector3> positions = null;
		// Picks row positions by stat count, and a y of -1000 parks unused rows off screen. With 2
		// stats, the rows sit at 155 and 30 and the third is parked. Any other count leaves
		// positions null.
		switch (gadgStats.Length) {
			case 1: 	positions = new List<Vector3>(){new Vector3(0f, 70f, 0f), new Vector3(0f, -1000f, 0f), new Vector3(0f, -1000f, 0f)};
						break;
			case 2: 	positions = new List<Vector3>(){new Vector3(0f, 155f, 0f), new Vector3(0f, 30f, 0f), new Vector3(0f, -1000f, 0f)};
						break;
			case 3: 	positions = new List<Vector3>(){new Vector3(0f, 196f, 0f), new Vector3(0f, 101f, 0f), new Vector3(0f, 6f, 0f)};
						break;
		}

		for (i = 0; i < gadgStats.Length; i++) {
			gadgetStatObjs[i].UpdateGadgetStat(gadgStats[i], "GadgetStat"+type+(i+1), level, positions[i]);
		}
		for (i = gadgStats.Length-1; i < gadgetStatObjs.Length; i++) {
			gadgetStatObjs[i].UpdateGadgetStat(positions[i]);
		}

		//update purchase button
		if (!isMax) {
			// Cost and button text are only refreshed below max. At max, the price group is hidden
			// and the max label is shown.
			gadgetCost = GameManager.GadgetData.GetGadgetCost(type);

			// The n0 format groups thousands with no decimals, so 12500 shows as "12,500" in
			// cultures that use a comma.
			labelPrice.text = string.Format("{0:n0}", gadgetCost.Amount);
			labelPriceButton.text = Localization.Get(GetButtonText(selectedGadget.State, level));

			spritePriceIcon.spriteName = StoreObject.GetPriceSprite(gadgetCost.CType);
			// The price button is the parent of spritePrice. The tutorial also targets and pulses
			// this parent.
			spritePrice.cachedTransform.parent.gameObject.SetActive(true);
			labelPriceButton.enabled = true;
			labelUpgradeMax.enabled = false;
		} else {
			spritePrice.cachedTransform.parent.gameObject.SetActive(false);
			labelPriceButton.enabled = false;
			labelUpgradeMax.enabled = true;
		}

		//update monitor
		gadgetPreviews[(int)selectedGadget.GadgetType].Display(true);

		//update upgrade bar
		upgradeBar.value = (float)level/3f;
		// The bar value above is level/3, so level 2 fills to about 0.67. From level 3 up, the
		// fill switches to the MAX sprite.
		upgradeBar.foregroundWidget.GetComponent<UISprite>().spriteName = (level < 3) ? "UI_GadgetUpgrade_Fill" : "UI_GadgetUpgrade_MAX";
	}

	private void RedrawAllGadgets() {

	}

	/// <summary>
	/// Raises a full-screen input block and enables tutorialCollider, the single tap target, then
	/// runs one tutorial. The purchase tutorial drives the Magnet tile and the upgrade tutorial
	/// drives tile 0. Afterwards it stops the VFX, hides both objects and shrinks the block's box
	/// to zero.
	/// </summary>
	private IEnumerator StartTutorial(UIManager.TutorialState tutorial) {
		tutorialBlock.SetActive(true);
		tutorialCollider.SetActive(true);

		BoxCollider box = tutorialBlock.GetComponent<BoxCollider>();
		box.size = new Vector3(UIManager.RelativeSize.x + 50f, UIManager.RelativeSize.y + 50f, 1f);

		switch (tutorial) {
			case UIManager.TutorialState.GADGET_SELECT: {
				yield return StartCoroutine("TutorialSelect");
				break;
			}
			case UIManager.TutorialState.GADGET_PURCHASE: {
				yield return StartCoroutine("TutorialUpgrade", (int)PlayerPhysics.ItemFlags.Magnet);
				break;
			}
			case UIManager.TutorialState.GADGET_UPGRADE: {
				yield return StartCoroutine("TutorialUpgrade", 0);
				break;
			}
		}

		tutorialVFX.Stop();
		tutorialVFX.Clear();
		tutorialBlock.SetActive(false);
		tutorialCollider.SetActive(false);

		box.size = new Vector3(0f, 0f, 0f);
	}

	/// <summary>
	/// Waits until OnButton_TutorialProgress sets the flag. It clears the flag first so a tap made
	/// before this step does not count.
	/// </summary>
	private IEnumerator TutorialProgress() {
		tutorialProgress = false;
		while (!tutorialProgress)
			yield return 0;
	}

	/// <summary>
	/// Shows two popups and waits for a tap on a 200 by 200 target in the bottom-right corner. It
	/// then records completion and asks the level to start the game.
	/// </summary>
	private IEnumerator TutorialSelect() {
		glowAnim.Play("PanelGadget_Glow_Off");
		yield return new WaitForSeconds(0.5f);
		UIManager.Instance.ShowPopup(PanelPopup.PopupType.GADGET, "TutorialGadgetSelectTitle", "TutorialGadgetSelect1", null);
		// Waits until the first popup has been dismissed before moving on.
		while (UIManager.Instance.PopupActive) {
			yield return null;
		}
		yield return new WaitForSeconds(0.25f);

		//show gadget
		int gadgetToUpgrade = 0;
		// With gadgetToUpgrade 0, Mathf.Max(0, -1) picks tile 0.
		yield return StartCoroutine("ShowGadget", gadgetObjects[Mathf.Max(0, gadgetToUpgrade-1)].transform);
		// Places the target 100 in from the bottom-right corner. On a 1136 by 640 relative size,
		// that is (468, -220).
		tutorialCollider.transform.localPosition = new Vector3(UIManager.RelativeSize.x/2f - 100f, -UIManager.RelativeSize.y/2f + 100f, 0f);

		tutorialVFX.Stop();
		tutorialVFX.Clear();

		BoxCollider box = tutorialCollider.GetComponent<BoxCollider>();
		box.size = new Vector3(200f, 200f, 1f);

		UIManager.Instance.ShowPopup(PanelPopup.PopupType.GADGET, "TutorialGadgetSelectTitle", "TutorialGadgetSelect2", null);
		yield return null;

		tutorialVFX.Play();

		yield return StartCoroutine("TutorialProgress");

		tutorialVFX.Stop();
		tutorialVFX.Clear();

		// Once set, DisplayGadgets skips this tutorial on later visits.
		PlayerPrefs.SetInt("tutorialGadgetSelect", 1);

		LevelManager.Instance.AttemptStateChange(LevelManager.LevelState.GAME_START);
	}

	/// <summary>
	/// Clears the info area and pulses tile 0 until it is tapped, then selects it, redraws, and
	/// finishes like TutorialSelect with the bottom-right target.
	/// </summary>
	private IEnumerator TutorialSelect2() {
		labelDescName.text = string.Empty;
		spriteHighlight.enabled = false;
		labelLevel.text = string.Empty;
		labelUnlock.enabled = false;
		spriteUpgradeBkg.enabled = false;

		selectObjs.gameObject.SetActive(false);
		glowAnim.Play("PanelGadget_Glow_Off");
		yield return new WaitForSeconds(0.5f);

		UIManager.Instance.ShowPopup(PanelPopup.PopupType.GADGET, "TutorialGadgetSelectTitle", "TutorialGadgetSelect1", null);

		BoxCollider box = tutorialCollider.GetComponent<BoxCollider>();
		tutorialCollider.transform.position = grid.transform.position;
		// The target is 180 by 150 and placed at the grid's origin, over the first tile.
		box.size = new Vector3(180f, PanelGadget.WIDTH_CORNERS, 1f);

		yield return 0;

		// Pulses tile 0 up to 1.025 scale. After the tap, the tween is disabled and the scale is
		// put back to 0.9.
		TweenScale scaleTween = TweenScale.Begin(gadgetObjects[0].gameObject, 0.75f, Vector3.one * 1.025f);
		scaleTween.style = UITweener.Style.PingPong;

		tutorialVFX.Play();

		yield return StartCoroutine("TutorialProgress");

		//END TUTORIAL PROGRESS
		scaleTween.enabled = false;
		gadgetObjects[0].transform.localScale = Vector3.one * 0.9f;
		selectObjs.gameObject.SetActive(true);
		upgradeBar.gameObject.SetActive(true);

		selectedGadget = gadgetObjects[0];
		UIManager.Instance.UpdateSelectedGadget(selectedGadget);
		RedrawGadget();

		//CHECK CONDITION FOR START OF NEXT STEP
		tutorialCollider.transform.localPosition = new Vector3(UIManager.RelativeSize.x/2f - 100f, -UIManager.RelativeSize.y/2f + 100f, 0f);

		tutorialVFX.Stop();
		tutorialVFX.Clear();

		box.size = new Vector3(200f, 200f, 1f);

		UIManager.Instance.ShowPopup(PanelPopup.PopupType.GADGET, "TutorialGadgetSelectTitle", "TutorialGadgetSelect2", null);

		yield return 0;

		tutorialVFX.Play();

		yield return StartCoroutine("TutorialProgress");

		tutorialVFX.Stop();
		tutorialVFX.Clear();

		PlayerPrefs.SetInt("tutorialGadgetSelect", 1);

		LevelManager.Instance.AttemptStateChange(LevelManager.LevelState.GAME_START);
	}

	// The purchase tutorial buys the Magnet the same way the upgrade tutorial upgrades gadget 0.
	private IEnumerator TutorialUpgrade(int gadgetToUpgrade) {
		// Scrolls toward the target tile. If it is not selected, this waits for a tap on the
		// pulsing tile and selects it. It then pulses the price button until that is tapped, tops
		// up coins if short, and buys through OnButton_Purchase. The scroll goes to the tile
		// before the target, or tile 0 when the target is 0.
		BoxCollider box = tutorialCollider.GetComponent<BoxCollider>();
		TweenScale scaleTween = null;

		yield return new WaitForSeconds(0.5f);
		yield return StartCoroutine("ShowGadget", gadgetObjects[Mathf.Max(0, gadgetToUpgrade-1)].transform);
		//START GADGET UPGRADE

		if ((int)selectedGadget.GadgetType != gadgetToUpgrade) {
			UIManager.Instance.ShowPopup(PanelPopup.PopupType.GADGET, "TutorialGadgetUpgradeTitle", "TutorialGadgetUpgrade1", null);

			tutorialCollider.transform.position = grid.transform.position;
			box.size = new Vector3(180f, PanelGadget.WIDTH_CORNERS, 1f);

			yield return 0;

			scaleTween = TweenScale.Begin(gadgetObjects[gadgetToUpgrade].gameObject, 0.75f, Vector3.one * 1.025f);
			scaleTween.style = UITweener.Style.PingPong;

			tutorialVFX.Play();

			yield return StartCoroutine("TutorialProgress");

			scaleTween.enabled = false;
			gadgetObjects[gadgetToUpgrade].transform.localScale = Vector3.one * 0.9f;

			OnButton_Select(gadgetObjects[gadgetToUpgrade].gameObject);
		} else {
			UIManager.Instance.ShowPopup(PanelPopup.PopupType.GADGET, "TutorialGadgetUpgradeTitle", "TutorialGadgetUpgrade2", null);
			yield return new WaitForSeconds(0.25f);
		}

		//UPDATE BUTTON LOC
		tutorialCollider.transform.position = spritePrice.cachedTransform.parent.position;
		// Moves the 260 by 100 tap target onto the price button.
		box.size = new Vector3(260f, 100f, 1f);

		scaleTween = TweenScale.Begin(spritePrice.cachedTransform.parent.gameObject, 0.75f, Vector3.one * 1.1f);
		scaleTween.style = UITweener.Style.PingPong;

		UIManager.Instance.ShowPopup(PanelPopup.PopupType.GADGET, "TutorialGadgetUpgradeTitle", "TutorialGadgetUpgrade3", null);

		yield return 0;

		tutorialVFX.Play();

		yield return StartCoroutine("TutorialProgress");

		tutorialVFX.Stop();
		tutorialVFX.Clear();

		//upgrade, as if purchased
		int diff = GameManager.SaveData.Coins - GameManager.GadgetData.GetGadgetCostAmount((PlayerPhysics.ItemFlags)gadgetToUpgrade);
		// The shortfall is granted as soft currency so the purchase can go through. With 300 coins
		// and a cost of 500, diff is -200 and 200 is granted.
		if (diff < 0) {
			GameManager.SaveData.Grant(-diff, Cost.CostType.CurrencySoft, "grant");
		}
		// Goes through the normal purchase path, which chooses rush, upgrade or unlock from
		// selectedGadget.State.
		OnButton_Purchase();

		scaleTween.enabled = false;
		spritePrice.cachedTransform.parent.localScale = Vector3.one;

		tutorialCollider.SetActive(false);
		tutorialBlock.SetActive(false);

		// Gives the purchase and its effects a second to play before stopping the upgrade VFX and
		// showing the final popup.
		yield return new WaitForSeconds(1f);

		upgradeVFX.Stop();
		upgradeVFX.Clear();
		UIManager.Instance.ShowPopup(PanelPopup.PopupType.GADGET, "TutorialGadgetUpgradeTitle", "TutorialGadgetUpgrade4", null);
	}

	/// <summary>
	/// Updates one tile from save data. The selected gadget's state is captured before the update
	/// so UIManager receives both the old and new state. The info area is only redrawn when the
	/// refreshed type is the selected one.
	/// </summary>
	private void RefreshGadget(PlayerPhysics.ItemFlags type, bool previewUpdate = false) {
		int lvl = GameManager.SaveData.GetGadgetLevel(type);
		GadgetObject.GadgetState oldState = selectedGadget.State;
		gadgetObjects[(int)type].UpdateGadget(lvl, GetGadgetState(lvl, type));
		if (type == selectedGadget.GadgetType) {
			UIManager.Instance.UpdateSelectedGadget(selectedGadget, oldState);
			RedrawGadget();
		}
		// With previewUpdate set, the preview is switched to its unlocked material.
		if (previewUpdate)
			gadgetPreviews[(int)type].UpdatePreviewMaterial(false, null);
	}

	/// <summary>
	/// If the craft still has time left, the timer explanation popup is shown once per device,
	/// tracked by its PlayerPrefs key. If no time is left, the upgrade VFX plays and the glow
	/// flashes, then queues the idle clip for the new level. Passing purchase as true also plays
	/// the purchase burst.
	/// </summary>
	private IEnumerator DelayedUpgradeEffect(bool purchase) {
		if (GameManager.SaveData.GetCraftSecondsRemaining(selectedGadget.GadgetType) > 0) {
			if (!PlayerPrefs.HasKey("tutorialGadgetTimer")) {
				UIManager.Instance.ShowPopup(PanelPopup.PopupType.GADGET, "TutorialGadgetUpgradeTitle", "TutorialGadgetUpgradeTimer", null);
				PlayerPrefs.SetInt("tutorialGadgetTimer", 1);
				PlayerPrefs.Save();
				yield return 0;
			}
		} else {
			upgradeVFX.Play();
			int newLevel = selectedGadget.GadgetLevel;
			glowAnim.Play("PanelGadget_Glow_01");
			glowAnim.PlayQueued((newLevel > 1) ? "PanelGadget_Glow_Idle_0" + newLevel : "PanelGadget_Glow_Off");
		}

		if (purchase) {
			purchaseVFX.Play();
		}
		AudioManager.Instance.PlayAudio(AudioManager.SourceType.USERINTERFACE, "Gadget_Upgrade");
	}

	/// <summary>
	/// Fades the lock overlay and label over about one second while unlockEffect blocks selection.
	/// Afterwards it hides the overlay and restores its 0.75 alpha and the other alphas, so the
	/// next locked gadget shows the overlay normally.
	/// </summary>
	private IEnumerator DelayedUnlockEffect() {
		unlockEffect = true;
		spriteLockedIcon.alpha = 0f;
		unlockPurchaseVFX.Play();
		AudioManager.Instance.PlayAudio(AudioManager.SourceType.USERINTERFACE_UNIQUE, "Unlock");
		yield return new WaitForSeconds(0.5f);
		TweenAlpha.Begin(spriteLocked.gameObject, 0.5f, 0f);
		TweenAlpha.Begin(labelLocked.gameObject, 0.5f, 0f);
		yield return new WaitForSeconds(0.5f);
		spriteLocked.gameObject.SetActive(false);
		spriteLocked.alpha = 0.75f;
		spriteLockedIcon.alpha = 1f;
		labelLocked.alpha = 1f;
		unlockEffect = false;
	}

	//UPGRADE
	private void AttemptUpgradeGadget() {
		// Shows the connecting indicator. Every branch of the coroutines that follow hides it
		// again.
		UIManager.Instance.ShowConnecting(true, string.Empty);

		StartCoroutine(UpgradeGadget());
	}

	/// <summary>
	/// Guarded by the save data's transaction flag so purchases cannot overlap. When it is already
	/// set, the attempt only logs a warning and clears the indicator.
	/// </summary>
	private IEnumerator UpgradeGadget() {
		if (!GameManager.SaveData.bTransaction) {
			// On success, crafting starts. On failure, the back sound plays, the indicator is
			// hidden and the popup for the cost's currency type is shown.
			yield return StartCoroutine(GameManager.SaveData.AttemptPurchase(gadgetCost, delegate(bool success) {
				if (success) {
					StartCoroutine(UpgradePurchaseSuccessful());
				} else {
					AudioManager.Instance.PlayAudio(AudioManager.SourceType.USERINTERFACE, "Button_Back");
					UIManager.Instance.ShowConnecting(false, string.Empty);
					ShowCurrencyPopup();
				}
			}));
		} else {
			Debug.LogWarning("Cannot upgrade gadget, transaction already occuring...");
			UIManager.Instance.ShowConnecting(false, string.Empty);
		}
	}

	/// <summary>
	/// Starts crafting the selected gadget. On success it records analytics, saves, updates the
	/// currency display, refreshes the tile and plays the effect with the purchase burst. The
	/// indicator is hidden once the craft call returns, whether or not it succeeded.
	/// </summary>
	private IEnumerator UpgradePurchaseSuccessful() {
		yield return StartCoroutine(GameManager.SaveData.BeginCraftingGadget(selectedGadget.GadgetType, delegate(bool success) {
			if (success) {
				AnalyticsManager.RecordEvent(true, "Gadget Upgrade", "Gadget", selectedGadget.GadgetType.ToString(), "Gadget Level", GameManager.SaveData.GetGadgetLevel(selectedGadget.GadgetType).ToString());

				GameManager.SaveData.Save();

				UIManager.Instance.UpdateCurrency();

				//update gadgets, buttons, and monitor
				RefreshGadget(selectedGadget.GadgetType);
				StartCoroutine("DelayedUpgradeEffect", true);
			}
		}));
		UIManager.Instance.ShowConnecting(false, string.Empty);
	}

	private void AttemptRushGadget() {
		UIManager.Instance.ShowConnecting(true, string.Empty);

		StartCoroutine(RushGadget());
	}

	/// <summary>
	/// Same guard and failure handling as UpgradeGadget, followed by a rush of the running craft.
	/// </summary>
	private IEnumerator RushGadget() {
		if (!GameManager.SaveData.bTransaction) {
			yield return StartCoroutine(GameManager.SaveData.AttemptPurchase(gadgetCost, delegate(bool success) {
				if (success) {
					StartCoroutine(RushPurchaseSuccessful());
				} else {
					AudioManager.Instance.PlayAudio(AudioManager.SourceType.USERINTERFACE, "Button_Back");
					UIManager.Instance.ShowConnecting(false, string.Empty);
					ShowCurrencyPopup();
				}
			}));
		} else {
			Debug.LogWarning("Cannot rush gadget, transaction already occuring...");
			UIManager.Instance.ShowConnecting(false, string.Empty);
		}
	}

	/// <summary>
	/// Rushes the running craft. On success it saves, updates the currency display, refreshes the
	/// tile and plays the effect. The indicator is hidden after the call returns either way.
	/// </summary>
	private IEnumerator RushPurchaseSuccessful() {
		yield return StartCoroutine(GameManager.SaveData.RushCraftingGadget(selectedGadget.GadgetType, delegate(bool success) {
			if (success) {
				GameManager.SaveData.Save();

				UIManager.Instance.UpdateCurrency();

				//update gadgets, buttons, and monitor
				RefreshGadget(selectedGadget.GadgetType);
				StartCoroutine("DelayedUpgradeEffect", true);
			}
		}));
		UIManager.Instance.ShowConnecting(false, string.Empty);
	}

	private void AttemptUnlockGadget() {
		UIManager.Instance.ShowConnecting(true, string.Empty);

		StartCoroutine(UnlockGadget());
	}

	/// <summary>
	/// Same guard and failure handling as UpgradeGadget, followed by an unlock of the selected
	/// gadget.
	/// </summary>
	private IEnumerator UnlockGadget() {
		if (!GameManager.SaveData.bTransaction) {
			yield return StartCoroutine(GameManager.SaveData.AttemptPurchase(gadgetCost, delegate(bool success) {
				if (success) {
					StartCoroutine(UnlockPurchaseSuccessful());
				} else {
					AudioManager.Instance.PlayAudio(AudioManager.SourceType.USERINTERFACE, "Button_Back");
					UIManager.Instance.ShowConnecting(false, string.Empty);
					ShowCurrencyPopup();
				}
			}));
		} else {
			Debug.LogWarning("Cannot unlock gadget, transaction already occuring...");
			UIManager.Instance.ShowConnecting(false, string.Empty);
		}
	}

	/// <summary>
	/// DelayedUnlockEffect starts before RefreshGadget, so unlockEffect is already true when
	/// RedrawGadget runs. The lock overlay therefore stays up for the fade instead of vanishing at
	/// once.
	/// </summary>
	private IEnumerator UnlockPurchaseSuccessful() {
		yield return StartCoroutine(GameManager.SaveData.UnlockGadget(selectedGadget.GadgetType, true, delegate(bool success) {
			if (success) {
				AnalyticsManager.RecordEvent(true, "Gadget Unlock", "Gadget", selectedGadget.GadgetType.ToString(), "Gadget Level", GameManager.SaveData.GetGadgetLevel(selectedGadget.GadgetType).ToString());

				GameManager.SaveData.Save();

				UIManager.Instance.UpdateCurrency();

				StartCoroutine("DelayedUnlockEffect");

				//update gadgets, buttons, and monitor
				RefreshGadget(selectedGadget.GadgetType, true);
				StartCoroutine("DelayedUpgradeEffect", true);
			}
		}));
		UIManager.Instance.ShowConnecting(false, string.Empty);
	}

	/// <summary>
	/// Builds popup keys from the type and the 1-based stat number, so Magnet stat 2 reads
	/// "GadgetStatDescMagnet2". Locked gadgets get one generic description.
	/// </summary>
	private void ShowStatInfo(int stat) {
		bool locked = selectedGadget.State == GadgetObject.GadgetState.LOCKED;
		if (locked) {
			UIManager.Instance.ShowPopup(PanelPopup.PopupType.GADGET, "GadgetNameLocked"+selectedGadget.GadgetType, "GadgetStatDescLocked", null);
		} else {
			UIManager.Instance.ShowPopup(PanelPopup.PopupType.GADGET, "GadgetName"+selectedGadget.GadgetType, "GadgetStatDesc"+selectedGadget.GadgetType+stat.ToString(), null);
		}

		AudioManager.Instance.PlayAudio(AudioManager.SourceType.USERINTERFACE, "Gadget_Info");
	}

	/// <summary>
	/// Offers the store for the currency gadgetCost needs. A cost type that is neither hard nor
	/// soft shows nothing.
	/// </summary>
	private void ShowCurrencyPopup() {
		//hard
		if (gadgetCost.CType == Cost.CostType.CurrencyHard) {
			UIManager.Instance.ShowPopup(PanelPopup.PopupType.CURRENCY, "PopupNoCurrencyHardTitle", "PopupNoCurrencyHardInfo", OnPopup_CurrencyHard);
		}
		//soft
		else if (gadgetCost.CType == Cost.CostType.CurrencySoft) {
			UIManager.Instance.ShowPopup(PanelPopup.PopupType.CURRENCY, "PopupNoCurrencySoftTitle", "PopupNoCurrencySoftInfo", OnPopup_CurrencySoft);
		}
	}

	/// <summary>
	/// The popup reports true when accepted, and only then is the store opened.
	/// </summary>
	private void OnPopup_CurrencySoft(bool success) {
		if (success) {
			UIManager.Instance.ShowStore(Cost.CostType.CurrencySoft);
		}
	}

	private void OnPopup_CurrencyHard(bool success) {
		if (success) {
			UIManager.Instance.ShowStore(Cost.CostType.CurrencyHard);
		}
	}

	/// <summary>
	/// Only reacts while the panel's own object is active.
	/// </summary>
	private void OnCraftComplete(PlayerPhysics.ItemFlags type) {
		if (this.gameObject.activeSelf) {
			StartCoroutine("DelayedCraftComplete", type);
		}
	}

	/// <summary>
	/// Waits one frame, then refreshes the tile. For the selected gadget, it restarts the effect
	/// with no purchase burst, stopping any earlier run by name.
	/// </summary>
	private IEnumerator DelayedCraftComplete(PlayerPhysics.ItemFlags type) {
		yield return 0;
		RefreshGadget(type);
		
		if (selectedGadget.GadgetType == type) {
			StopCoroutine("DelayedUpgradeEffect");
			StartCoroutine("DelayedUpgradeEffect", false);
		}
	}

	/// <summary>
	/// Stat buttons pass 1-based numbers, which ShowStatInfo appends to its popup key.
	/// </summary>
	private void OnButton_Stat1() {
		ShowStatInfo(1);
	}

	private void OnButton_Stat2() {
		ShowStatInfo(2);
	}

	private void OnButton_Stat3() {
		ShowStatInfo(3);
	}

	/// <summary>
	/// Releases whichever tutorial step is waiting in TutorialProgress.
	/// </summary>
	private void OnButton_TutorialProgress() {
		tutorialProgress = true;
	}

	/// <summary>
	/// Ignored during a panel transition or the unlock fade. Tapping the already selected tile does
	/// nothing. Otherwise the old state goes to UIManager, the old preview is hidden, and
	/// RedrawGadget shows the new one.
	/// </summary>
	private void OnButton_Select(GameObject go) {
		if (InTransition || unlockEffect) {
			return;
		}

		GadgetObject current = go.GetComponent<GadgetObject>();
		if (current != selectedGadget) {
			AudioManager.Instance.PlayAudio(AudioManager.SourceType.USERINTERFACE, "Gadget_Touch");
			UIManager.Instance.UpdateSelectedGadget(current, selectedGadget.State);
			gadgetPreviews[(int)selectedGadget.GadgetType].Display(false);

			selectedGadget = current;
			RedrawGadget();
		}
	}

	/// <summary>
	/// AVAILABLE_MAX has no case, so tapping at max level does nothing.
	/// </summary>
	private void OnButton_Purchase() {
		if (InTransition) {
			return;
		}

		switch (selectedGadget.State) {
			case GadgetObject.GadgetState.BUILDING:
			case GadgetObject.GadgetState.UPGRADING: {
				AttemptRushGadget();
				break;
			}
			case GadgetObject.GadgetState.AVAILABLE:
			case GadgetObject.GadgetState.UNLOCKED: {
				AttemptUpgradeGadget();
				break;
			}
			case GadgetObject.GadgetState.LOCKED: {
				AttemptUnlockGadget();
				break;
			}
		}
	}

	/// <summary>
	/// Unsubscribes from GameManager's static event so it stops calling this panel once destroyed.
	/// </summary>
	private void OnDestroy() {
		GameManager.OnCraftComplete -= OnCraftComplete;
	}

}

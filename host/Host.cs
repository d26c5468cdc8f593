// The start: does the engine's part outside Unity. Registers the scenes, builds them from the game's
// own classes, runs frames and reads commands (one a line) from standard input.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

public static class Host
{
	public static TextWriter Out = System.Console.Out;

	public static void Main()
	{
		Start();
		string line;
		while (!Engine.QuitRequested && (line = System.Console.ReadLine()) != null && Execute(line))
		{
		}
		PlayerPrefs.Save();
	}

	// Builds the boot scene and runs its first frame; the worlds come from the game's own config.
	public static void Start()
	{
		Engine.Reset();
		Engine.RegisterScene("Boot", BuildBoot);
		Engine.RegisterScene("Main", () => { });
		var config = MiniJSON.Json.Deserialize(File.ReadAllText(Path.Combine(Engine.ResourcesPath, "Config", "CONFIG_GameWorlds.json"))) as Dictionary<string, object>;
		foreach (Dictionary<string, object> world in (List<object>)config["WorldInfo"])
		{
			Engine.RegisterScene((string)world["WorldID"], BuildWorld);
		}
		Application.LoadLevel(0);
		Engine.Frame();
	}

	static GameObject Make(string name, Transform parent, params Type[] components)
	{
		var go = new GameObject(name);
		go.SetActive(false);
		if (parent != null) go.transform.parent = parent;
		foreach (var type in components) go.AddComponent(type);
		return go;
	}

	static void Activate(params GameObject[] roots)
	{
		foreach (var root in roots) root.SetActive(true);
	}

	static void BuildBoot()
	{
		var game = Make("GameManager", null, typeof(AchievementManager), typeof(GameManager));
		// The audio and the Console live under the GameManager, which keeps them through scene loads.
		var audio = Make("AudioManager", game.transform, typeof(AudioManager));
		var router = Make("MessageRouter", null, typeof(Welderix.Util.MessageRouter));
		var console = Make("Console", game.transform, typeof(Welderix.Util.Console));
		// The scene's values for the report's mail server: the settings SMTP_HOST and SMTP_PORT, when given.
		var report = console.GetComponent<Welderix.Util.Console>();
		report.SmtpHost = Environment.GetEnvironmentVariable("SMTP_HOST") ?? report.SmtpHost;
		report.SmtpPort = int.TryParse(Environment.GetEnvironmentVariable("SMTP_PORT"), out int port) ? port : report.SmtpPort;
		var ui = Make("UIManager", null, typeof(UIRoot), typeof(AtlasSwapper));
		var camera = Make("UICamera", ui.transform, typeof(Camera), typeof(UICamera));
		camera.SetActive(true);
		string[] names = { "TopLeft", "Top", "TopRight", "CenterLeft", "Center", "CenterRight", "BottomLeft", "Bottom", "BottomRight" };
		UIAnchor.Side[] sides = { UIAnchor.Side.TopLeft, UIAnchor.Side.Top, UIAnchor.Side.TopRight, UIAnchor.Side.Left, UIAnchor.Side.Center, UIAnchor.Side.Right, UIAnchor.Side.BottomLeft, UIAnchor.Side.Bottom, UIAnchor.Side.BottomRight };
		for (int i = 0; i < names.Length; i++)
		{
			var anchor = Make("Anchor" + names[i], camera.transform, typeof(UIAnchor));
			anchor.GetComponent<UIAnchor>().side = sides[i];
			anchor.SetActive(true);
		}
		ui.GetComponent<AtlasSwapper>().atlasRef = Make("Atlas_Reference", ui.transform, typeof(UIAtlas)).GetComponent<UIAtlas>();
		ui.AddComponent<UIManager>();
		Activate(router, console, game, audio, ui);
	}

	// The level's managers, camera, copter and death watch; the rider and the lava are the game's own
	// prefab descriptions. The object pools wait far below the course, as level objects not in use.
	static void BuildWorld()
	{
		var level = Make("LevelManager", null, typeof(LevelManager));
		var objects = Make("ObjectManager", null, typeof(ObjectManager));
		objects.transform.position = new Vector3(0f, -1000f, 0f);
		var terrain = Make("TerrainManager", null, typeof(TerrainManager));
		var objective = Make("ObjectiveManager", null, typeof(ObjectiveManager));
		var score = Make("ScoreManager", null, typeof(ScoreManager));
		var effects = Make("EffectsManager", null, typeof(EffectsManager));
		var background = Make("BackgroundManager", null, typeof(BackgroundManager));
		var copter = Make("Helicopter", null, typeof(HelicopterController));
		var death = Make("DeathController", null, typeof(DeathController));
		var camera = Make("PlayerCamera", null, typeof(Camera), typeof(PlayerCamera));
		camera.tag = "MainCamera";
		// The project's layer matrix: the rider's triggers (layer 12) meet only level triggers (13) and collectibles (18).
		for (int layer = 0; layer < 32; layer++)
		{
			Physics.IgnoreLayerCollision(12, layer, layer != 13 && layer != 18);
		}
		Activate(level, objects, terrain, objective, score, effects, background, copter, death, camera);
		UnityEngine.Object.Instantiate(Resources.Load("Prefabs/Characters/Player"), Vector3.zero, Quaternion.Euler(0f, 90f, 0f));
		UnityEngine.Object.Instantiate(Resources.Load("Prefabs/LevelObjects/Shared/Lava"), new Vector3(-60f, 0f, -3f), Quaternion.identity);
	}

	// One command; false ends the run.
	public static bool Execute(string line)
	{
		string[] words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
		if (words.Length == 0) return true;
		try
		{
			Run(words, line);
		}
		catch (ArgumentException e)
		{
			Out.WriteLine(e.Message);
		}
		if (words[0] == "quit") return false;
		Engine.Frame();
		return !Engine.QuitRequested;
	}

	static void Run(string[] words, string line)
	{
		switch (words[0])
		{
			case "wait": Engine.Run(float.Parse(words[1], System.Globalization.CultureInfo.InvariantCulture)); break;
			case "tap": UICamera.Tap(Named(words[1], words.Length > 2 ? int.Parse(words[2]) : 0)); break;
			case "key": Engine.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), words[1])); break;
			case "touch": Engine.Touch(new Vector2(words[1] == "left" ? Screen.width * 0.1f : words[1] == "right" ? Screen.width * 0.9f : Screen.width * 0.5f, Screen.height * 0.5f)); break;
			case "release": Engine.Release(); break;
			case "type": Named(words[1]).GetComponent<UIInput>().value = words.Length > 2 ? words[2] : ""; break;
			case "slider": Named(words[1]).GetComponent<UISlider>().value = float.Parse(words[2], System.Globalization.CultureInfo.InvariantCulture); break;
			case "gui": Engine.ClickGUI(line.Trim().Substring(4)); break;
			case "screen": PrintScreen(); break;
			case "pause": Engine.Pause(words.Length < 2 || words[1] != "off"); break;
			case "quit": break;
			default: throw new ArgumentException("unknown command: " + words[0]);
		}
	}

	// The index-th active object (in creation order) whose name, or path's end, is NAME.
	static GameObject Named(string name, int index = 0)
	{
		var go = UnityEngine.Object.FindObjectsOfType(typeof(GameObject)).Cast<GameObject>().Where(g => PathOf(g.transform).EndsWith("/" + name)).Skip(index).FirstOrDefault();
		if (go == null) throw new ArgumentException("no active object named " + name);
		return go;
	}

	static string PathOf(Transform t)
	{
		return t == null ? "" : PathOf(t.parent) + "/" + t.name;
	}

	// Each active panel with its visible labels' text and sprites' names, the IMGUI texts and the sounds.
	static void PrintScreen()
	{
		foreach (var panel in UnityEngine.Object.FindObjectsOfType(typeof(UIPanel)).Cast<UIPanel>())
		{
			if (!panel.gameObject.activeInHierarchy || panel.alpha <= 0f) continue;
			var shown = panel.GetComponentsInChildren<UIWidget>().Where(w => w.enabled && w.alpha > 0f && w.GetComponentInParent<UIPanel>() == panel);
			Out.WriteLine("[" + panel.name + "] " + string.Join(" | ", shown.Select(w => w is UILabel ? ((UILabel)w).text : w is UISprite ? "<" + ((UISprite)w).spriteName + ">" : null).Where(s => !string.IsNullOrEmpty(s))));
		}
		foreach (var text in Engine.GUITexts) Out.WriteLine("(gui) " + text);
		foreach (var sound in Engine.Sounds()) Out.WriteLine("(sound) " + sound);
	}
}

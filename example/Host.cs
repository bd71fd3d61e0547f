// The console host: plays the engine's part for the game in src/. It builds the scene's objects, runs
// frames of 1/30 s and turns typed commands into taps and button presses; see the README.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Pathfinding;

public static class Host
{
	/// <summary>
	/// Run turns a wait into Math.Round(seconds / FrameTime) frames: wait 1 gives 30 frames, wait
	/// 0.01 rounds to 0 and runs none, and every other accepted command runs exactly one.
	/// </summary>
	public const float FrameTime = 1f / 30;
	public static GuiManager gui;
	public static AudioManager audio;
	public static Player player;
	public static MapController map;
	static Exit exit;

	public static void Main()
	{
		Build();
		Console.WriteLine(Status());
		string line;
		// The loop stops at the end of standard input or once Application.quitting is set, which
		// Application.Quit does.
		while (!Application.quitting && (line = Console.ReadLine()) != null)
			Console.WriteLine(Run(line));
	}

	// The objects the game's scene holds, then its first frame.
	public static void Build()
	{
		// Clear empties the scene list, the touching pairs and the clock, so Build can run again;
		// the static fields above are simply overwritten below.
		Engine.Clear();
		GameObject camera = Obj("Main Camera", null, "MainCamera");
		camera.AddComponent<Camera>();
		camera.transform.position = new Vector3(0, 20, -15);
		camera.transform.LookAt(Vector3.zero);

		GameObject creature = Obj("Creature", null, "Player");
		creature.AddComponent<Collider>();
		// Each behaviour's Awake runs inside its AddComponent, before the fields set on the lines
		// after it; Start waits for the Engine.Frame at the end of Build, by which time every
		// field here is filled in.
		player = creature.AddComponent<Player>();
		player.blood = Prefab("Blood");
		GameObject bar = Obj("FloatingBar", creature);
		bar.AddComponent<GuiFloatingHealthBar>();
		bar.AddComponent<CameraFacingBillboard>();
		Obj("HealthBar", bar).AddComponent<Image>();

		audio = Obj("Audio").AddComponent<AudioManager>();
		audio.MusicSource = audio.gameObject.AddComponent<AudioSource>();
		audio.FXSource = audio.gameObject.AddComponent<AudioSource>();
		// Each public AudioClip field of AudioManager gets a clip named after that field, so the
		// printed sound lines show which field played.
		foreach (FieldInfo f in typeof(AudioManager).GetFields().Where(f => f.FieldType == typeof(AudioClip)))
			f.SetValue(audio, new AudioClip { name = f.Name });
		GameObject game = Obj("Game");
		game.AddComponent<Score>();
		game.AddComponent<SaveControl>();
		exit = game.AddComponent<Exit>();

		gui = Obj("Gui").AddComponent<GuiManager>();
		foreach (string screen in new[] { "Title", "Pause", "Death", "Win", "Shop", "Timeout", "Credits", "Map" })
			typeof(GuiManager).GetField(screen + "Screen").SetValue(gui, Obj(screen + "Screen"));
		gui.CreditsScreen.SetActive(false);
		gui.DeathScreen.AddComponent<AudioSource>().clip = new AudioClip { name = "death" };
		gui.TutorialPanel = Obj("TutorialPanel");
		Obj("TutorialText", gui.TutorialPanel).AddComponent<Text>().text = "Tap here to begin.";
		gui.Clock = Obj("Clock").AddComponent<Text>();
		gui.Clock.text = "6:00";
		gui.ShopDesc = Obj("ShopDesc", gui.ShopScreen).AddComponent<Text>();
		gui.PurchaseBttn = Obj("PurchaseBttn", gui.ShopScreen);
		gui.PurchaseBttn.SetActive(false);
		// Sixteen shop buttons form four rows of four, with the row being id / 4 as in
		// Player.Upgrade. Only the first button of each row (0, 4, 8, 12) starts interactable,
		// which matches what SaveControl.Load sets for a row with nothing bought.
		for (int i = 0; i < 16; i++)
		{
			gui.ShopButtons[i] = Obj("Upgrade" + i, gui.ShopScreen).AddComponent<Button>();
			gui.ShopButtons[i].interactable = i % 4 == 0;
		}
		gui.BlackScreen = Obj("BlackScreen").AddComponent<CanvasGroup>();
		gui.WatchAdButtonA = Obj("WatchAdA", gui.WinScreen).AddComponent<Button>();
		gui.WatchAdButtonB = Obj("WatchAdB", gui.TimeoutScreen).AddComponent<Button>();
		gui.MapImages = Obj("MapImages", gui.MapScreen);
		// Markers are inactive prefabs tagged MapTile, and their RectTransform takes the place of
		// the Transform.
		gui.VisitedPosition = Marker("Forest");
		gui.VisitedFieldPosition = Marker("Field");
		gui.VisitedTownPosition = Marker("Town");

		map = Obj("Map").AddComponent<MapController>();
		// With a 3 by 3 grid of 40-unit tiles, the player leaves a tile past x or z = ±20, and
		// Regenerate starts on the centre tile 1,1.
		map.width = 3;
		map.height = 3;
		map.TileSize = 40;
		GameObject bullet = Prefab("Bullet");
		// The bullet prefab sits outside every tile, so Instantiate leaves each copied hunter's
		// bullet field pointing at this one prefab rather than at a copy.
		bullet.AddComponent<Collider>().radius = 0.2f;
		bullet.AddComponent<Bullet>();
		map.TilePrefabs = new[] { Tile("Forest", bullet), Tile("Field", bullet), Tile("Town", bullet) };
		// The first frame sends Start to every active behaviour, so MapController finds the
		// Player-tagged creature and builds the map before any command.
		Engine.Frame(FrameTime);
	}

	static GameObject Obj(string name, GameObject parent = null, string tag = "Untagged")
	{
		GameObject go = new GameObject(name) { tag = tag };
		// With worldPositionStays false the child keeps its localPosition, so the x and z given to
		// the overload below are relative to the parent.
		if (parent != null) go.transform.SetParent(parent.transform, false);
		return go;
	}

	static GameObject Obj(string name, GameObject parent, float x, float z)
	{
		GameObject go = Obj(name, parent);
		go.transform.localPosition = new Vector3(x, 0, z);
		return go;
	}

	// Prefabs are inactive objects that the host keeps.
	static GameObject Prefab(string name)
	{
		// An inactive prefab gets no Awake, Start or Update, and FindObjectsOfType, Linecast and
		// the physics step skip it; only its copies take part.
		GameObject go = Obj(name);
		go.SetActive(false);
		return go;
	}

	static GameObject Marker(string kind)
	{
		GameObject marker = Prefab(kind);
		marker.tag = "MapTile";
		marker.AddComponent<RectTransform>();
		return marker;
	}

	// A tile spans -20 to 20: a hunter patrolling along x = 12, a bush, and a rock that blocks sight.
	static GameObject Tile(string kind, GameObject bullet)
	{
		GameObject tile = Prefab(kind);
		tile.AddComponent<UnityReferenceHelper>();
		Obj("Waypoint", tile, 12, -12).tag = "Waypoint";
		Obj("Waypoint", tile, 12, 12).tag = "Waypoint";
		Collider bush = Obj("Bush", tile, -8, 0).AddComponent<Collider>();
		bush.radius = 2;
		bush.isTrigger = true;
		bush.gameObject.AddComponent<Bush>();
		Obj("Rock", tile, 8, 12).AddComponent<Collider>().radius = 1.5f;
		// The hunter starts on the second waypoint, (12, 12), 4 units from the rock at (8, 12).
		GameObject body = Obj("Hunter", tile, 12, 12);
		body.AddComponent<Seeker>();
		body.AddComponent<AIPath>();
		body.AddComponent<Animator>();
		body.AddComponent<Collider>();
		// The second Collider is the sight sphere. As a trigger, it gets trigger messages for any
		// collider closer than 10 plus that collider's radius (10.5 for the player's default 0.5),
		// and it never blocks Linecast. GetComponent<Collider> returns the body collider that was
		// added first.
		Collider sight = body.AddComponent<Collider>();
		sight.radius = 10;
		sight.isTrigger = true;
		Hunter hunter = body.AddComponent<Hunter>();
		// The gun sits one unit along the hunter's local z, so it turns with the hunter's
		// rotation.
		hunter.gun = Obj("Gun", body, 0, 1);
		hunter.bullet = bullet;
		hunter.waypoints = new List<Transform>();
		return tile;
	}

	// One command, then one frame (or the frames of a wait); returns what the screen shows.
	public static string Run(string line)
	{
		// Empty entries are dropped, so extra spaces do no harm, and a blank line gives a null
		// verb that falls through to the unknown-command reply.
		string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
		string verb = words.FirstOrDefault();
		float x = 0, z = 0, seconds = FrameTime;
		// Move places the player directly; a point past ±20 makes MapController wrap to the
		// neighbouring tile in the frame that follows.
		if (verb == "move" && words.Length == 3 && Number(words[1], out x) && Number(words[2], out z))
		{
			player.transform.position = new Vector3(x, 0, z);
		}
		else if (verb == "attack" && words.Length == 1)
		{
			// Only hunters on active objects are found, so hunters on hidden tiles are never
			// chosen; equal distances keep list order.
			Hunter hunter = UnityEngine.Object.FindObjectsOfType(typeof(Hunter)).Cast<Hunter>().OrderBy(h => (h.transform.position - player.transform.position).magnitude).FirstOrDefault();
			if (hunter == null) return "no hunter to attack";
			player.Attack(hunter);
		}
		else if (verb == "wait" && words.Length == 2 && Number(words[1], out seconds))
		{
		}
		else if (verb == "click" && (words.Length == 2 || words.Length == 3 && int.TryParse(words[2], out _)))
		{
			if (!Click(words[1], words.Skip(2).Select(int.Parse).ToArray())) return "no button " + string.Join(" ", words.Skip(1));
		}
		else
		{
			return "unknown command: " + line;
		}
		for (int i = (int)Math.Round(seconds / FrameTime); i > 0; i--)
			Engine.Frame(FrameTime);
		return Status();
	}

	static bool Number(string text, out float value)
	{
		// Invariant culture makes 1.5 parse whatever the system locale is, and NumberStyles.Float
		// also accepts a sign and an exponent.
		return float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
	}

	// A button calls a public method of a UI behaviour; a button that is off or hidden does nothing.
	static bool Click(string name, int[] args)
	{
		// && binds tighter than ||, so each &&-pair is one button's guard. OnButtonShop without an
		// index checks button 0, since FirstOrDefault of an empty array gives 0. An index outside
		// 0 to 15 gives null, which is not true, so that click is refused.
		if (name == "Purchase" && !gui.PurchaseBttn.activeInHierarchy || name == "OnWatchAd" && !gui.WatchAdButtonA.interactable
			|| name == "OnButtonShop" && gui.ShopButtons.ElementAtOrDefault(args.FirstOrDefault())?.interactable != true)
			return false;
		foreach (MonoBehaviour b in new MonoBehaviour[] { gui, audio, exit })
		{
			// The method must be public, declared on the behaviour's own type and take as many int
			// parameters as there are arguments; the first of gui, audio and exit that has such a
			// method gets the call.
			MethodInfo m = b.GetType().GetMethod(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly, null, args.Select(a => typeof(int)).ToArray(), null);
			if (m == null) continue;
			m.Invoke(b, args.Cast<object>().ToArray());
			return true;
		}
		return false;
	}

	public static string Status()
	{
		Score score = Score.Instance;
		// Open screens are the GameObject fields declared on GuiManager itself whose objects are
		// active in the hierarchy, listed by object name.
		IEnumerable<string> open = typeof(GuiManager).GetFields().Where(f => f.DeclaringType == typeof(GuiManager) && f.FieldType == typeof(GameObject))
			.Select(f => (GameObject)f.GetValue(gui)).Where(g => g != null && g.activeInHierarchy).Select(g => g.name);
		// HP shows at most one decimal and souls at most two, and newlines in the shop text become
		// spaces so the status stays on one line.
		string status = string.Format(CultureInfo.InvariantCulture, "{0} | clock {1} | HP {2:0.#}/{3:0.#} | bones {4} | souls {5:0.##} | tile {6},{7} | tutorial: {8} | shop: {9} | open: {10}",
			gui.iState, gui.Clock.text, player.HPCurrent, player.HPMax, score.points, score.currency, map.CurrPosX, map.CurrPosY,
			gui.Tutorial ? gui.TutorialPanel.GetComponentInChildren<Text>().text : "done", gui.ShopDesc.text.Replace("\n", " "), string.Join(" ", open));
		if (gui.MapScreen.activeSelf)
			status += " | map:" + string.Concat(gui.MapImages.GetComponentsInChildren<RectTransform>().Select(r => $" {r.gameObject.name.Replace("(Clone)", "")} {r.anchoredPosition.x},{r.anchoredPosition.y}"));
		return status;
	}
}

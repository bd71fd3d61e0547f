/*
 * Drives the game through a scripted host and checks the resulting state. Each test calls
 * Host.Build for a new scene, sends it text commands such as "click", "wait", "move" and "attack"
 * through Host.Run, then reads the GUI manager, player, score, map, audio and hunters. The
 * constructor sends console output to a StringWriter, so tests can assert on lines the engine and
 * the ad and sound services print. Because engine state is static, tests run one at a time and
 * every constructor run refreshes the cached objects.
 */
using System;
using System.IO;
using File = System.IO.File;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Path = Pathfinding.Path;
using Pathfinding;
using Pathfinding.Util;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The engine's state is static: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test plays a fresh scene, built by the host, with its own save folder.
public class GameTests
{
	/// <summary>
	/// Collects every console line written during one test; tests search it with Contains and
	/// Regex.
	/// </summary>
	StringWriter output = new StringWriter();
	GuiManager gui;
	Player player;
	Score score;

	public GameTests()
	{
		// A new temporary folder per test keeps one test's save.txt from loading in another; the
		// start test relies on this when it expects 0 currency.
		Application.persistentDataPath = Directory.CreateTempSubdirectory().FullName;
		// Redirected before Build, so anything printed while the scene is built also lands in
		// output.
		Console.SetOut(output);
		Host.Build();
		(gui, player, score) = (Host.gui, Host.player, Score.Instance);
	}

	/// <summary>
	/// ToArray runs each command in order before Last picks the final reply. Without it, Last on a
	/// projected array can call the selector for the last item only. An empty call throws from
	/// Last.
	/// </summary>
	static string Do(params string[] commands) { return commands.Select(Host.Run).ToArray().Last(); }

	// The hunter on the current tile
	static Hunter Hunter() { return UnityEngine.Object.FindObjectsOfType(typeof(Hunter)).Cast<Hunter>().Single(); }

	// Starts a level; the hunters move once the tutorial has left step 0.
	static void Play(bool huntersMove = true)
	{
		// "wait 0" takes the place of the tutorial click, so the tutorial stays at step 0 and the
		// hunters stay put. "wait 2" lets the fade from Transition reach Gameplay.
		Do(huntersMove ? "click AdvanceTutorial" : "wait 0", "click ToGameplay", "wait 2");
	}

	string TutorialText { get { return gui.TutorialPanel.GetComponentInChildren<Text>().text; } }

	[Fact]
	public void StartFillsHpAddsTheHoardAndFadesToGameplayWithForestMusic()
	{
		// Worked case: at ScoreLevel 4 the start adds 600 points, and HP 5 is refilled to 100.
		score.ScoreLevel = 4;
		player.HPCurrent = 5;
		Do("click ToGameplay");
		Assert.Equal(GuiManager.GuiStates.Transition, gui.iState);
		Assert.Equal(100, player.HPCurrent);
		Assert.Equal(600, score.points);
		Do("wait 2");
		Assert.Equal(GuiManager.GuiStates.Gameplay, gui.iState);
		Assert.False(gui.TitleScreen.activeSelf);
		Assert.True(Host.audio.MusicSource.isPlaying);
		Assert.Equal("forest", Host.audio.MusicSource.clip.name);
		// No save file: nothing is loaded
		Assert.Equal(0, score.currency);
		Assert.False(gui.ShopButtons[1].interactable);
	}

	[Fact]
	public void ClockCountsDownWithTwoDigitSecondsThenTimesOutToTheShopMusic()
	{
		Play(false);
		Do("wait 55");
		// After 55 seconds the clock reads five minutes and a seconds value padded to two digits,
		// for example 5:05 and not 5:5.
		Assert.Matches("^5:0[0-9]$", gui.Clock.text);
		// Points set just before the timeout come back as 150 currency, so timing out banks them.
		score.points = 150;
		Do("wait 310");
		Assert.Equal(GuiManager.GuiStates.Win, gui.iState);
		Assert.True(gui.TimeoutScreen.activeSelf);
		Assert.Equal(150, score.currency);
		Assert.Equal("winshop", Host.audio.MusicSource.clip.name);
		Assert.True(Host.audio.MusicSource.isPlaying);
	}

	[Fact]
	public void PauseHaltsClockMusicAndHuntersUntilResumed()
	{
		Play();
		Do("click OnPausePress");
		string clock = gui.Clock.text;
		// The player stands on the hunter during the pause. atkCooldown staying false shows no
		// shot was fired until the game is resumed.
		player.transform.position = Hunter().transform.position;
		Do("wait 1");
		Assert.True(gui.PauseScreen.activeSelf);
		Assert.False(Host.audio.MusicSource.isPlaying);
		Assert.Equal(clock, gui.Clock.text);
		Assert.False(Hunter().atkCooldown);
		player.transform.position = Hunter().transform.position;
		Do("click OnPausePress");
		Assert.Equal(GuiManager.GuiStates.Gameplay, gui.iState);
		Assert.True(Host.audio.MusicSource.isPlaying);
		Assert.True(Hunter().atkCooldown);
	}

	[Fact]
	public void TutorialHoldsHuntersAtStepZeroThenAdvancesAndHides()
	{
		Play(false);
		Vector3 start = Hunter().transform.position;
		Do("wait 3");
		Assert.Equal(start, Hunter().transform.position);
		Do("click AdvanceTutorial");
		Assert.StartsWith("Move into bushes", TutorialText);
		Do("move -8 0");
		Assert.StartsWith("Tap on hunters", TutorialText);
		// The hunter has 12 HP and the creature deals 6 per attack, so two attacks kill it and the
		// tutorial moves on.
		Do("attack", "attack");
		Assert.StartsWith("Tap on sheep", TutorialText);
		Do("click AdvanceTutorial");
		Assert.StartsWith("Move to the map edges", TutorialText);
		Do("click AdvanceTutorial");
		Assert.False(gui.TutorialPanel.activeSelf);
	}

	[Fact]
	public void BushesHideTheCreatureFromHunters()
	{
		Play();
		Do("move -8 0");
		Assert.True(player.hiding);
		// The hunter is put 5 units from the hidden creature; after half a second it has still not
		// spotted it.
		Hunter().transform.position = new Vector3(-8, 0, 5);
		Do("wait 0.5");
		Assert.False(Hunter().spotted);
		Do("move 0 0");
		Assert.False(player.hiding);
	}

	[Fact]
	public void HuntersWaitWalkToTheirWaypointAndWrapToTheFirst()
	{
		Play();
		Hunter hunter = Hunter();
		hunter.transform.position = hunter.waypoints[1].position;
		(hunter.currentWaypointIndex, hunter.isWaiting, hunter.WaitTimer) = (1, true, 0);
		Do("wait 0.5");
		// The hunter is still waiting after 0.5 s, and by 1.5 s the index has gone from 1 back to
		// 0.
		Assert.True(hunter.isWaiting);
		Do("wait 1");
		Assert.Equal(0, hunter.currentWaypointIndex);
		Do("wait 8.5");
		// After walking, the hunter is within 1 unit of waypoint 0 and its index has already moved
		// on to 1.
		Assert.True((hunter.transform.position - hunter.waypoints[0].position).magnitude < 1);
		Assert.Equal(1, hunter.currentWaypointIndex);
	}

	[Fact]
	public void HuntersSpotChaseAndShootWithACooldownThenGoBackToPatrol()
	{
		Play();
		Hunter hunter = Hunter();
		hunter.transform.position = new Vector3(12, 0, 12);
		Do("move 12 6", "move 12 6");
		Assert.True(hunter.spotted);
		Assert.Same(player.transform, hunter.mover.target);
		Assert.True(hunter.atkCooldown);
		// One shot per second at 10 HP each: 100 becomes 90, then 80. The cooldown is set again
		// right after each shot.
		Do("wait 1");
		Assert.Equal(90, player.HPCurrent);
		Assert.True(hunter.atkCooldown);
		Do("wait 1");
		Assert.Equal(80, player.HPCurrent);
		// Out of sight, the hunter drops the chase, and the mover's target goes back to the
		// current waypoint.
		Do("move -15 -15");
		Assert.False(hunter.spotted);
		Assert.Same(hunter.waypoints[hunter.currentWaypointIndex], hunter.mover.target);
	}

	[Fact]
	public void RocksBlockSightAndBullets()
	{
		// Runs without Play. From (4,12) a rock hides the creature, while at (12,4) it is seen.
		Do("move 4 12");
		Assert.False(Hunter().spotted);
		Do("move 12 4");
		Assert.True(Hunter().spotted);
		// A bullet is spawned at the blocked spot heading along +x. It is gone within 0.2 s and HP
		// stays at 100.
		UnityEngine.Object.Instantiate(Hunter().bullet, new Vector3(4, 0, 12), Quaternion.LookRotation(new Vector3(1, 0, 0), Vector3.up));
		Do("wait 0.2");
		Assert.Empty(UnityEngine.Object.FindObjectsOfType(typeof(Bullet)));
		Assert.Equal(100, player.HPCurrent);
	}

	[Fact]
	public void BulletsHurtAndTheCreatureDiesAtZeroHp()
	{
		Play(false);
		player.HPCurrent = 15;
		// The bullet starts 3 units down the z axis and heads along +z. One hit takes 10: 15
		// becomes 5, and the second hit ends in Death.
		UnityEngine.Object.Instantiate(Hunter().bullet, new Vector3(0, 0, -3), Quaternion.identity);
		Do("wait 0.2");
		Assert.Equal(5, player.HPCurrent);
		UnityEngine.Object.Instantiate(Hunter().bullet, new Vector3(0, 0, -3), Quaternion.identity);
		Do("wait 2");
		Assert.Equal(GuiManager.GuiStates.Death, gui.iState);
		Assert.True(gui.DeathScreen.activeSelf);
	}

	[Fact]
	public void KillingEveryHunterOfTheMapWinsTheLevel()
	{
		Play();
		// Nine tiles with one hunter each. The creature crosses the right edge twice, then the top
		// edge once, and wrapping brings every tile of the grid in turn. Each kill lowers
		// KillCount by one, to -9.
		for (int i = 0; i < 9; i++)
		{
			Do("attack");
			Assert.Equal(6, Hunter().HPCurrent);
			Do("attack", i % 3 == 2 ? "move 0 21" : "move 21 0");
		}
		Assert.Equal(-9, score.KillCount);
		Assert.Contains("sound: effect h_death", output.ToString());
		Do("wait 2");
		Assert.Equal(GuiManager.GuiStates.Win, gui.iState);
		Assert.True(gui.WinScreen.activeSelf);
		Assert.Equal(900, score.currency);
	}

	[Fact]
	public void ShopShowsDescriptionsAndSellsARowInOrderAtItsPrices()
	{
		score.currency = 3000;
		// Place 9 of the row has no button until place 8 is bought, so Run answers "no button".
		Do("click ContinueToShop", "click OnButtonShop 8");
		Assert.Equal(gui.UpgDescriptions[8], gui.ShopDesc.text);
		Assert.StartsWith("no button", Do("click OnButtonShop 9"));
		// The row's places cost 200, 400, 800 and 1600, which adds up to exactly 3000. Ids 8 to 11
		// fill Upgrades[8/4] = Upgrades[2] with 4.
		foreach (int id in new[] { 8, 9, 10, 11 })
			Do("click OnButtonShop " + id, "click Purchase");
		Assert.Equal(0, score.currency);
		Assert.All(gui.ShopButtons.Skip(8).Take(4), b => Assert.False(b.interactable));
		Assert.Equal(4, player.Upgrades[2]);
		Assert.True(File.Exists(System.IO.Path.Combine(Application.persistentDataPath, "save.txt")));
		// With nothing left, id 0 is not affordable, so the Purchase button is hidden.
		Do("click OnButtonShop 0");
		Assert.False(gui.PurchaseBttn.activeSelf);
		Assert.StartsWith("no button", Do("click Purchase"));
	}

	[Theory]
	[InlineData(4, 199, false)]
	[InlineData(4, 200, true)]
	[InlineData(5, 399, false)]
	[InlineData(5, 400, true)]
	[InlineData(6, 799, false)]
	[InlineData(6, 800, true)]
	[InlineData(7, 1599, false)]
	[InlineData(7, 1600, true)]
	public void PurchaseShowsOnlyWhenTheRowPlaceIsAffordable(int id, float souls, bool shown)
	{
		// Ids 4 to 7 are places 0 to 3 of a row, priced 200 and doubling at each place. One soul
		// short of the price hides Purchase.
		score.currency = souls;
		gui.OnButtonShop(id);
		Assert.Equal(shown, gui.PurchaseBttn.activeSelf);
	}

	[Fact]
	public void UpgradesRaiseHpDamageBonesSoulsAndRegenerate()
	{
		// Buying all 16 ids gives four rows of four. Each of four purchases multiplies HPMax by
		// 1.2, and each of four others multiplies Damage by 1.5.
		for (int id = 0; id < 16; id++)
			player.Upgrade(id);
		Assert.Equal(100 * Math.Pow(1.2, 4), player.HPMax, 2);
		Assert.Equal(6 * Math.Pow(1.5, 4), player.Damage, 2);
		Assert.Equal(4, score.ScoreLevel);
		score.AddPoints("hunter");
		score.AddPoints("sheep");
		// At ScoreLevel 4 a hunter and a sheep together give 144 points. Banking then multiplies
		// them by 1.13.
		Assert.Equal(144, score.points);
		score.BankPoints();
		Assert.Equal(144 * 1.13, score.currency, 2);
		Play();
		player.HPCurrent = 10;
		Do("wait 1");
		// Regeneration adds 1% of HPMax per second.
		Assert.Equal(10 + player.HPMax * 0.01, player.HPCurrent, 1);
	}

	[Fact]
	public void KillsHealOnlyWithTheUpgradeAndNeverAboveHpMax()
	{
		// Heal amounts traced below: no upgrade gives nothing. After id 8, a kind-1 heal gives +10
		// and a kind-2 heal gives nothing. After id 9, a kind-2 heal gives +20. Every result is
		// capped at HPMax 100.
		player.HPCurrent = 50;
		player.HealPlayer(1);
		Assert.Equal(50, player.HPCurrent);
		player.Upgrade(8);
		player.HealPlayer(2);
		Assert.Equal(50, player.HPCurrent);
		player.HealPlayer(1);
		Assert.Equal(60, player.HPCurrent);
		player.Upgrade(9);
		player.HealPlayer(2);
		Assert.Equal(80, player.HPCurrent);
		player.Upgrade(10);
		player.HealPlayer(1);
		Assert.Equal(100, player.HPCurrent);
		player.HPCurrent = 90;
		player.HealPlayer(2);
		Assert.Equal(100, player.HPCurrent);
	}

	[Fact]
	public void ANewRunLoadsTheSoulsUpgradesAndShopButtons()
	{
		score.currency = 700;
		// Ids 4 and 0 cost 200 each, so 700 drops to 300. The save made by Purchase is loaded
		// after a rebuild.
		Do("click ContinueToShop", "click OnButtonShop 4", "click Purchase", "click OnButtonShop 0", "click Purchase");
		Host.Build();
		Do("click ToGameplay");
		Assert.Equal(300, Score.Instance.currency);
		// Damage 9 is 6 times 1.5 and HP 120 is 100 times 1.2, so id 4 raises damage and id 0
		// raises HP. The open buttons are the next place of rows 0 and 1 and the first place of
		// rows 2 and 3.
		Assert.Equal(9, Host.player.Damage, 3);
		Assert.Equal(120, Host.player.HPCurrent, 3);
		Assert.Equal(new[] { 1, 5, 8, 12 }, Enumerable.Range(0, 16).Where(i => Host.gui.ShopButtons[i].interactable));
	}

	[Fact]
	public void AdsAddSoulsOnceAndPlayOnTheWayToTheShopEveryHalfHour()
	{
		score.currency = 100;
		Do("click ContinueToShop", "click OnWatchAd");
		// The ad turns 100 souls into 120 and disables both ad buttons, so a second click finds no
		// button.
		Assert.Equal(120, score.currency, 3);
		Assert.False(gui.WatchAdButtonA.interactable || gui.WatchAdButtonB.interactable);
		Assert.StartsWith("no button", Do("click OnWatchAd"));
		Assert.Single(Regex.Matches(output.ToString(), "ads: plays"));
		// With the clock at 1800 s, going to the shop plays a second ad.
		Time.time = 1800;
		Do("click ContinueToShop", "click ContinueToShop");
		Assert.Equal(2, Regex.Matches(output.ToString(), "ads: plays").Count);
	}

	[Fact]
	public void NextLevelBringsANewMapAndResetsTheKillCount()
	{
		Play();
		GameObject tile = Host.map.Map[1, 1];
		score.KillCount = -3;
		Do("click ContinueToShop", "click OnShopContinue", "wait 2");
		Assert.NotSame(tile, Host.map.Map[1, 1]);
		Assert.Equal(0, score.KillCount);
		Assert.Equal(GuiManager.GuiStates.Gameplay, gui.iState);
		Assert.Equal(12, Hunter().HPCurrent);
	}

	[Fact]
	public void CrossingEdgesWrapsRoundTheMapAndTheMapShowsVisitedTiles()
	{
		// Instantiated tiles carry a "(Clone)" suffix, which is removed so names match the map
		// text.
		string Kind(int x, int y) => Host.map.Map[x, y].name.Replace("(Clone)", "");
		// Crossing the right edge at x 21 moves to tile column 2 and puts the player at x -19,
		// keeping z 5. The old tile is deactivated, and a second crossing wraps to column 0.
		Do("move 21 5");
		Assert.Equal((2, 1), (Host.map.CurrPosX, Host.map.CurrPosY));
		Assert.Equal(new Vector3(-19, 0, 5), player.transform.position);
		Assert.False(Host.map.Map[1, 1].activeSelf);
		Do("move 21 5");
		Assert.Equal(0, Host.map.CurrPosX);
		string shown = Do("click ToggleMap", "click ToggleMap", "click ToggleMap");
		// Tile offsets are 60 per step, counted with wrapping from column 0: column 1 is at 60 and
		// column 2 at -60.
		Assert.EndsWith($"map: {Kind(1, 1)} 60,0 {Kind(2, 1)} -60,0", shown);
	}

	[Fact]
	public void CreditsTakeThePlaceOfThePauseScreenAndBack()
	{
		Do("click OnEnterCredits");
		Assert.True(gui.CreditsScreen.activeSelf && !gui.PauseScreen.activeSelf);
		Do("click OncreditsBack");
		Assert.True(!gui.CreditsScreen.activeSelf && gui.PauseScreen.activeSelf);
	}

	[Fact]
	public void PartnerButtonOpensThePartnerPage()
	{
		Do("click OnVellanoBtn");
		Assert.Contains("opens http://partner.example", output.ToString());
	}

	[Fact]
	public void QuitEndsTheProgram()
	{
		// Main reads commands from standard input. QuitGame stops it, so ToGameplay never runs and
		// no Transition appears.
		Console.SetIn(new StringReader("click QuitGame\nclick ToGameplay\n"));
		Host.Main();
		Assert.True(Application.quitting);
		Assert.DoesNotContain("Transition", output.ToString());
	}

	[Fact]
	public void MusicTracksToggleStopAndEffectsPlayAsOneShots()
	{
		AudioManager audio = Host.audio;
		audio.PlayTrack(1);
		audio.PlayTrack(7);
		Assert.Equal(7, audio.TrackIndex);
		Assert.Equal("winshop", audio.MusicSource.clip.name);
		// Switching from track 1 to track 7 stops the old clip, then plays winshop.
		Assert.EndsWith("stops winshop\nsound: plays winshop\n", output.ToString().Replace("\r", ""));
		audio.ToggleTrack();
		Assert.False(audio.MusicSource.isPlaying);
		audio.ToggleTrack();
		Assert.True(audio.MusicSource.isPlaying);
		audio.StopTrack();
		// After StopTrack, toggling does not start the music again.
		audio.ToggleTrack();
		Assert.False(audio.MusicSource.isPlaying);
		audio.PlayTrack(0);
		Assert.Equal("forest", audio.MusicSource.clip.name);
		// Calls every public parameterless AudioManager method whose name lacks "Track". Ten
		// distinct effect names are expected, and the music keeps playing.
		foreach (MethodInfo effect in typeof(AudioManager).GetMethods().Where(m => m.DeclaringType == typeof(AudioManager) && m.GetParameters().Length == 0 && !m.Name.Contains("Track")))
			effect.Invoke(audio, null);
		Assert.Equal(10, Regex.Matches(output.ToString(), @"effect \w+").Select(m => m.Value).Distinct().Count());
		Assert.True(audio.MusicSource.isPlaying);
	}

	[Fact]
	public void HealthBarFollowsHpClampedAndTexturesTakeAColour()
	{
		Image fill = player.GetComponentInChildren<Image>();
		player.HPCurrent = 25;
		Do("wait 0.03");
		// The fill is HP over HPMax: 25 gives 0.25, -10 clamps to 0.01, and 150 clamps to 1.
		Assert.Equal(0.25f, fill.fillAmount);
		player.HPCurrent = -10;
		Do("wait 0.03");
		Assert.Equal(0.01f, fill.fillAmount);
		player.HPCurrent = 150;
		Do("wait 0.03");
		Assert.Equal(1f, fill.fillAmount);
		Texture2D texture = GuiFloatingHealthBar.CreateTexture(new Color(1, 0, 0, 1));
		Assert.Equal((1, 1), (texture.width, texture.height));
		Assert.Equal(new Color(1, 0, 0, 1), texture.GetPixel(0, 0));
	}

	[Fact]
	public void BillboardsTurnToTheCameraEachFrame()
	{
		Transform camera = Camera.main.transform;
		camera.LookAt(new Vector3(5, 0, 5));
		Do("wait 0.03");
		Transform bar = player.GetComponentInChildren<CameraFacingBillboard>().transform;
		// The bar's forward points opposite the camera's forward, and its up matches the camera's
		// up.
		Assert.True((bar.rotation * Vector3.forward - camera.rotation * Vector3.back).magnitude < 1e-4f);
		Assert.True((bar.rotation * Vector3.up - camera.rotation * Vector3.up).magnitude < 1e-4f);
	}

	[Fact]
	public void ReferenceHelpersGetANewGuidWhenEmptyOrShared()
	{
		UnityReferenceHelper first = new GameObject("Helper").AddComponent<UnityReferenceHelper>();
		string guid = first.GetGUID();
		Assert.False(string.IsNullOrEmpty(guid));
		UnityReferenceHelper copy = UnityEngine.Object.Instantiate(first.gameObject).GetComponent<UnityReferenceHelper>();
		// A copy shares its GUID with the original, so it gets a new one. Reset keeps a GUID that
		// is not shared.
		Assert.NotEqual(guid, copy.GetGUID());
		first.Reset();
		Assert.Equal(guid, first.GetGUID());
	}

	[Fact]
	public void LockFreeStackPopsAllNewestFirstAndEmpties()
	{
		var stack = new LockFreeStack();
		var (older, newer) = (new Path(), new Path());
		stack.Push(older);
		stack.Push(newer);
		var all = stack.PopAll();
		// PopAll returns the newest path, linked through next to the older one. The chain ends in
		// null, and an empty stack pops null.
		Assert.Same(newer, all);
		Assert.Same(older, all.next);
		Assert.Null(older.next);
		Assert.Null(stack.PopAll());
	}
}

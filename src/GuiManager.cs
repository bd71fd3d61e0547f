/*
 * Runs the game's screen flow as one state machine. iState picks which panels show, whether the
 * round clock runs, and how the black overlay fades. Starting a round, dying and winning each set
 * an in-between state (Transition, Dying, Winning) and arm FadingOut with FadeTimer. Update then
 * fades the overlay to black, holds it, reveals the matching screen, fades back and settles on
 * Gameplay, Death or Win. Between rounds the shop sells sixteen upgrades in four tiers of four,
 * and each slot's price and unlock depend on its index modulo four. Other scripts reach this
 * object through the static Instance set in Awake.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class GuiManager : MonoBehaviour
{

	/// <summary>
	/// Assigned in Awake, so callers that read Instance before any GuiManager has awoken get null,
	/// and a second GuiManager replaces the first.
	/// </summary>
	static GuiManager instance = null;
	public static GuiManager Instance {
		get{ return instance; }
	}

	public enum GuiStates {
		Title, 
		Gameplay,
		Shopping, 
		Pause,
		Winning,
		Win,
		Credits,
		Transition,
		Dying,
		Death
	};

	/// <summary>
	/// Shop text indexed by upgrade slot 0 to 15. SetupDescriptions rebuilds it from Start, so any
	/// values set in the inspector are replaced.
	/// </summary>
	public string[] UpgDescriptions;

	public bool Tutorial = true;
	public Player player;

	// Public members
	public bool Paused;
	/// <summary>
	/// Waiting means the overlay is fully black and Update is holding before it swaps panels.
	/// FadingOut means the overlay is darkening rather than clearing.
	/// </summary>
	bool Waiting;
	bool FadingOut;
	/// <summary>
	/// Seconds per round. TimeRemaining is reset to this in Start and in each ToGameplay.
	/// </summary>
	public float TimeLimit = 360f; // 6 minutes
	public int TutorialState = 0;
	/// <summary>
	/// The slot last chosen in OnButtonShop, which Purchase then buys. It stays -1 until a slot is
	/// picked.
	/// </summary>
	int shopID = -1;
	/// <summary>
	/// Minimum seconds of Time.time between the ads that ContinueToShop plays.
	/// </summary>
	public float AddInterval = 1800.0f; //Equivalent to 30 minutes

	// GUI Screens
	public GameObject	PauseScreen;
	public GameObject   DeathScreen;
	public GameObject   TitleScreen;
	public GameObject 	WinScreen;
	public GameObject   ShopScreen;
	public GameObject TimeoutScreen;
	public GameObject TutorialPanel;
	public GameObject CreditsScreen;
	public GameObject MapScreen;

	// Mapping Stuff
	public GameObject MapImages;
	public GameObject UnvisitedPosition;
	public GameObject VisitedPosition;
	public GameObject VisitedFieldPosition;
	public GameObject VisitedTownPosition;

	// Timer
	public Text Clock;
	/// <summary>
	/// Time.time of the last ad from ContinueToShop. It starts at 0, so the first ad plays once
	/// AddInterval seconds have passed.
	/// </summary>
	float Timestamp;

	// Shopping menu
	public Text ShopDesc;
	public GameObject PurchaseBttn;
	/// <summary>
	/// Sixteen shop buttons that match UpgDescriptions. Purchase disables the bought button and
	/// enables the next one in its group of four.
	/// </summary>
	public Button[] ShopButtons = new Button[16];

	// Screen Fade
	public CanvasGroup BlackScreen;
	/// <summary>
	/// Length of each fade half in seconds. The alpha formulas in Update multiply FadeTimer by 2,
	/// which reaches exactly 1 at this value of 0.5.
	/// </summary>
	float TimeForFading = 0.5f;

	// Ad buttons
	public Button WatchAdButtonA;
	public Button WatchAdButtonB;
	/// <summary>
	/// Seconds left in the round. It counts down only in Gameplay.
	/// </summary>
	float TimeRemaining;
	float FadeTimer;
	/// <summary>
	/// Set when the clock runs out, so the Winning reveal shows the timeout screen instead of the
	/// win screen.
	/// </summary>
	bool Timeout;

	/// <summary>
	/// Anchored position of the map marker UpdateMap placed last, reused for every marker.
	/// </summary>
	public Vector2 vPosGrid;
	// Current GUI state
	public GuiStates iState;

	// Use this for initialization
	void Awake() {
		instance = this;
	}

	/// <summary>
	/// Begins on the title screen with Paused set, showing only the title and, when Tutorial is on,
	/// the tutorial panel. It needs an object tagged Player that has a Player component.
	/// </summary>
	void Start () {
		VungleAndroid.init("YOUR_VUNGLE_APP_ID" );
		// Set screens visibility
		TitleScreen.SetActive( true );
		PauseScreen.SetActive( false );
		DeathScreen.SetActive( false );
		WinScreen.SetActive( false );
		ShopScreen.SetActive( false );
		TimeoutScreen.SetActive( false );
		MapScreen.SetActive( false );

		Paused = true;
		iState = GuiStates.Title;

		// Tutorial
		if (Tutorial) {
			TutorialPanel.SetActive(true);
		} else {
			TutorialPanel.SetActive(false);
		}

		// Timer
		TimeRemaining = TimeLimit;
		player = GameObject.FindGameObjectWithTag("Player").GetComponent<Player>();

		// Setting up text
		SetupDescriptions();
	}

	// Update is called once per frame
	void Update () {
		// Handle the pausing
		if (iState == GuiStates.Pause || iState == GuiStates.Title) {
			// Title, Pause, Death and Win are resting states: nothing counts down or fades in
			// them.
			return;
		}

		if (iState == GuiStates.Death) {
			return;
		}

		if (iState == GuiStates.Win) {
			return;
		}

		if (iState == GuiStates.Gameplay) {
			TimeRemaining -= Time.deltaTime;
			// The clock shows whole minutes and zero-padded seconds. With TimeRemaining at 125.7,
			// minutes is 2 and seconds is 5, padded to 05, giving 2:05.
			string minutes = Mathf.FloorToInt (TimeRemaining / 60).ToString ();
			string seconds = Mathf.FloorToInt (TimeRemaining % 60).ToString ();
			if (seconds.Length < 2) {
				seconds = "0"+seconds;
			}
			Clock.text = minutes + ":" + seconds;

			// When time runs out the round ends through the win path, and Timeout steers the
			// reveal to the timeout screen.
			if (TimeRemaining <= 0 && iState != GuiStates.Winning) {
				Timeout = true;
				WinGame ();
			}
			return;
		}

		// The remaining states run the fade cycle. After the fade-out finishes, the hold of
		// TimeForFading elapses; then the screen for the in-between state appears behind the black
		// overlay and FadeTimer is rearmed for the fade-in.
		if (FadeTimer <= 0 && Waiting) {
			Waiting = false;
			FadeTimer = TimeForFading;
			Debug.Log(iState);
			if (iState == GuiStates.Dying) {
				DeathScreen.SetActive(true);
				DeathScreen.GetComponent<AudioSource>().Play();
			} else if (iState == GuiStates.Winning) {
				if (Timeout) {
					TimeoutScreen.SetActive(true);
					Timeout = false;
					AudioManager.Instance.PlayTrack(1);
				} else {
					WinScreen.SetActive (true);
				}
				// Points are banked on both the win screen and the timeout screen.
				Score.Instance.BankPoints();
			} else if (iState == GuiStates.Transition) {
				// Transition clears every panel so that gameplay shows once the overlay clears.
				TitleScreen.SetActive(false);
				PauseScreen.SetActive(false);
				DeathScreen.SetActive(false);
				WinScreen.SetActive(false);
				ShopScreen.SetActive(false);
			}
			return;
		} else if (!Waiting) {
			if (FadingOut) {
				// Alpha rises as FadeTimer falls: 0 at 0.5, 0.5 at 0.25, 1 at 0. Frame steps
				// rarely land on 0 exactly, so the 0.99 check snaps the overlay to black and
				// starts the hold.
				BlackScreen.alpha = 1 - (2 * FadeTimer);
				if (BlackScreen.alpha >= 0.99f) {
					BlackScreen.alpha = 1f;
					FadingOut = false;
					FadeTimer = TimeForFading;
					Waiting = true;
					return;
				}
			} else {
				// The fade-in mirrors this as alpha drops from 1 to 0. Near zero, each in-between
				// state becomes its resting state: Dying to Death, Winning to Win, Transition to
				// Gameplay.
				BlackScreen.alpha = 2 * FadeTimer;
				if (BlackScreen.alpha <= 0.01f) {
					BlackScreen.alpha = 0f;
					FadeTimer = 0;
					if (iState == GuiStates.Dying) {
						iState = GuiStates.Death;
					} else if (iState == GuiStates.Winning) {
						iState = GuiStates.Win;
						// Skips restarting track 1 when the timeout reveal has already started it.
						if (AudioManager.Instance.TrackIndex != 1) {
							AudioManager.Instance.PlayTrack(1);
						}
					} else if (iState == GuiStates.Transition) {
						iState = GuiStates.Gameplay;
						AudioManager.Instance.PlayTrack(0);
					}
				}
			}
		}
		// The branches above that return skip this decrement, so a freshly armed FadeTimer starts
		// counting on the next frame.
		FadeTimer -= Time.deltaTime;
	}

	// Go to gameplay
	public void ToGameplay()
	{
		// Load if new game
		if (iState == GuiStates.Title) {
			// Save data loads only when a round starts from the title, not when returning from the
			// shop.
			SaveControl.Instance.Load ();
		}

		// Restore HP
		player.SetHP ("Full");

		// Check complete
		if (Score.Instance.ScoreLevel == 4) {
			// Awards a 600-point bonus when ScoreLevel is 4 at the start of a round.
			Score.Instance.AddPoints(600);
		}

		// Reset Timer
		TimeRemaining = TimeLimit;
		// Transition with FadingOut starts the fade cycle in Update, which ends in Gameplay.
		iState = GuiStates.Transition;
		FadingOut = true;
		FadeTimer = TimeForFading;

		// Transition is neither Gameplay nor Pause, so this call only toggles the track and skips
		// the pause sound.
		OnPausePress();
	}

	// Going to Shop
	public void OnEnterShop() {
		ShopScreen.SetActive (true);
	}

	public void OnEnterCredits ()
	{
		PauseScreen.SetActive (false);
		CreditsScreen.SetActive (true);
	}

	public void OncreditsBack ()
	{
		CreditsScreen.SetActive (false);
		PauseScreen.SetActive (true);
	}

	// Player dying
	public void PlayerDeath() {
		// Stops repeated death calls from restarting the fade.
		if (iState == GuiStates.Dying || iState == GuiStates.Death) {
			return;
		}
		Debug.Log ("Player Died");
		AudioManager.Instance.StopTrack ();
		Paused = true;
		iState = GuiStates.Dying;
		FadingOut = true;
		FadeTimer = TimeForFading;
	}

	// Pausing
	public void OnPausePress() {
		// Enable or disable toggle

		AudioManager.Instance.ToggleTrack();

		// The pause sound is skipped during Transition, but ToggleTrack runs in every state.
		if (iState != GuiStates.Transition) {
			AudioManager.Instance.PlayPauseToggle();
		}

		// Only Gameplay and Pause swap with each other. Any other state leaves the screens and
		// Paused unchanged.
		if (iState == GuiStates.Gameplay) {
			iState = GuiStates.Pause;
			PauseScreen.SetActive( true );
			Paused = true;
		} else if (iState == GuiStates.Pause) {
			iState = GuiStates.Gameplay;
			PauseScreen.SetActive( false );
			Paused = false;
		}
	}

	public void WinGame() {
		// Winning is set before OnPausePress, so that call toggles the track and plays the pause
		// sound without showing the pause screen.
		iState = GuiStates.Winning;
		OnPausePress ();
		FadingOut = true;
		FadeTimer = TimeForFading;
	}

	public void ContinueToShop() {
		// Trigger ad if enough time has passed
		if (Time.time - Timestamp >= AddInterval) {
			VungleAndroid.playAd(false, string.Empty);
			Timestamp = Time.time;
		}
		WinScreen.SetActive (false);
		TimeoutScreen.SetActive (false);
		ShopScreen.SetActive (true);
		// Round points are reset here, after Update banked them when the win or timeout screen
		// appeared.
		Score.Instance.SetPoints (0);
		// Re-enables the currency ad for this shop visit.
		WatchAdButtonA.interactable = true;
		WatchAdButtonB.interactable = true;
	}

	public void OnButtonShop(int ID) {
		AudioManager.Instance.ButtonClickSFX ();
		ShopDesc.text = UpgDescriptions [ID];
		shopID = ID;
		PurchaseBttn.SetActive (false);
		// The tier is the slot index modulo four, and the price doubles per tier. For example, ID
		// 6 is tier 2 and costs 800. The buy button shows only if currency covers that price.
		if (ID % 4 == 0) {
			if (Score.Instance.currency >= 200) {
				PurchaseBttn.SetActive(true);
			}	
		} else if (ID % 4 == 1) {
			if (Score.Instance.currency >= 400) {
				PurchaseBttn.SetActive(true);
			}	
		} else if (ID % 4 == 2) {
			if (Score.Instance.currency >= 800) {
				PurchaseBttn.SetActive(true);
			}	
		} else {
			if (Score.Instance.currency >= 1600) {
				PurchaseBttn.SetActive(true);
			}	
		}
	}

	public void Purchase() {
		// Disable current button
		ShopButtons [shopID].interactable = false;

		// Enable next button and set money
		if (shopID % 4 == 0) {
			// Tiers 0 to 2 unlock the next slot in the same group. Tier 3 ends its group, so
			// nothing further unlocks. For example, buying slot 5 costs 400 and enables slot 6.
			Score.Instance.currency -= 200;
			ShopButtons [shopID+1].interactable = true;
		} else if ((shopID % 4) == 1) {
			Score.Instance.currency -= 400;
			ShopButtons [shopID+1].interactable = true;
		} else if ((shopID % 4) == 2) {
			Score.Instance.currency -= 800;
			ShopButtons [shopID+1].interactable = true;
		} else if ((shopID % 4) == 3) {
			Score.Instance.currency -= 1600;
		}

		// Hides the buy button until another slot is selected, then applies the upgrade and saves.
		PurchaseBttn.SetActive(false);
		// Apply
		player.Upgrade (shopID);
		// Save purchases
		SaveControl.Instance.Save ();
	}

	public void OnShopContinue() {
		// RESET EVERYTHING
		MapController.Instance.Regenerate ();
		// Regenerates the map and zeroes KillCount before the next round starts.
		Score.Instance.KillCount = 0;
		ToGameplay ();
	}

	public void OnWatchAd() {
		VungleAndroid.playAd(false, string.Empty);
		// Multiplies currency by 1.2. Both ad buttons then stay disabled until the next
		// ContinueToShop, so this happens once per shop visit.
		Score.Instance.currency *= 1.2f;
		WatchAdButtonA.interactable = false;
		WatchAdButtonB.interactable = false;
	}

	public void ToggleMap() {
		// Markers are rebuilt only when the map opens.
		MapScreen.SetActive (!MapScreen.activeSelf);
		if (MapScreen.activeSelf) {
			UpdateMap ();
		}
	}

	public void OnVellanoBtn() {
		Application.OpenURL ("http://partner.example");
		Application.ExternalEval ("window.open('http://partner.example','_blank')");
	}

	/// <summary>
	/// Places a marker for every tile except the player's own for which TileCheck passes. Markers
	/// sit at offsets from the player's tile on a wrapping grid of 60 by 35 units per tile.
	/// </summary>
	public void UpdateMap() {
		ClearMap ();
		int x = MapController.Instance.CurrPosX;
		int y = MapController.Instance.CurrPosY;
		int width = MapController.Instance.width;
		int height = MapController.Instance.height;
		int halfWidth = width / 2;
		int halfHeight = height / 2;
		int bumpX = halfWidth - x;
		int bumpY = halfHeight - y;

		for (int w=0; w<width; w++) {
			for (int h=0; h<height; h++) {
				int newX = w+bumpX;
				if (newX >= width) {
					newX -= width;
				}
				if (newX < 0) {
					newX += width;
				}
				int newY = h+bumpY;
				if (newY >= height) {
					newY -= height;
				}
				if (newY < 0) {
					newY += height;
				}

				// Skip self tile
				if (w == x && h == y) {
					continue;
				}

				if (MapController.Instance.TileCheck(w, h)) {
					// The offset from the player's tile is wrapped so markers stay within half the
					// map on each side. With width 5, x 0 and w 4, gridX is 240, which is above
					// 120, so it becomes -60, one tile to the left.
					float gridX = 60 * (w-x);
					float gridY = 35 * (h-y);
					if (gridX > 60*halfWidth) {
						gridX -= 60 * width;
					} else if (gridX < -60*halfWidth) {
						gridX += 60*width;
					}
					if (gridY > 35*halfHeight) {
						gridY -= 35 * height;
					} else if (gridY < -35*halfHeight) {
						gridY += 35*height;
					}
					                  
					vPosGrid.x = gridX;
					vPosGrid.y = gridY;
					Debug.Log("W: "+w+" X: "+x);
					Debug.Log("H: "+h+" Y: "+y);

					// The marker prefab depends on whether the tile object's name contains Forest,
					// Field or Town. A tile matching none of these gets no marker.
					if (MapController.Instance.Map[w, h].name.Contains("Forest"))
					{
						// Visible
						GameObject visPos = Instantiate (VisitedPosition);
						visPos.transform.SetParent(MapImages.transform, false);
						visPos.GetComponent<RectTransform>().anchoredPosition = vPosGrid;
					}
					else if (MapController.Instance.Map[w,h].name.Contains("Field"))
					{
						// Visible
						GameObject visPos = Instantiate(VisitedFieldPosition);
						visPos.transform.SetParent(MapImages.transform, false);
						visPos.GetComponent<RectTransform>().anchoredPosition = vPosGrid;
					}
					else if (MapController.Instance.Map[w,h].name.Contains("Town"))
					{
						// Visible
						GameObject visPos = Instantiate(VisitedTownPosition);
						visPos.transform.SetParent(MapImages.transform, false);
						visPos.GetComponent<RectTransform>().anchoredPosition = vPosGrid;
					}
				}
			}
		}
	}

	public void ClearMap() {
		// Markers are removed by tag, so marker prefabs must carry the MapTile tag to be cleared.
		GameObject[] tiles = GameObject.FindGameObjectsWithTag ("MapTile");
		foreach (GameObject go in tiles) {
			Destroy (go);
		}

		Debug.Log ("Map image child elements: " + MapImages.transform.childCount);
	}

	/// <summary>
	/// Steps TutorialState through four hints. On the fifth call it hides the panel and turns
	/// Tutorial off.
	/// </summary>
	public void AdvanceTutorial() {
		if (!Tutorial) {
			return;
		}

		// Advance text and check, then remove
		Text text = TutorialPanel.GetComponentInChildren<Text> ();
		if (TutorialState == 0) {
			text.text = "Move into bushes to hide from hunters.";
			TutorialState++;
		} else if (TutorialState == 1) {
			text.text = "Tap on hunters to attack them! Try sneaking up behind them.";
			TutorialState++;
		} else if (TutorialState == 2) {
			text.text = "Tap on sheep to kill them for extra bones!";
			TutorialState++;
		} else if (TutorialState == 3) {
			text.text = "Move to the map edges to explore. Kill all hunters to win!";
			TutorialState++;
		} else {
			Tutorial = false;
			TutorialPanel.SetActive(false);
		}
	}
	/// <summary>
	/// Jumps to oldState before advancing, so the hint shown is the one after oldState. For
	/// example, passing 2 shows the sheep hint and leaves TutorialState at 3.
	/// </summary>
	public void AdvanceTutorial(int oldState) {
		if (!Tutorial) {
			return;
		}
		
		TutorialState = oldState;
		AdvanceTutorial();
	}

	public void SetupDescriptions() {
		// Slot i costs 200 times 2 to the power of (i modulo 4), matching OnButtonShop and
		// Purchase.
		UpgDescriptions = new string[16];
		UpgDescriptions [0] = ("HP UP: Increase your maximum health (+20%)"+"\n\n"+"     Price: 200");
		UpgDescriptions [1] = ("HP UP: Further increase your maximum health (+20%)"+"\n\n"+"     Price: 400");
		UpgDescriptions [2] = ("HP UP: Increase your health even more (+20%)"+"\n\n"+"     Price: 800");
		UpgDescriptions [3] = ("HP UP: You've reached the pinnacle of health! (+20%)"+"\n\n"+"     Price: 1600");
		UpgDescriptions [4] = ("Damage: Your claws feel sharper (+50%)"+"\n\n"+"     Price: 200");
		UpgDescriptions [5] = ("Damage: Your fangs seem longer (+50%)"+"\n\n"+"     Price: 400");
		UpgDescriptions [6] = ("Damage: Your muscles bulge with power (+50%)"+"\n\n"+"     Price: 800");
		UpgDescriptions [7] = ("Damage: Nothing can stand in your way! (+50%)"+"\n\n"+"     Price: 1600");
		UpgDescriptions [8] = ("Sheep Stalker: Regain some health by killing sheep (10%)"+"\n\n"+"     Price: 200");
		UpgDescriptions [9] = ("Man Muncher: Regain some health by killing hunters (20%)"+"\n\n"+"     Price: 400");
		UpgDescriptions [10] = ("Corpse Cruncher: Increase the health gained by killing (x2)"+"\n\n"+"     Price: 800");
		UpgDescriptions [11] = ("Regeneration: You're infused with vitality, granting passive health regeneration!"+"\n\n"+"     Price: 1600");
		UpgDescriptions [12] = ("Expert Sheep Slayer: You aquire more bones from sheep (+20%)"+"\n\n"+"     Price: 200");
		UpgDescriptions [13] = ("Expert Man Slayer: You aquire more bones from hunters (+20%)"+"\n\n"+"     Price: 400");
		UpgDescriptions [14] = ("Scavenger: You're able to earn more souls for each bone (+13%)"+"\n\n"+"     Price: 800");
		UpgDescriptions [15] = ("Personal Hoard: Start each level with 600 bones!"+"\n\n"+"     Price: 1600");
	}
}

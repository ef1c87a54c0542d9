using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

/// <summary>
/// Handles the game's events. (Deaths, Restarts, Adding coins, lives, etc).
/// </summary>
public class GameManager : MonoBehaviour
{
    //------------------------------ ENUMS ---------------------------//
    public enum GameState { Playing, PauseMenu, GameOverMenu, MainMenu, UnlocksMenu, StatsMenu };

    //------------------------ COMPONENT REFERENCES ------------------------//
    [Header("UI targets")]
    public GameObject livesUIParent;			    // Used to store the position where the UI lives icons need to start to spawn from
	public GameObject liveIcon;				        // Represents the lives of players
	public Text scoreText;						    // Text for showing the current score
	public Text coinsText;						    // Text for showing the current amount of coins player has
	public GameObject gameOverUI;				    // The UI showing the Game Over menu
	public GameObject pauseMenuUI;                  // The UI showing the Pause menu
    public GameObject gameUI;					    // The UI showing level text, coints text and other ui elements
    public GameObject MainMenuUI;					// The UI showing the main menu elements
    public GameObject unlocksMenuUI;				// The UI showing the unlocks menu elements

    [Header("Audio targets")]
    public AudioSource fxAudioSource;
    public AudioSource musicAudioSource;
    public AudioClip powerupAudioClip;


    public GameState gameState { get; set; }

    //------------------ GAME PARAMETERS ---------------------------//
    private int score;											// The current amount of points the player has collected
																// NOTE: Array is used in case if we need to have more than one live icon (player has more than 3 for ex)
    private int coins;											// The amount of coins player currently has
    private List<GameObject> liveIcons = new List<GameObject>(); // Stores all the spawned icons
    private float liveIconGap = 25f;                             // The spacing between each live icon
    private float nextIconPosition = 0f;						 // The position where next live icon will appear

	private int totalcoins;
	private Player player;

	public PawnPrefab[] PawnPrefabs;

    //keep the latest score recorded on google play leaderboard, so that only increases can be posted
    private int lastCoinScoreUploadedToGP = 0;
    private int lastScoreUploadedtoGP = 0;

	public string forcePawnInEditor = "BigJohn";

	public mapCreator map;

	public Transform respawnPosition;

	// Initialization 
	private void Awake()
	{
		if (scoreText == null)
			scoreText = GameObject.FindGameObjectWithTag("UIScore").GetComponent<Text>();

		if (coinsText == null)
			coinsText = GameObject.FindGameObjectWithTag("UICoins").GetComponent<Text>();

		if (map == null)
			map = FindObjectOfType<mapCreator>();

		Dictionary<string, GameObject> pawnList = new Dictionary<string, GameObject> ();
		foreach (PawnPrefab pPrefab in PawnPrefabs)
			pawnList.Add (pPrefab.pawnName, pPrefab.pawnPrefab);

		GameObject sPrefab;
		if (!pawnList.TryGetValue (PlayerPrefs.GetString ("PawnPicked"), out sPrefab)) {
			sPrefab = pawnList ["Default"];
		}

		player = Instantiate(sPrefab).GetComponent<Player>();
		player.transform.position = respawnPosition.position;

		score = 0;
        coins = 0;
        nextIconPosition = liveIconGap;

        for (int i = 0; i < player.lives; i++)
        {
            AddLiveIcon(false);
        }

        UpdateCoinText();
        UpdateScoreText();
    }

	///saving
	///
	public class savegame
	{
	}

	private void SaveStats ()
	{
		PlayerPrefs.SetInt ("savetotalcoins", PlayerPrefs.GetInt ("savetotalcoins") + totalcoins);
		PlayerPrefs.SetInt ("savetotaldistance", PlayerPrefs.GetInt ("savetotaldistance") + score);
		PlayerPrefs.SetInt ("savedashCount", PlayerPrefs.GetInt ("savedashCount") + player.saveData.dashCount);
		PlayerPrefs.SetInt ("saveenemiesDestroyed", PlayerPrefs.GetInt ("saveenemiesDestroyed") + player.saveData.enemiesDestroyed);
		PlayerPrefs.SetInt ("savejumpCount", PlayerPrefs.GetInt ("savejumpCount") + player.saveData.jumpCount);
		PlayerPrefs.SetInt ("saveprincessesSaved", PlayerPrefs.GetInt ("saveprincessesSaved") + player.saveData.princessesSaved);
		PlayerPrefs.SetFloat ("savetime", PlayerPrefs.GetFloat ("savetime") + Time.timeSinceLevelLoad);
	}

	public void OnDestroy ()
	{
		SaveStats ();
	}

    /// <summary>
    /// GameObject setups
    /// </summary>
    void Start()
    {
		Screen.sleepTimeout = SleepTimeout.NeverSleep;//every new level means the player is back in action, so the screen needs to stay awake. It is turned back on on game over screen

        PlayerPrefs.SetInt("RewardedVideoAvaiable", 1);
        PlayerPrefs.SetInt("PlayAfterRewardedVideoAvaiable", 0);

		ToggleAudioListener();

		if (PlayerPrefs.GetInt ("PreloaderStart") == 1) {//we need to go to Main Menu, not start a new game from preloader
			this.player.disableInput = true;
			gameState = GameState.MainMenu;
			MainMenuUI.SetActive (true);
			PlayerPrefs.SetInt ("PreloaderStart", 0);
		} else {
			SetGameState(GameState.Playing);
			gameUI.SetActive (true);
			MainMenuUI.SetActive (false);
		}
    }

	private IEnumerator screenshotMaster()
	{
		float counter = 0f;
		while (true) {
			if (counter > 3f) {
				Application.CaptureScreenshot ("D:\\Screenshots\\SirDAL" + UnityEngine.Random.seed + "_" + sscounter + ".png");
				sscounter++;
				counter = 0f;
			}
			counter += Time.deltaTime;
			yield return null;
		}
	}
    
    /// <summary>
    /// Update game state
    /// </summary>
    /// <param name="newGameState"></param>
    public void SetGameState(GameState newGameState)
    {
        gameState = newGameState;
    }

    /// <summary>
    /// Add a live to the player
    /// </summary>
	public void AddPlayerLive(bool animateStart, int lives = 1, bool playSound = true)
	{
		for (int i = 0; i < lives; i++)
			AddLiveIcon (animateStart);

		player.lives += lives;

        if (playSound)
            fxAudioSource.PlayOneShot(powerupAudioClip);
	}

    private int sscounter = 0;

    /// <summary>
    /// Adds live UI icon to top left corner
    /// </summary>
	public void AddLiveIcon(bool animateStart)
	{
		nextIconPosition += (liveIconGap * 2) + liveIcon.GetComponent<Image>().sprite.bounds.size.x;
		var icon = Instantiate(liveIcon, livesUIParent.transform);
		icon.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 0) + new Vector2(nextIconPosition, 0);
		if (animateStart)
			icon.GetComponent<Animator>().SetTrigger("Start");
		liveIcons.Add(icon);
	}

	/// <summary>
	/// Shows the intro dialog to introduce the game.
	/// </summary>
    public void ShowIntroDialogBox()
    {
        GetComponent<DialogBoxSystem>().CreateNewDialogBox(player.transform, new Vector3(1, 1, 0), 1.15f, 0.5f, new string[] { "Let's save the Princess!" });
    }

    /// <summary>
    /// Update game state & score text
    /// </summary>
    void Update()
    {
		if (gameState == GameState.Playing)
		{
			SetScore((int)player.transform.position.x);
        }

        if (Input.GetKeyDown(KeyCode.Escape))
        {
            switch (gameState)
            {
                case GameState.Playing:
                {
                        PauseGame();
                        return;
                }
                case GameState.PauseMenu:
                {
                        UnPauseGame();
                        return;
                }
                case GameState.GameOverMenu:
                {
                        ShowMainMenu(true);
                        return;
                }
                case GameState.UnlocksMenu:
                case GameState.StatsMenu:
                {
                        ShowMainMenu(false);
                        return;
                }
                case GameState.MainMenu:
                {
                        Application.Quit();
                        return;
                }
            }
        }
    }

    public void SendAppToBackground()
    {
        AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
        activity.Call<bool>("moveTaskToBack", true); //this sends the app to the back, as if the user pressed Home button
    }

    public void ShowMainMenu(bool restartLevel=false)
    {
        if (!restartLevel)
        {
            unlocksMenuUI.SetActive(false);
            pauseMenuUI.SetActive(false);
            gameOverUI.SetActive(false);
            gameUI.SetActive(false);
            MainMenuUI.SetActive(true);
            SetGameState(GameState.MainMenu);
        }
        else
        {
            Time.timeScale = 1;
            PlayerPrefs.SetInt("PreloaderStart", 1);
            SceneManager.LoadScene("MainScene");
        }
    }

    /// <summary>
    /// Toggle pause mode
    /// </summary>
    public void PauseGame()
    {
        gameState = GameState.PauseMenu;
        Time.timeScale = 0f;
        AudioListener.pause = true;
        Screen.sleepTimeout = SleepTimeout.SystemSetting;
        pauseMenuUI.gameObject.SetActive(true);
    }

    public void UnPauseGame()
    {
        gameState = GameState.Playing;
        Time.timeScale = 1f;
        ToggleAudioListener();
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        pauseMenuUI.gameObject.SetActive(false);
    }

    public void ToggleAudioListener()
    {
        Debug.Log("music is " + PlayerPrefs.GetInt("Music"));
        if (PlayerPrefs.GetInt("Music") == 1)
        {
            if (!musicAudioSource.isPlaying)
            {
                Debug.Log("Starting music");
                musicAudioSource.Play();
            }
        }
        else
        {
            musicAudioSource.Stop();
        }
        if (PlayerPrefs.GetInt("Sound") == 1)
        {
            AudioListener.pause = false;
        }
        else
            AudioListener.pause = true;
    }

    /// <summary>
    /// Toggle game end state
    /// </summary>
    public void EndGame()
    {
        int coingain = this.totalcoins - this.lastCoinScoreUploadedToGP;
        this.lastCoinScoreUploadedToGP = this.totalcoins;
        googlePlayManager.Instance.UnlockAchievement("YOUR_COIN_GAIN_ACHIEVEMENT_ID", coingain, false);

        int scoregain = this.score - this.lastScoreUploadedtoGP;
        this.lastScoreUploadedtoGP = this.score;
        googlePlayManager.Instance.UnlockAchievement("YOUR_DISTANCE_ACHIEVEMENT_ID", scoregain, false);
        if (this.GetScore () >= 2000)
            googlePlayManager.Instance.UnlockAchievement ("YOUR_SCORE_2000_ACHIEVEMENT_ID", 5, true);
        
        googlePlayManager.Instance.PostScoreToLeaderboard(this.GetScore(), "YOUR_LONGEST_RUN_LEADERBOARD_ID", false);
        
        googlePlayManager.Instance.AchievementsRefresh();

        StartCoroutine(EndGameCoroutine());
    }

    public void RespawnAfterPlayVideoAd()
    {
        gameState = GameManager.GameState.Playing;
        Time.timeScale = 1f;
        ToggleAudioListener();
        Screen.sleepTimeout = SleepTimeout.NeverSleep; // required because keeping a level alive maens the screen needs to stay awake, or the user gets to try again
        player.Respawn();
        gameOverUI.gameObject.SetActive(false);
        gameUI.SetActive(true);
    }

	private IEnumerator EndGameCoroutine()
    {
        yield return new WaitForSeconds(1.5f);
        gameState = GameManager.GameState.GameOverMenu;
        pauseMenuUI.SetActive(false);
        gameUI.SetActive(false);
        gameOverUI.SetActive(true);
        Screen.sleepTimeout = SleepTimeout.SystemSetting; // required to turn off keepScreenOn flag on Android, we are back to regular game state
        AdManager.Instance.ShowUnityAdAfterCounter();
    }
    #region Helper Functions
    /// <summary>
    /// Updates the current score value
    /// </summary>
    /// <param name="_newScore"></param>
    public void SetScore(int _newScore)
	{
		if (_newScore != score)
		{
			score = _newScore;
			UpdateScoreText();
		}
		
	}
	/// <summary>
	/// Returns the current score
	/// </summary>
	public int GetScore()
	{
		return score;
	}
	/// <summary>
	/// Destroys ones of icons and updates the next position so that order of icons it correct
	/// </summary>
	public void RemoveLiveIcon()
	{
		// If not empty
		if (liveIcons.Count > 0)
		{
			var icon = liveIcons[liveIcons.Count - 1];
            icon.GetComponent<Animator>().SetTrigger("Lost");

			liveIcons.RemoveAt(liveIcons.Count - 1);
			Destroy(icon, 1f);
			nextIconPosition -= (liveIconGap * 2) + liveIcon.GetComponent<Image>().sprite.bounds.size.x;

		}
	}

	public void OnPlayerKilled()
	{
		RemoveLiveIcon();
	}

	/// <summary>
	/// Increases the amount of coins player collects
	/// </summary>
	public void AddCoin(int _coins = 1)
	{
		coins += _coins;
		totalcoins += _coins;

		if (totalcoins >= 200)
			googlePlayManager.Instance.UnlockAchievement ("YOUR_COINS_200_ACHIEVEMENT_ID", 5, true);
		if (totalcoins >= 1000)
			googlePlayManager.Instance.UnlockAchievement ("YOUR_COINS_1000_ACHIEVEMENT_ID", 5, true);

        if (score > 10000)
        {
            if (coins > 1000)
            {
                coins -= 1000;
                AddPlayerLive(true);
            }
        }
        else
        {
            if (score > 1000)
            {
                if (coins > 200)
                {
                    coins -= 200;
                    AddPlayerLive(true);
                }
            }
            else
            {
                if (score > 1)
                {
                    if (coins > 100)
                    {
                        coins -= 100;
                        AddPlayerLive(true);
                    }
                }
            }
        }

            UpdateCoinText();
	}

	/// <summary>
	/// Updates the score screen text
	/// </summary>
	public void UpdateScoreText()
	{
		scoreText.text = score.ToString () + " m";
	}

	/// <summary>
	/// Updates the coins screen text
	/// </summary>
	public void UpdateCoinText()
	{
		coinsText.text = coins.ToString ();
	}
	#endregion

	[Serializable]
	public class PawnPrefab
	{
		public string pawnName;
		public GameObject pawnPrefab;
	}
}

/*
 * Keeps a single ad controller alive across scene loads, initializes Unity Ads, and shows
 * interstitial or rewarded video ads. Interstitials are rationed by a call countdown and an
 * elapsed-time limit, both kept in PlayerPrefs, and are skipped when the non-consumable purchase
 * key is present. A rewarded video that finishes adds coins to the stored global score, and its
 * outcome reaches the caller through a callback.
 */
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.SceneManagement;

public class AdManager : MonoBehaviour {
    private const string testDeviceID = "YOUR_TEST_DEVICE_ID";
    string unityAndroidGameId = "YOUR_UNITY_GAME_ID";
    string unityAndroidGameIdFree = "YOUR_UNITY_GAME_ID";
    private const string bannerIdAndroid = "";
    private const string bannerIdIOS = "";
    public string unityIOSGameId;
    /// <summary>
    /// Coins added to the stored "GlobalScore" each time a rewarded video plays to the end.
    /// </summary>
    public int coinsforRewardAd = 500;
    /// <summary>
    /// With the default 5, the first call stores 5 and then decrements it to 4, so the fifth call
    /// reaches 0 and shows an ad.
    /// </summary>
    public int adCountDownFrom = 5;
    /// <summary>
    /// Seconds since the last ad (or since startup) after which the next counted call shows an ad
    /// whatever the countdown says.
    /// </summary>
    public float adCountDownTime=300;
    float adStopwatch=0;

    private static AdManager _instance;

    public delegate void Callback<T>(T value);

    public static AdManager Instance {
        get { return _instance; }
        set { _instance = value; }
    }

    void Awake() {
        if (Instance == null) {
            Instance = this;
            DontDestroyOnLoad(gameObject);
            // Time.time starts again at zero on each launch, so the stored start time is reset
            // here to keep the elapsed-time check measured within this session.
            PlayerPrefs.SetFloat("Adstopwatch", Time.time);
            Advertisement.Initialize(unityAndroidGameIdFree);
        } else if (Instance != this)
            Destroy(gameObject);

    }

    public void ShowVideo() {

    }

    public void ShowUnityAdAfterCounter() {

        // Only the key's presence is checked, so any stored value counts as owning the purchase.
        if (PlayerPrefs.HasKey(Purchaser.kProductIDNonConsumable))
            return;
        int adCountDown = adCountDownFrom;
        if (!PlayerPrefs.HasKey("AdCountdown"))
            PlayerPrefs.SetInt("AdCountdown", adCountDownFrom);

        // The decremented count is written back at once, so the countdown carries over between
        // scenes and launches.
        adCountDown = PlayerPrefs.GetInt("AdCountdown") - 1;
        PlayerPrefs.SetInt("AdCountdown", adCountDown);

        float stopwatch = Time.time - PlayerPrefs.GetFloat("Adstopwatch");

        // Both counters are reset before the ad is requested, so if no ad is ready the player
        // still gets a full new interval.
        if (adCountDown <= 0 || stopwatch > adCountDownTime) {
            PlayerPrefs.SetInt("AdCountdown", adCountDownFrom);
            PlayerPrefs.SetFloat("Adstopwatch", Time.time);
            ShowUnityAd();

        }

    }

    public void ShowUnityAd() {
        if (Advertisement.IsReady()) {
            Advertisement.Show();
        } else
            Debug.Log("Ad not ready");
    }

    public void ShowRewardedAd(Callback<bool> onVideoPlayed) {
        // If no rewarded video is ready, the callback gets false at once, inside this call.
        if (Advertisement.IsReady("rewardedVideo")) {
            var options = new ShowOptions {
                resultCallback = result => {
                    switch (result) {
                        case ShowResult.Finished:
                            // The coins are saved before the callback runs, so the callback
                            // already sees the new score.
                            int score = PlayerPrefs.GetInt("GlobalScore");
                            score += coinsforRewardAd;
                            PlayerPrefs.SetInt("GlobalScore", score);
                            onVideoPlayed(true);
                            break;
                        // A skipped or failed video gives no coins.
                        case ShowResult.Skipped:
                            onVideoPlayed(false);
                            break;
                        case ShowResult.Failed:
                            onVideoPlayed(false);
                            break;
                    }
                }
            };

            Advertisement.Show("rewardedVideo", options);
        } else
            onVideoPlayed(false);
    }
}

// Stand-ins for outside code the game's project used but doesn't hold: the games-services wrapper
// googlePlayManager (Google Play achievements and leaderboards; it records what it is sent), the purchasing
// script's Purchaser (its product id only; nothing buys it) and PixelPerfectCamera (its settings only).
using System.Collections.Generic;
using UnityEngine;

public class googlePlayManager : MonoBehaviour {
    public static googlePlayManager Instance { get; private set; }
    public readonly List<string> records = new List<string>();

    void Awake() {
        if (Instance == null) {
            Instance = this;
            DontDestroyOnLoad(gameObject);
        } else if (Instance != this)
            Destroy(gameObject);
    }

    // standard true unlocks the achievement; false adds steps to an incremental one.
    public void UnlockAchievement(string id, int steps, bool standard) => records.Add("achievement " + id + " " + steps + " " + standard);
    public void PostScoreToLeaderboard(int score, string id, bool flag) => records.Add("leaderboard " + id + " " + score);
    public void AchievementsRefresh() => records.Add("refresh");
    public bool IsAchievementUnlocked(string id) => records.Exists(r => r.StartsWith("achievement " + id + " ") && r.EndsWith(" True"));
}

public class Purchaser {
    public const string kProductIDNonConsumable = "nonconsumable";
}

public class PixelPerfectCamera : MonoBehaviour {
    public bool retroSnap;
    public float assetsPixelsPerUnit = 100;
}

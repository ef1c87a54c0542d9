/*
 * Checks ads, rewarded videos, the unlocks menu, saved run statistics and backgrounding, mostly
 * through console output and PlayerPrefs. Printed captures what an action writes to the console
 * and restores the previous writer even if it throws; Ads counts a marker in that output over
 * several ShowUnityAdAfterCounter calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static Game;

// Ads, unlocks, stats and sending the app to the background.
public class ServicesTests {
    static string Printed(Action action) {
        TextWriter console = Console.Out;
        var output = new StringWriter();
        Console.SetOut(output);
        try { action(); } finally { Console.SetOut(console); }
        return output.ToString();
    }

    static int Ads(int calls, string printed = "interstitial") {
        string output = Printed(() => { for (int i = 0; i < calls; i++) AdManager.Instance.ShowUnityAdAfterCounter(); });
        // Pieces minus one is the number of occurrences: two markers give three pieces, so 2.
        return output.Split(printed).Length - 1;
    }

    static void OpenUnlocks() {
        gm.SetGameState(GameManager.GameState.UnlocksMenu);
        gm.unlocksMenuUI.SetActive(true);
    }

    static OnUnlockButtonClick Button(string pawn) =>
        Array.Find(gm.unlocksMenuUI.GetComponentsInChildren<OnUnlockButtonClick>(), b => b.unlockName == pawn);

    static void Click(OnUnlockButtonClick button) => ((IPointerClickHandler)button).OnPointerClick(new PointerEventData());

    [Fact]
    public void GameOverCountsDownToAnAdAndAFinishedRewardedVideoRespawnsTheKnight() {
        LoadFlat();
        Step(30);
        // A hit, 250 frames for respawn, a final hit and 91 frames reach the game over menu.
        player.TakeDamage(1);
        Step(250);
        player.TakeDamage(1);
        Step(91);
        Assert.Equal(GameManager.GameState.GameOverMenu, gm.gameState);
        Assert.Equal(4, PlayerPrefs.GetInt("AdCountdown"));

        // A finished rewarded video adds 500 to GlobalScore and returns to play with the game UI,
        // and the knight is running again within 250 frames.
        AdManager.Instance.ShowRewardedAd(played => { if (played) gm.RespawnAfterPlayVideoAd(); });
        Assert.Equal(500, PlayerPrefs.GetInt("GlobalScore"));
        Assert.Equal(GameManager.GameState.Playing, gm.gameState);
        Assert.False(gm.gameOverUI.activeSelf);
        Assert.True(gm.gameUI.activeSelf);
        Step(250);
        Assert.False(player.GetComponent<Animator>().GetBool("Dead"));
        Assert.False(player.IsInputDisabled());
        float x = player.transform.position.x;
        Step(10);
        Assert.True(player.transform.position.x > x);
    }

    [Fact]
    public void InterstitialOnEveryFifthCallOrAfterCountDownTimeAcrossReloadsButNotForThePurchaseOwner() {
        Load();
        // Four calls show nothing and the fifth does, even across a reload that keeps the same
        // AdManager without initializing again.
        Assert.Equal(0, Ads(4));
        AdManager kept = AdManager.Instance;
        string reload = Printed(() => { SceneManager.LoadScene("MainScene"); Step(); });
        Assert.DoesNotContain("initialized", reload);
        Assert.Same(kept, AdManager.Instance);
        Assert.Equal(1, Ads(1));
        Assert.Equal(0, Ads(4));
        Assert.Equal(1, Ads(1));
        // With ads not ready, five calls print the notice once and leave AdCountdown at 5.
        Advertisement.ready = false;
        int notReady = Ads(5, "Ad not ready");
        Advertisement.ready = true;
        Assert.Equal(1, notReady);
        Assert.Equal(5, PlayerPrefs.GetInt("AdCountdown"));

        // With a 1 s countdown time, 61 frames make the next call show one; the call after shows
        // none.
        AdManager.Instance.adCountDownTime = 1;
        Step(61);
        Assert.Equal(1, Ads(1));
        Assert.Equal(0, Ads(1));
        Assert.Equal(4, PlayerPrefs.GetInt("AdCountdown"));

        // Owning the non-consumable product stops interstitials.
        Load(() => PlayerPrefs.SetInt(Purchaser.kProductIDNonConsumable, 1));
        Assert.Equal(0, Ads(10));
    }

    [Fact]
    public void RewardedVideoSkippedFailedOrNotReadyPaysNothing() {
        Load();
        var played = new List<bool>();
        // Skipped, failed and not-ready videos each report false, print nothing when not ready,
        // and pay no GlobalScore.
        foreach (ShowResult result in new[] { ShowResult.Skipped, ShowResult.Failed }) {
            Advertisement.result = result;
            AdManager.Instance.ShowRewardedAd(played.Add);
        }
        Advertisement.ready = false;
        string output = Printed(() => AdManager.Instance.ShowRewardedAd(played.Add));
        Advertisement.ready = true;
        Assert.Equal(new[] { false, false, false }, played);
        Assert.Equal("", output);
        Assert.Equal(0, PlayerPrefs.GetInt("GlobalScore"));
    }

    [Fact]
    public void ClickOnAnUnlockedPawnPicksItAndTheNextRunSpawnsIt() {
        Load();
        // 200 coins make BigJohn pickable; picking saves it, highlights its button yellow and the
        // default white, and the next load spawns it.
        gm.AddCoin(200);
        OpenUnlocks();
        Click(Button("BigJohn"));
        Assert.Equal("BigJohn", PlayerPrefs.GetString("PawnPicked"));
        Assert.Equal(Color.yellow, Button("BigJohn").GetComponent<Image>().color);
        Assert.Equal(Color.white, Button("Default").GetComponent<Image>().color);
        SceneManager.LoadScene("MainScene");
        Assert.Equal("BigJohn(Clone)", player.gameObject.name);
    }

    [Fact]
    public void LockedPawnIgnoresClicksUntilItsAchievementIsUnlockedAndTheMenuReopens() {
        Load();
        Step();
        OpenUnlocks();
        OnUnlockButtonClick bigJohn = Button("BigJohn");
        // A locked button is not a raycast target and ignores clicks.
        Assert.False(bigJohn.GetComponent<Image>().raycastTarget);
        Assert.True(Button("Default").GetComponent<Image>().raycastTarget);
        Click(bigJohn);
        Assert.False(PlayerPrefs.HasKey("PawnPicked"));

        // Coins unlock it only for the next opening: the open menu keeps it unpickable until
        // Escape closes it and it is reopened.
        gm.AddCoin(200);
        Assert.False(bigJohn.isPickable);
        Press(KeyCode.Escape);
        Assert.False(gm.unlocksMenuUI.activeSelf);
        OpenUnlocks();
        Assert.True(bigJohn.GetComponent<Image>().raycastTarget);
        Click(bigJohn);
        Assert.Equal("BigJohn", PlayerPrefs.GetString("PawnPicked"));
    }

    [Fact]
    public void LeavingTheSceneAddsTheRunsStatsToTheSavedTotals() {
        // Preset totals of 100 m and 7 jumps; the run adds one jump, one dash and 3 coins.
        LoadFlat(() => { PlayerPrefs.SetInt("savetotaldistance", 100); PlayerPrefs.SetInt("savejumpCount", 7); });
        Step(60);
        Press(KeyCode.Space);
        Press(KeyCode.F);
        gm.AddCoin(3);
        Step(60);
        gm.EndGame();
        Step(91);
        int score = gm.GetScore();
        Assert.True(score > 0);
        Press(KeyCode.Escape);
        // Escape from game over adds the run to the totals; savetime counts 214 frames: 60 + 1 + 1
        // + 60 + 91 + 1.
        Assert.Equal(100 + score, PlayerPrefs.GetInt("savetotaldistance"));
        Assert.Equal(8, PlayerPrefs.GetInt("savejumpCount"));
        Assert.Equal(1, PlayerPrefs.GetInt("savedashCount"));
        Assert.Equal(3, PlayerPrefs.GetInt("savetotalcoins"));
        Assert.Equal(214 / 60f, PlayerPrefs.GetFloat("savetime"), 3);

        // Escape from the main menu quits and adds the next 60 frames to savetime without adding
        // the distance again.
        Step(59);
        Press(KeyCode.Escape);
        Assert.True(Engine.quit);
        Assert.Equal(274 / 60f, PlayerPrefs.GetFloat("savetime"), 3);
        Assert.Equal(100 + score, PlayerPrefs.GetInt("savetotaldistance"));
    }

    [Fact]
    public void SendAppToBackgroundMovesTheAndroidActivityToBack() {
        Load();
        string output = Printed(() => gm.SendAppToBackground());
        Assert.Contains("Android: com.unity3d.player.UnityPlayer.currentActivity.moveTaskToBack(True)", output);
    }
}

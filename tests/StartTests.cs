/*
 * Checks how a run begins and the basic controls: the spawned pawn, lives and score display, audio
 * prefs, running, jumping, dashing, pausing and Escape moving between menus.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using static Game;

// A run starts, runs, jumps, dashes, pauses, and the menus answer Escape.
public class StartTests {
    [Fact]
    public void RunStartsWithPickedPawnLivesScoreAndAudioPrefs() {
        Load();
        Assert.Equal("Knight(Clone)", player.gameObject.name);
        // The default pawn spawns at the respawn point with one life icon per life; music and
        // sound stay off until their prefs are 1.
        Assert.Equal(gm.respawnPosition.position, player.transform.position);
        Assert.Equal(player.lives, gm.livesUIParent.transform.childCount);
        Assert.Equal("0 m", gm.scoreText.text);
        Assert.Equal("0", gm.coinsText.text);
        Step();
        Assert.Equal(GameManager.GameState.Playing, gm.gameState);
        Assert.False(gm.musicAudioSource.isPlaying);
        Assert.True(AudioListener.pause);

        Load(() => { PlayerPrefs.SetString("PawnPicked", "BigJohn"); PlayerPrefs.SetInt("Music", 1); PlayerPrefs.SetInt("Sound", 1); });
        Step();
        Assert.Equal("BigJohn(Clone)", player.gameObject.name);
        Assert.True(gm.musicAudioSource.isPlaying);
        Assert.False(AudioListener.pause);
    }

    [Fact]
    public void KnightRunsRightScoreFollowsAndCameraKeepsItInView() {
        LoadFlat();
        Step(180);
        float x = player.transform.position.x;
        // 180 frames (3 s) put the knight 15 to 19 units right; a frame later the score shows the
        // truncated whole meters.
        Assert.InRange(x, 15, 19);
        Step();
        Assert.Equal((int)x + " m", gm.scoreText.text);
        Assert.Equal(0.5f, player.transform.position.y, 3);
        Assert.InRange(Camera.main.transform.position.x - x, 0, 8);
    }

    [Fact]
    public void SpaceJumpsThenJumpsLowerInTheAirThenLands() {
        LoadFlat();
        Step(10);
        Press(KeyCode.Space);
        Assert.Equal(player.jumpVelocity, player.velocity.y);
        Step(10);
        Assert.True(player.transform.position.y > 1.5f);
        Press(KeyCode.Space);
        // The air jump uses doubleJumpingMultipler; a third press gives no boost and is not
        // counted, so jumpCount is 2 after landing at y 0.5.
        Assert.Equal(player.jumpVelocity * player.doubleJumpingMultipler, player.velocity.y);
        Press(KeyCode.Space);
        Assert.True(player.velocity.y < player.jumpVelocity * player.doubleJumpingMultipler);
        Step(90);
        Assert.True(player.isGrounded);
        Assert.Equal(0.5f, player.transform.position.y, 3);
        Assert.Equal(2, player.saveData.jumpCount);
        player.transform.position += Vector3.up * 3; // off a ledge after a while on the ground
        Step(3);
        // Three frames after leaving the ledge a jump is still a full ground jump.
        Press(KeyCode.Space);
        Assert.Equal(player.jumpVelocity, player.velocity.y);
    }

    [Fact]
    public void FireDashesForAttackTime() {
        LoadFlat();
        Step(30);
        Press(KeyCode.F);
        Assert.True(player.IsAttacking());
        Assert.Equal(player.attackForce, player.velocity.x);
        Assert.True(player.attackParticles.isPlaying);
        Assert.Equal(1, player.saveData.dashCount);
        // The dash lasts attackTime; one frame past it the dash is over, and LeftControl dashes
        // too.
        Step((int)(player.attackTime * 60) + 1);
        Assert.False(player.IsAttacking());
        Press(KeyCode.LeftControl);
        Assert.Equal(2, player.saveData.dashCount);
    }

    [Fact]
    public void EscapePausesAndResumesAndPauseButtonPauses() {
        LoadFlat();
        Step(30);
        Press(KeyCode.Escape);
        Assert.Equal(GameManager.GameState.PauseMenu, gm.gameState);
        // Pausing zeroes the time scale, shows the menu, pauses audio and freezes the knight;
        // Escape again undoes all of it.
        Assert.Equal(0, Time.timeScale);
        Assert.True(gm.pauseMenuUI.activeSelf);
        Assert.True(AudioListener.pause);
        Vector3 paused = player.transform.position;
        Step(30);
        Assert.Equal(paused, player.transform.position);

        Press(KeyCode.Escape);
        Assert.Equal(GameManager.GameState.Playing, gm.gameState);
        Assert.Equal(1, Time.timeScale);
        Assert.False(gm.pauseMenuUI.activeSelf);
        Step(10);
        Assert.True(player.transform.position.x > paused.x);

        // The on-screen pause button pauses the same way.
        gm.gameUI.GetComponentInChildren<PauseButton>().pauseGame();
        Assert.Equal(GameManager.GameState.PauseMenu, gm.gameState);
    }

    [Fact]
    public void EscapeOnGameOverReloadsIntoMainMenuThenBackThenQuits() {
        LoadFlat();
        Step();
        gm.EndGame();
        Step(91);
        Assert.Equal(GameManager.GameState.GameOverMenu, gm.gameState);
        GameManager old = gm;
        // Escape on game over reloads the scene, destroying the old manager; a frame later the
        // main menu is up with input disabled.
        Press(KeyCode.Escape);
        Assert.True(old == null);
        Step();
        Assert.Equal(GameManager.GameState.MainMenu, gm.gameState);
        Assert.True(gm.MainMenuUI.activeSelf);
        Assert.True(player.IsInputDisabled());

        gm.SetGameState(GameManager.GameState.UnlocksMenu);
        gm.unlocksMenuUI.SetActive(true);
        // Escape from unlocks or stats returns to the main menu; from the main menu it quits.
        Press(KeyCode.Escape);
        Assert.Equal(GameManager.GameState.MainMenu, gm.gameState);
        Assert.False(gm.unlocksMenuUI.activeSelf);
        gm.SetGameState(GameManager.GameState.StatsMenu);
        Press(KeyCode.Escape);
        Assert.Equal(GameManager.GameState.MainMenu, gm.gameState);

        Press(KeyCode.Escape);
        Assert.True(Engine.quit);
    }
}

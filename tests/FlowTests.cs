/*
 * Checks enemies, breakable blocks, towers, death and respawn, game over, score posting, camera
 * following, coin-bought lives and level generation in a loaded run. Put places prefabs relative
 * to the knight's x at call time, so each placement depends on how far he has run. Assertions then
 * read the knight, the map's pool, the game over text and what the games-services object recorded.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Game;
using static MainScene;

// Enemies, blocks, death and respawn, game over, level generation, camera, coins, and their rules.
public class FlowTests {
    static GameObject Put(GameObject prefab, float dx, float y = -0.1f) {
        GameObject g = Object.Instantiate(prefab);
        g.transform.position = new Vector3(player.transform.position.x + dx, y);
        return g;
    }

    static GameObject Tower(int theme) => map.towerThemePrefabs[theme].towerPrefabs[0];
    static List<string> records => googlePlayManager.Instance.records;
    static string panel => gm.gameOverUI.GetComponentInChildren<Text>().text;

    [Fact]
    public void DashKillsEnemyTouchKillsDeadKnightPasses() {
        LoadFlat();
        Step(30);
        GameObject prefab = map.towerThemePrefabs[0].enemyPrefabs[0], enemy = Put(prefab, 2, 0);
        // Holding F for 11 frames dashes into the enemy 2 units ahead: its sprite hides and a
        // particle child appears.
        Press(KeyCode.F, 11);
        Assert.False(enemy.GetComponent<SpriteRenderer>().enabled);
        Assert.NotNull(enemy.GetComponentInChildren<ParticleSystem>());
        Step(25);
        enemy.transform.position = player.transform.position; // the dying enemy, touched again after the dash
        Step();
        // Touching the dying enemy leaves the knight alive; it is gone 71 frames after the dash
        // began, and without a dash the next enemy kills within 14 frames.
        Assert.True(player.alive);
        Step(34);
        Assert.True(enemy == null);

        Put(prefab, 2, 0);
        Step(14);
        Assert.False(player.alive);
        // An enemy dropped on the dead knight does not hurt him: after respawn invincibility ends
        // at 241 frames, touching it still leaves him alive.
        enemy = Put(prefab, 0, 0);
        Step(241);
        Assert.False(player.invicibility);
        enemy.transform.position = player.transform.position;
        Step();
        Assert.True(player.alive);
    }

    [Fact]
    public void DashBreaksBlockRunningIntoItKills() {
        LoadFlat();
        Step(30);
        GameObject prefab = map.miscellaneousHazardPrefabs[0], block = Put(prefab, 3);
        // The dash breaks the block 3 ahead: sprite and every box collider off, particles added.
        // It is gone 74 frames after the dash began, the knight is past x 9, and an unbroken block
        // kills.
        Press(KeyCode.F, 14);
        Assert.False(block.GetComponent<SpriteRenderer>().enabled);
        Assert.All(block.GetComponents<BoxCollider2D>(), b => Assert.False(b.enabled));
        Assert.NotNull(block.GetComponentInChildren<ParticleSystem>());
        Step(59);
        Assert.True(block);
        Step();
        Assert.True(block == null);
        Assert.True(player.transform.position.x > 9);

        Put(prefab, 2);
        Step(14);
        Assert.False(player.alive);
    }

    [Fact]
    public void TowerKillsIconGoesRespawnBlinking() {
        LoadFlat();
        Step(120);
        // One tower 6 behind, used as the respawn reference, and one 3 ahead that kills.
        float behind = Put(Tower(0), -6).transform.position.x;
        Put(Tower(0), 3);
        Step(16);
        Assert.False(player.alive);
        var wall = new GameObject { layer = MainScene.Ground };
        wall.AddComponent<BoxCollider2D>().size = new Vector2(1, 20);
        wall.transform.position = player.transform.position + Vector3.left * 1.2f;
        player.addForceToPlayer(new Vector2(-10, 0)); // knocked back into a wall while dead
        Step(10);
        // The knock into the wall while dead costs no further life: the single starting life is
        // gone, leaving 0.
        Assert.Equal(0, player.lives);
        Object.Destroy(wall);
        Animator icon = gm.livesUIParent.GetComponentInChildren<Animator>();
        Assert.True(icon.GetBool("Lost"));
        Step(60);
        Assert.True(icon == null);
        Step(60);
        // Respawn comes two units past the tower behind, translucent and invincible, and both end
        // within 121 more frames.
        Assert.Equal(behind + 2, player.transform.position.x, 3);
        SpriteRenderer sprite = player.GetComponent<SpriteRenderer>();
        Assert.True(player.alive && player.invicibility && sprite.color.a < 1);
        Step(121);
        Assert.False(player.invicibility);
        Assert.Equal(1, sprite.color.a);
    }

    [Fact]
    public void RespawnPlacesAndStairs() {
        float x = 0;
        // Reloads, runs at 24 for the given frames, places obstacles, takes one hit and returns
        // the knight's x 120 frames later.
        float Respawn(int frames, System.Action put = null) {
            LoadFlat();
            player.moveSpeed = 24;
            Step(frames);
            x = player.transform.position.x;
            put?.Invoke();
            player.TakeDamage(1);
            Step(120);
            return player.transform.position.x;
        }
        // Offsets from the death x: 2.5 past a theme-1 tower 10 behind; 2 past the tower 22 behind
        // when the one 10 behind has water just behind it; 6 ahead after 420 frames with a tower
        // 10 ahead; with no tower, or one still behind the start, the respawn point at 0.
        Assert.Equal(-7.5f, Respawn(75, () => Put(Tower(1), -10)) - x, 3);
        Assert.Equal(-20, Respawn(75, () => { Put(Tower(0), -10); Put(map.waterTile, -11, -0.5f); Put(Tower(0), -22); }) - x, 3);
        Assert.Equal(6, Respawn(420, () => Put(Tower(0), 10)) - x, 3);
        Assert.Equal(0, Respawn(75)); // the respawn point
        Assert.Equal(0, Respawn(8, () => Put(Tower(0), -6)));

        LoadFlat();
        Step(30);
        Put(Tower(0), 3).tag = "stairs";
        Step(60);
        Assert.True(player.alive);
    }

    [Fact]
    public void LastLifeLostEndsGame() {
        LoadFlat();
        // With no lives left one hit ends the game and posts, in order, the coin and distance
        // achievements, the leaderboard score and a refresh.
        player.lives = 0;
        Step(60);
        player.TakeDamage(1);
        int score = gm.GetScore();
        Assert.Equal(new[] { "achievement YOUR_COIN_GAIN_ACHIEVEMENT_ID 0 False", $"achievement YOUR_DISTANCE_ACHIEVEMENT_ID {score} False",
            $"leaderboard YOUR_LONGEST_RUN_LEADERBOARD_ID {score}", "refresh" }, records);
        // The panel appears on the 90th frame, reporting a new high score that is saved, with
        // AdCountdown stored as 4.
        Step(89);
        Assert.False(gm.gameOverUI.activeSelf);
        Step();
        Assert.Equal($"New high score!\n{gm.GetScore()} meters", panel);
        Assert.Equal(gm.GetScore(), PlayerPrefs.GetInt("HighScore"));
        Assert.Equal(4, PlayerPrefs.GetInt("AdCountdown"));
    }

    [Fact]
    public void PlainScoreAnd2000mAchievement() {
        // A 3000 high score means 2000 is not new, so the panel says plain Score.
        Load(() => PlayerPrefs.SetInt("HighScore", 3000));
        Step();
        gm.SetScore(1999);
        gm.EndGame();
        gm.SetScore(2000);
        gm.EndGame();
        // Skip(5) drops the first call's four records and the second call's coin record; the
        // distance record carries 1 step, the meter added since 1999, and reaching 2000 unlocks
        // its achievement.
        Assert.Equal(new[] { "achievement YOUR_DISTANCE_ACHIEVEMENT_ID 1 False", "achievement YOUR_SCORE_2000_ACHIEVEMENT_ID 5 True",
            "leaderboard YOUR_LONGEST_RUN_LEADERBOARD_ID 2000", "refresh" }, records.Skip(5));
        Step(90);
        Assert.Equal($"Score:\n{gm.GetScore()} meters", panel);
    }

    [Fact]
    public void CameraFollowsLockXBounds() {
        LoadFlat();
        Step();
        CameraFollow follow = Object.FindObjectOfType<CameraFollow>();
        Transform cam = follow.transform;
        float y = cam.position.y;
        Step(120);
        // The camera leads the knight by 4.5 to 4.9 units and keeps its height.
        Assert.InRange(cam.position.x - player.transform.position.x, 4.5f, 4.9f);
        Assert.Equal(y, cam.position.y);
        follow.lockX = true;
        Step();
        Assert.Equal(0, cam.position.x);
        cam.position = new Vector3(2, y - 1, -10);
        follow.SetMinCamPosition();
        cam.position = new Vector3(8, y - 0.5f, -10);
        follow.SetMaxCamPosition();
        follow.bounds = true;
        Step();
        // With bounds on, the locked x 0 is clamped up to the min 2 and y down to the max y - 0.5;
        // unlocked, x catches up to the max 8.
        Assert.Equal(new Vector3(2, y - 0.5f, -10), cam.position);
        follow.lockX = false;
        Step(30);
        Assert.Equal(8, cam.position.x);
    }

    [Fact]
    public void CoinsCountAndBuyAnAnimatedLife() {
        LoadFlat();
        Step(40);
        gm.AddCoin(100);
        Assert.Equal("100", gm.coinsText.text);
        // 101 coins buy a life at 100, leaving 1 coin and a second life whose new icon starts
        // animating.
        gm.AddCoin();
        Assert.Equal("1", gm.coinsText.text);
        Assert.Equal(2, player.lives);
        Assert.True(gm.livesUIParent.transform.GetChild(1).GetComponent<Animator>().GetBool("Start"));
    }

    [Fact]
    public void LifePricePerScoreBand() {
        Load();
        Step();
        void Add(int score, int coins, int left, int lives, int unlocked) {
            gm.SetScore(score);
            gm.AddCoin(coins);
            Assert.Equal(left.ToString(), gm.coinsText.text);
            Assert.Equal(lives, player.lives);
            Assert.Equal(unlocked, records.Distinct().Count());
        }
        // By the expected counts a life costs 100 coins up to score 1000 (101 → 1), 200 up to
        // 10000 (600 → 400) and 1000 above (1001 → 1).
        Add(1, 101, 101, 1, 0);
        Add(2, 99, 100, 2, 1);
        Add(1000, 1, 1, 3, 1);
        Add(1001, 199, 200, 3, 1);
        Add(1001, 1, 1, 4, 1);
        Add(10000, 599, 400, 5, 2);
        Add(10001, 600, 1000, 5, 2);
        Add(10001, 1, 1, 6, 2);
    }

    [Fact]
    public void LevelGeneratesAndRecycles() {
        Load();
        Step();
        Player knight = player;
        // Deactivated, the knight never dies; the loop moves him 2 units a frame, 2200 in all, and
        // generation must stay more than 20 units ahead of the camera.
        knight.gameObject.SetActive(false); // a run that never dies
        var seen = new List<GameObject>();
        int themed = 0;
        for (int i = 0; i < 1100; i++) {
            knight.transform.position += 2 * Vector3.right;
            Step();
            var pool = map.objectPool;
            int last = (int)pool.Last().transform.position.x;
            Assert.True(last > Camera.main.transform.position.x + 20);
            foreach (GameObject t in pool.SelectMany(g => g.transform.Cast<Transform>()).Select(t => t.gameObject).Except(seen).ToList()) {
                seen.Add(t);
                bool tower = t.name.StartsWith("Tower");
                if (tower && ++themed > 0)
                    Assert.StartsWith((last + 1) / 250 % 2 == 0 ? "TowerA" : "TowerB", t.name);
                // No hole lies within 1.5 units, and each non-blocker child stands exactly on top
                // of a solid blocker floor, within its width.
                Assert.DoesNotContain(pool, g => g.layer == Hole && Mathf.Abs(g.transform.position.x - t.transform.position.x) < 1.5f);
                var on = t.transform.Cast<Transform>().ToList();
                var floors = t.GetComponentsInChildren<BoxCollider2D>().Where(c => c.gameObject.layer == Blocker && !c.isTrigger).Select(c => c.bounds);
                foreach (Transform e in on.Where(e => e.gameObject.layer != Blocker))
                    Assert.Contains(floors, b => Mathf.Abs(b.max.y - e.position.y) < 1e-4f && Mathf.Abs(b.center.x - e.position.x) <= b.extents.x);
                // A princess low on the tile appears on the 90th tower and on no other tile.
                Assert.Equal(tower && themed == 90, on.Any(e => e.gameObject.name == "Princess(Clone)" && e.position.y < 1));
            }
        }
        // 177 objects in the end, and the first piece seen has been destroyed by then.
        Assert.Equal(177, map.objectPool.Count);
        Assert.True(seen[0] == null);
        // W is a hole; other tiles map terrainHoleEnds indices -1, 0, 1 to _, ( and ). Holes run 1
        // to 3 water tiles between ends with at least 8 plain tiles before the next, except at the
        // row's ends.
        string row = string.Concat(map.objectPool.Select(g => g.layer == Hole ? 'W' : "_()"[System.Array.IndexOf(map.terrainHoleEnds, g.GetComponent<SpriteRenderer>().sprite) + 1]));
        Assert.Matches(@"^[(W)]*_*(\(W{1,3}\)_{8,})*(\(W{1,3}\)_*)?$", row);
    }
}

/*
 * Builds the game's scene from code: an inactive Prefabs root holds templates (tiles, towers,
 * enemies, particles, pawns, UI pieces), and scene objects such as the camera, background, map
 * creator, canvas menus and game manager are then wired to those templates. Make creates and
 * parents each object, Add attaches a component and runs its setup callback at once, and Art and
 * Box give an object a blank sprite and a collider. Each template is built before the component
 * that stores it is configured, because the setup lambdas read the local variables that hold the
 * templates. The layer constants become masks through 1 << layer.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// What the scene file "MainScene" would hold, built in code. Art is blank placeholder sprites.
/// </summary>
public static class MainScene {
    /// <summary>
    /// Layer numbers; a mask is 1 shifted left by the layer, so Ground alone gives 256, and Ground,
    /// Hole and Blocker together give 256 + 512 + 1024 = 1792 for the pawns' Controller2D.
    /// </summary>
    public const int Ground = 8, Hole = 9, Blocker = 10, Enemy = 11, PlayerLayer = 12;

    /// <summary>
    /// SetParent with worldPositionStays false makes position local to the parent; a null parent
    /// leaves the object at the scene root.
    /// </summary>
    static GameObject Make(string name, Transform parent, Vector3 position, int layer = 0, string tag = "Untagged") {
        GameObject g = new GameObject(name) { layer = layer, tag = tag };
        g.transform.SetParent(parent, false);
        g.transform.localPosition = position;
        return g;
    }

    /// <summary>
    /// Pivot x is always centred, and a pivotY of 0 puts the origin at the bottom edge. At 16
    /// pixels per unit a 16 by 16 sprite is one unit square, and TowerA's 32 by 24 sprite is 2 by
    /// 1.5 units.
    /// </summary>
    static Sprite Blank(int width, int height, float pivotY = 0.5f) =>
        UnityEngine.Sprite.Create(new Texture2D(width, height), new Rect(0, 0, width, height), new Vector2(0.5f, pivotY), 16);

    /// <summary>
    /// The setup callback runs right after AddComponent, so callers can fill fields in the same
    /// expression and still get the component back.
    /// </summary>
    static T Add<T>(GameObject g, System.Action<T> setup = null) where T : Component {
        T c = g.AddComponent<T>();
        setup?.Invoke(c);
        return c;
    }

    static void Art(GameObject g, int width, int height, float pivotY = 0.5f) =>
        Add<SpriteRenderer>(g, r => r.sprite = Blank(width, height, pivotY));

    /// <summary>
    /// offsetY moves the box up from the object's origin. With a bottom-pivot sprite, an offset of
    /// half the height makes the box start at the origin, as with the enemy's 0.75 box at 0.375.
    /// </summary>
    static BoxCollider2D Box(GameObject g, float width, float height, float offsetY, bool trigger = false) =>
        Add<BoxCollider2D>(g, b => { b.size = new Vector2(width, height); b.offset = new Vector2(0, offsetY); b.isTrigger = trigger; });

    static GameObject Particles(Transform prefabs, string name, float duration) {
        GameObject g = Make(name, prefabs, Vector3.zero);
        Add<ParticleSystem>(g, p => p.duration = duration);
        Add<DestroyParticleSystemWhenFinishedPlaying>(g);
        return g;
    }

    /// <summary>
    /// Each call builds a separate enemy template; Build makes three of them, all sharing one death
    /// particle prefab. The 12 pixel sprite is 0.75 units, the same size as its box.
    /// </summary>
    static GameObject EnemyPrefab(Transform prefabs, string name, GameObject deathParticles) {
        GameObject g = Make(name, prefabs, Vector3.zero, Enemy);
        Art(g, 12, 12, 0);
        Box(g, 0.75f, 0.75f, 0.375f);
        Add<AudioSource>(g);
        Add<ApplyDamageToPlayer>(g, a => a.deathParticles = deathParticles);
        Add<DestroyWhenInvisible>(g);
        return g;
    }

    /// <summary>
    /// size is in sprite pixels and also scales the box: 16 gives a box 0.8 wide and 1 high, and 20
    /// gives 1 by 1.25. PlayerLayer is what the moving platform's passengerMask selects, and the
    /// Controller2D mask leaves out the Enemy and PlayerLayer layers.
    /// </summary>
    static GameObject Pawn(Transform prefabs, string name, int size, GameObject jumpDust) {
        GameObject g = Make(name, prefabs, Vector3.zero, PlayerLayer, "Player");
        Art(g, size, size);
        Box(g, size / 20f, size / 16f, 0);
        Add<Animator>(g);
        Add<AudioSource>(g);
        Add<Controller2D>(g, c => c.collisionMask = (1 << Ground) | (1 << Hole) | (1 << Blocker));
        // Made before the Player setup runs, so its ParticleSystem can be assigned inside that
        // lambda.
        GameObject attack = Make("AttackParticles", g.transform, Vector3.zero);
        Add<Player>(g, p => {
            p.holeLayerMask = 1 << Hole;
            p.groundCollisionMask = 1 << Ground;
            p.jumpDustPuff = jumpDust;
            p.attackParticles = Add<ParticleSystem>(attack);
            p.walkClip = new AudioClip();
            p.jumpClip = new AudioClip();
            p.dieClip = new AudioClip();
            p.attackClip = new AudioClip();
            p.wallJumpClimb = new Vector2(0.6f, 1);
            p.wallJumpOff = new Vector2(0.6f, 0.6f);
            p.wallLeap = new Vector2(1, 1);
        });
        // A swipe must cover more than 50 pixels within half a second.
        Add<PlayerInput>(g, i => i.GestureSetting = new TouchGesture.GestureSettings { minSwipeDistance = 50, maxSwipeTime = 0.5f });
        Add<PixelSnap>(g);
        // Half a unit below the centre, which is the bottom edge of the Knight's one-unit-high
        // box.
        GameObject dust = Make("WalkingDust", g.transform, new Vector3(0, -0.5f));
        Add<ParticleSystem>(dust);
        Add<PlayerParticleFX>(dust);
        GameObject trail = Make("Trail", g.transform, Vector3.zero);
        Add<TrailRenderer>(trail);
        Add<SetTrailRendererSorting>(trail, s => s.sortingLayerId = 1);
        return g;
    }

    static Text Label(string name, Transform parent, string tag = "Untagged") => Add<Text>(Make(name, parent, Vector3.zero, 0, tag));

    public static void Build() {
        // Deactivating the root makes every template under it inactive in the hierarchy, so the
        // templates stay out of play.
        Transform prefabs = new GameObject("Prefabs").transform;
        prefabs.gameObject.SetActive(false);

        GameObject deathParticles = Particles(prefabs, "DeathParticles", 1);
        GameObject jumpDust = Particles(prefabs, "JumpDust", 0.5f);

        GameObject groundTile = Make("GroundTile", prefabs, Vector3.zero, Ground);
        Art(groundTile, 16, 16);
        Box(groundTile, 1, 1, 0);
        // Water sits on the Hole layer and its box is a trigger. Controller2D skips triggers, so
        // bodies fall through the water, while the Hole masks given to the Player and the map
        // creator still include it.
        GameObject waterTile = Make("WaterTile", prefabs, Vector3.zero, Hole);
        Art(waterTile, 16, 16);
        Box(waterTile, 1, 1, 0, true);

        // The two boxes form a step: the lower one is 2 wide from height 0 to 0.75, and the upper
        // one is 1 wide from 0.75 to 1.5, matching the 2 by 1.5 unit sprite.
        GameObject towerA = Make("TowerA", prefabs, Vector3.zero, Blocker);
        Art(towerA, 32, 24, 0);
        Box(towerA, 2, 0.75f, 0.375f);
        Box(towerA, 1, 0.75f, 1.125f);
        GameObject towerB = Make("TowerB", prefabs, Vector3.zero, Blocker);
        // Three one-unit blocks form an L: two sit side by side on the ground and one is stacked
        // on the right. Each box spans from its block's y up to y + 1.
        foreach (Vector3 p in new[] { new Vector3(0, 0), new Vector3(1, 0), new Vector3(1, 1) }) {
            GameObject block = Make("Block", towerB.transform, p, Blocker);
            Art(block, 16, 16, 0);
            Box(block, 1, 1, 0.5f);
        }

        // The solid box is 1 by 2 units from the ground up. The second box is a trigger 2 wide and
        // 2.5 high, reaching half a unit past each side and past the top, and Controller2D ignores
        // it.
        GameObject destroyable = Make("DestroyableBlock", prefabs, Vector3.zero, Blocker, "destroyable");
        Art(destroyable, 16, 32, 0);
        Box(destroyable, 1, 2, 1);
        Box(destroyable, 2, 2.5f, 1.25f, true);
        Add<AudioSource>(destroyable);
        Add<DestroyOnAttack>(destroyable, d => d.deathParticles = deathParticles);
        GameObject platform = Make("MovingPlatform", prefabs, Vector3.zero, Blocker);
        Art(platform, 32, 8, 0);
        Box(platform, 2, 0.5f, 0.25f);
        // The platform moves vertically and carries only objects on PlayerLayer, mask 4096.
        Add<PlatformController>(platform, p => {
            p.movingType = PlatformController.movingOption.movingVertical;
            p.limitMovement = 1;
            p.platformSpeed = 1;
            p.passengerMask = 1 << PlayerLayer;
        });

        // The princess has a sprite and no collider.
        GameObject princess = Make("Princess", prefabs, Vector3.zero);
        Art(princess, 16, 16, 0);

        // The MainCamera tag is what Camera.main looks for.
        GameObject camera = Make("Main Camera", null, new Vector3(5, 3.5f, -10), 0, "MainCamera");
        Add<Camera>(camera);
        Add<CameraFollow>(camera, c => c.lockX = false);
        Add<PixelPerfectCamera>(camera, p => { p.retroSnap = true; p.assetsPixelsPerUnit = 16; });

        GameObject background = Make("Background", null, new Vector3(5, 3, 10));
        // 320 by 180 pixels is 20 by 11.25 units at 16 pixels per unit. A z of 10 puts the
        // background behind the sprites at z 0, with the camera at -10.
        Art(background, 320, 180);
        Add<Scroller>(background, s => s.scrollSpeed = 0.5f);

        Transform respawn = Make("RespawnPoint", null, new Vector3(0, 1)).transform;

        // Each tower theme pairs one tower template with its own enemy template.
        mapCreator map = Add<mapCreator>(Make("mapCreator", null, Vector3.zero), m => {
            m.terrainTile = groundTile;
            m.terrainSprites = new[] { Blank(16, 16), Blank(16, 16) };
            m.terrainHoleEnds = new[] { Blank(16, 16), Blank(16, 16) };
            m.holeLayerMask = 1 << Hole;
            m.waterTile = waterTile;
            m.towerThemePrefabs = new[] {
                new mapCreator.towerThemeSet { towerPrefabs = new[] { towerA }, enemyPrefabs = new[] { EnemyPrefab(prefabs, "EnemyA", deathParticles) } },
                new mapCreator.towerThemeSet { towerPrefabs = new[] { towerB }, enemyPrefabs = new[] { EnemyPrefab(prefabs, "EnemyB", deathParticles) } },
            };
            m.miscellaneousHazardPrefabs = new[] { destroyable, platform };
            m.miscellaneousEnemyPrefabs = new[] { EnemyPrefab(prefabs, "MiscEnemy", deathParticles) };
            m.princess = new[] { princess };
        });

        // Program counts remaining lives as the Animators under the Lives object whose Lost bool
        // isn't set, so each life icon carries an Animator.
        GameObject liveIcon = Make("LiveIcon", prefabs, Vector3.zero);
        Add<RectTransform>(liveIcon);
        Add<Image>(liveIcon, i => i.sprite = Blank(16, 16));
        Add<Animator>(liveIcon);

        GameObject bubble = Make("DialogBubble", prefabs, Vector3.zero);
        Add<DialogBox>(bubble);
        Label("Text", bubble.transform);

        Transform canvas = Make("Canvas", null, Vector3.zero).transform;
        GameObject gameUI = Make("GameUI", canvas, Vector3.zero);
        GameObject pauseMenuUI = Make("PauseMenuUI", canvas, Vector3.zero);
        GameObject gameOverUI = Make("GameOverUI", canvas, Vector3.zero);
        // This is the only Text under GameOverUI; Program prints the Text it finds there when the
        // state becomes GameOverMenu.
        Add<HighscoreTextUpdate>(Label("HighscoreText", gameOverUI.transform).gameObject);
        GameObject mainMenuUI = Make("MainMenuUI", canvas, Vector3.zero);
        GameObject unlocksMenuUI = Make("UnlocksMenuUI", canvas, Vector3.zero);
        Add<UnlocksScrollListParent>(unlocksMenuUI);
        // The pawn names are the same as the pawnName entries in GameManager's PawnPrefabs below.
        foreach (var (pawn, achievement) in new[] { ("Default", ""), ("BigJohn", "YOUR_COINS_200_ACHIEVEMENT_ID") }) {
            GameObject button = Make(pawn + "Button", unlocksMenuUI.transform, Vector3.zero);
            Add<Image>(button);
            Add<OnUnlockButtonClick>(button, b => { b.unlockName = pawn; b.achievementNeeded = achievement; });
        }

        GameObject gameManager = Make("GameManager", null, Vector3.zero);
        // The score and coins labels carry the UIScore and UICoins tags. fxAudioSource and
        // musicAudioSource are two separate AudioSources on the same object.
        Add<GameManager>(gameManager, gm => {
            gm.livesUIParent = Make("Lives", gameUI.transform, Vector3.zero);
            gm.liveIcon = liveIcon;
            gm.scoreText = Label("ScoreText", gameUI.transform, "UIScore");
            gm.coinsText = Label("CoinsText", gameUI.transform, "UICoins");
            gm.gameOverUI = gameOverUI;
            gm.pauseMenuUI = pauseMenuUI;
            gm.gameUI = gameUI;
            gm.MainMenuUI = mainMenuUI;
            gm.unlocksMenuUI = unlocksMenuUI;
            gm.fxAudioSource = Add<AudioSource>(gameManager);
            gm.musicAudioSource = Add<AudioSource>(gameManager);
            gm.powerupAudioClip = new AudioClip();
            // Default gives the 16 pixel Knight and BigJohn a 20 pixel pawn; both share the jump
            // dust prefab.
            gm.PawnPrefabs = new[] {
                new GameManager.PawnPrefab { pawnName = "Default", pawnPrefab = Pawn(prefabs, "Knight", 16, jumpDust) },
                new GameManager.PawnPrefab { pawnName = "BigJohn", pawnPrefab = Pawn(prefabs, "BigJohn", 20, jumpDust) },
            };
            gm.map = map;
            gm.respawnPosition = respawn;
        });
        Add<DialogBoxSystem>(gameManager, d => d.dialogboxGfx = bubble);
        // GetComponent finds the GameManager only because it was added above; run earlier, it
        // would leave gm null.
        Add<PauseButton>(Make("PauseButton", gameUI.transform, Vector3.zero), p => p.gm = gameManager.GetComponent<GameManager>());

        // Of the canvas screens, only GameUI stays active at the start.
        foreach (GameObject menu in new[] { pauseMenuUI, gameOverUI, mainMenuUI, unlocksMenuUI })
            menu.SetActive(false);

        Add<AdManager>(Make("AdManager", null, Vector3.zero));
        Add<googlePlayManager>(Make("googlePlayManager", null, Vector3.zero));
    }
}

/*
 * Loads a flat run and checks moving platforms, the intro dialog bubble, touch and swipe controls,
 * electrocution, ladders, wall slides and visual helpers by stepping frames and comparing
 * positions and state. Expected numbers treat 60 frames as one second, so a 1 unit/s platform
 * moves 1 unit in Step(60). Platform lets a test set options on a hazard copy before any frame
 * runs. Body gives a passenger for platforms to carry or push. Touch feeds a touch and then steps,
 * so its effect shows in the following frames.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Game;
using Obj = UnityEngine.Object;

// Moving platforms, dialog bubbles, touch controls, player effects, visual helpers.
public class EffectsTests {
    static Vector3 At => player.transform.position;

    // A copy of the scene's moving-platform hazard: vertical, limit 1, 1 unit/s.
    static PlatformController Platform(float x, float y, Action<PlatformController> set = null) {
        var p = Obj.Instantiate(map.miscellaneousHazardPrefabs.Select(h => h.GetComponent<PlatformController>()).First(c => c));
        p.transform.position = new Vector3(x, y);
        set?.Invoke(p);
        return p;
    }

    static void Horizontal(PlatformController p) => p.movingType = PlatformController.movingOption.movingHorizontal;

    // A passenger without gravity: 1x1, Player layer.
    static Transform Body(float x, float y) {
        // No Player on it, so nothing pulls it down: it moves only when a platform carries or
        // pushes it.
        var g = new GameObject { layer = MainScene.PlayerLayer };
        g.transform.position = new Vector3(x, y);
        g.AddComponent<BoxCollider2D>();
        g.AddComponent<Controller2D>();
        return g.transform;
    }

    static void Touch(float x, float y, TouchPhase phase = TouchPhase.Began, int frames = 1) {
        Engine.Touch(new Touch { position = new Vector2(x, y), phase = phase });
        Step(frames);
    }

    static void Near(float x, float y, Vector3 v) =>
        Assert.True(Mathf.Abs(v.x - x) < .05f && Mathf.Abs(v.y - y) < .05f, "at " + v);

    /// <summary>
    /// Keeps the position seen during rendering, so a test can compare where an object is drawn
    /// with where its transform sits between frames.
    /// </summary>
    class RenderProbe : MonoBehaviour {
        public Vector3 seen;
        void OnWillRenderObject() => seen = transform.position;
    }

    [Fact]
    public void MovingPlatformHazardCarriesKnightAndStopsWhilePaused() {
        LoadFlat();
        player.moveSpeed = 0;
        Step(30);
        PlatformController lift = Platform(0, -0.5f);
        Step(60);
        // From -0.5, 60 frames at 1 unit/s reach the limit at 0.5; the knight, kept at x 0 by a
        // zero run speed, stands one unit higher on it.
        Assert.Equal(0.5f, lift.transform.position.y, 1);
        Assert.Equal(1.5f, At.y, 1);
        Assert.True(player.isGrounded);
        gm.PauseGame();
        Vector3 was = lift.transform.position;
        Step(30);
        Assert.Equal(was, lift.transform.position);
    }

    [Fact]
    public void PlatformPathsFromStartOptionsAndEasing() {
        LoadFlat();
        var p = new[] {
            Platform(10, 5, Horizontal),
            Platform(10, 7, q => { Horizontal(q); q.offsetFromStartPosition = false; }),
            Platform(10, 9, q => { Horizontal(q); q.startDirectionLeftOrUp = true; }),
            Platform(10, 11, q => { Horizontal(q); q.limitMovement = -1; }),
            Platform(10, 13, q => { Horizontal(q); q.easingModifier = 1; }),
        };
        Step(30);
        // After 30 frames the eased platform has covered only 0.2 units where a linear one covers
        // 0.5.
        Near(10.2f, 13, p[4].transform.position);
        Near(10.5f, 9, p[2].transform.position);
        Step(60);
        float[] x = { 11.5f, 10.5f, 9.5f, 8.5f };
        for (int i = 0; i < 4; i++) Near(x[i], 5 + 2 * i, p[i].transform.position);
    }

    [Fact]
    public void WaypointsCyclicOrPingPongWithWait() {
        LoadFlat();
        Vector3[] path = { Vector3.zero, new Vector3(1, 0), new Vector3(1, 1) };
        Action<PlatformController> waypoints = q => { q.movingType = PlatformController.movingOption.movingWaypoint; q.wayPoints = path; };
        PlatformController cyclic = Platform(20, 5, q => { waypoints(q); q.cyclic = true; });
        PlatformController pingPong = Platform(20, 9, q => { waypoints(q); q.waitTimeOnWaypoint = 0.5f; });
        // Points are offsets from the start. At 2 s the cyclic platform at (20, 5) has run both
        // 1-unit legs to (21, 6); the ping-pong one spent 1 s on the first leg and 0.5 s waiting,
        // so it is halfway up the second.
        Step(120);
        Near(21, 6, cyclic.transform.position);
        Near(21, 9.5f, pingPong.transform.position);
        Step(60);
        // Cyclic returns straight along the diagonal: 1 unit along it is 0.71 per axis, giving
        // (20.29, 5.29). Ping-pong reached y 10 at 2.5 s and waits there until 3 s, then is
        // halfway back down by 3.5 s.
        Near(20.29f, 5.29f, cyclic.transform.position);
        Near(21, 10, pingPong.transform.position);
        Step(30);
        Near(21, 9.5f, pingPong.transform.position);
    }

    [Fact]
    public void HorizontalPlatformCarriesRiderAndPushesBodiesBesideNotBehind() {
        LoadFlat();
        PlatformController p = Platform(10, 5, q => { Horizontal(q); q.platformSpeed = 2; });
        Transform rider = Body(10.5f, 6), beside = Body(11.5f, 5.5f), behind = Body(8.5f, 5.5f);
        Step(30);
        // At 2 units/s, 30 frames move the platform 1 unit; the rider and the body in front move
        // the same, while the body behind stays.
        Assert.Equal(11, p.transform.position.x, 2);
        Assert.Equal(11.5f, rider.position.x, 2);
        Assert.Equal(12.5f, beside.position.x, 2);
        Assert.Equal(8.5f, behind.position.x, 2);
    }

    [Fact]
    public void IntroDialogBubbleShowsOverKnightThenGoes() {
        LoadFlat();
        Step();
        gm.ShowIntroDialogBox();
        DialogBox bubble = player.GetComponentInChildren<DialogBox>();
        Assert.Equal(At + new Vector3(1, 1), bubble.transform.position);
        Step();
        // The text is absent on the frame after showing and appears by frame 30, and the bubble is
        // destroyed on the 99th frame.
        Assert.Null(player.GetComponentInChildren<Text>());
        Step(29);
        Assert.Equal("Let's save the Princess!", player.GetComponentInChildren<Text>().text);
        Assert.Equal(At + new Vector3(1, 1), bubble.transform.position);
        Step(68);
        Assert.True(bubble);
        Step();
        Assert.False(bubble);
    }

    [Fact]
    public void TouchRightDashesLeftJumpsPauseCornerDoesNothing() {
        LoadFlat();
        Input.touchSupported = true;
        Step(30);
        // x 300 dashes; after the dash, a touch at (20, 20) in the pause corner must not jump
        // while one at (100, 20) does.
        Touch(300, 90);
        Assert.True(player.IsAttacking());
        Step(40);
        Touch(20, 20);
        Assert.Equal(0, player.saveData.jumpCount);
        Touch(100, 20);
        Assert.Equal(player.jumpVelocity, player.velocity.y);
        Step(60);
        Assert.True(player.velocity.x > 5);
    }

    [Fact]
    public void SwitchControlsLetsSetInputSteerUnlessControlPrefIsOne() {
        LoadFlat();
        Step(30);
        var input = player.GetComponent<PlayerInput>();
        // Once switched, SetInput steers the run left; with the Control pref at 1, switching again
        // leaves SetInput without effect.
        input.SwitchControls();
        input.SetInput(-Vector2.right);
        Step(30);
        Assert.True(player.velocity.x < -5);
        PlayerPrefs.SetInt("Control", 1);
        input.SwitchControls();
        input.SetInput(-Vector2.right);
        Step(30);
        Assert.True(player.velocity.x > 5);
    }

    [Fact]
    public void SwipesNeedDistanceTimeAndSideways() {
        LoadFlat();
        string swipes = "";
        var gesture = new TouchGesture(new TouchGesture.GestureSettings { minSwipeDistance = 50, maxSwipeTime = 0.5f });
        gm.StartCoroutine(gesture.CheckHorizontalSwipes(() => swipes += "L", () => swipes += "R"));
        // Each tuple is a release offset from (160, 90) and the frames held. Only the first two
        // count: 40 px is under the 50 px minimum, (60, 80) is more vertical than sideways, and 31
        // frames exceed 0.5 s.
        foreach (var (x, y, wait) in new[] { (100, 0, 5), (-100, 0, 5), (40, 0, 5), (60, 80, 5), (100, 0, 31) }) {
            Touch(160, 90, TouchPhase.Began, wait);
            Touch(160 + x, 90 + y, TouchPhase.Ended);
        }
        Assert.Equal("RL", swipes);
    }

    [Fact]
    public void ElectrocuteLiftsAndInvertsInputUnlessInvincibleOrInverted() {
        LoadFlat();
        Step(30);
        // The shock lifts the knight above y 0.6 within 6 frames; 30 frames later inverted inputs
        // have him running left, and up input does not undo that.
        player.electrocute(1);
        Step(6);
        Assert.True(At.y > 0.6f);
        Step(30);
        Assert.True(player.velocity.x < 0);
        for (int i = 0; i < 20; i++) {
            player.AddDirectionalInput(Vector2.up);
            Step();
        }
        Assert.True(player.velocity.x < 0);
        // A second shock while inverted gives no lift; after 25 frames the inversion ends, and an
        // invincible knight is not inverted.
        player.electrocute(1);
        Assert.True(player.velocity.y <= 0);
        Step(25);
        Assert.False(player.invertedInputs);
        player.invicibility = true;
        player.electrocute(1);
        Assert.False(player.invertedInputs);
    }

    [Fact]
    public void LadderClimbsWithoutGravityAndInputCanBeDisabled() {
        LoadFlat();
        Step(30);
        player.transform.position += Vector3.up * 3;
        // No gravity on the ladder: without input the knight stays at y 3.5, and 30 frames of up
        // input climb ladderClimbSpeed times 0.5 s.
        player.OnLadder(true, Vector2.zero);
        Step(30);
        Assert.Equal(3.5f, At.y, 3);
        for (int i = 0; i < 30; i++) {
            player.AddDirectionalInput(Vector2.up);
            Step();
        }
        Assert.Equal(3.5f + player.ladderClimbSpeed / 2, At.y, 2);
        // Up input during the 0.5 s lockout adds no climb, and 30 frames later the lockout has
        // ended.
        player.DisableInputTime(0.5f);
        player.AddDirectionalInput(Vector2.up);
        Step(30);
        Assert.Equal(5.5f, At.y, 2);
        Assert.False(player.IsInputDisabled());
    }

    [Fact]
    public void WallSlideCapsFallSpeedThenWallJumpLeapsOff() {
        LoadFlat();
        Step(30);
        player.allowWallJump = true;
        // A wall 1 wide and 8 tall, centred 3 units right; the knight is lifted 5 units and has 25
        // frames to reach it before the per-frame slide checks.
        var wall = new GameObject { layer = MainScene.Ground, tag = "stairs" };
        wall.AddComponent<BoxCollider2D>().size = new Vector2(1, 8);
        wall.transform.position = At + new Vector3(3, 3.5f);
        player.transform.position += Vector3.up * 5;
        Step(25);
        for (int i = 0; i < 10; i++) {
            float y = At.y;
            Step();
            Assert.InRange(y - At.y, 0.01f, player.wallSlideSpeedMax / 60 + 1e-4f);
        }
        Press(KeyCode.Space);
        // The wall jump leaps left, away from the wall: wallJumpClimb with x negated, times
        // jumpVelocity.
        Assert.Equal(new Vector3(-player.wallJumpClimb.x, player.wallJumpClimb.y) * player.jumpVelocity, player.velocity);
    }

    [Fact]
    public void VisualHelpersSnapScrollSortDustAndCleanUp() {
        LoadFlat();
        var probe = player.gameObject.AddComponent<RenderProbe>();
        var dust = player.GetComponentInChildren<PlayerParticleFX>().GetComponent<ParticleSystem>();
        Step(30);
        // Times 16, the drawn offset from the camera must be whole, a 1/16 unit grid, while
        // differing from the transform by under 0.05.
        Vector3 cam = Camera.main.transform.position, d = (probe.seen - cam) * 16;
        Near(Mathf.Round(d.x), Mathf.Round(d.y), d);
        Assert.NotEqual(probe.seen, At);
        Assert.True((probe.seen - At).magnitude < 0.05f);
        var bare = new GameObject(); // no sprite to snap by
        bare.AddComponent<SpriteRenderer>();
        bare.AddComponent<PixelSnap>();
        var bareProbe = bare.AddComponent<RenderProbe>();
        // 1.03 is off that grid, so a whole result shows the sprite-less object was snapped too.
        bare.transform.position = cam + new Vector3(1.03f, 1.03f, 10);
        Step();
        cam = Camera.main.transform.position;
        d = (bareProbe.seen - cam) * 16;
        Near(Mathf.Round(d.x), Mathf.Round(d.y), d);
        Assert.Equal(1, player.GetComponentInChildren<TrailRenderer>().sortingLayerID);
        // The scroller climbs 0.5 units/s from y 3 and wraps every unit; running dust emits speed
        // times 125 and stops two frames into a jump.
        Assert.Equal(3 + Mathf.Repeat(Time.time * 0.5f, 1), Obj.FindObjectOfType<Scroller>().transform.position.y, 3);
        Assert.Equal(player.speed * 125, dust.GetEmissionRate(), 3);
        Press(KeyCode.Space, 2);
        Assert.Equal(0, dust.GetEmissionRate());
        Step(60);
        var puff = Obj.FindObjectOfType<DestroyParticleSystemWhenFinishedPlaying>();
        Assert.True(puff);
        Step(30);
        Assert.False(puff);

        // Kept while 20 units ahead of the camera; once it has been at the camera's x, moving it
        // to y 15 gets it destroyed the next frame.
        GameObject enemy = Obj.Instantiate(map.miscellaneousEnemyPrefabs[0]);
        cam = Camera.main.transform.position;
        enemy.transform.position = new Vector3(cam.x + 20, 5);
        Step();
        Assert.True(enemy);
        enemy.transform.position = new Vector3(cam.x, 5);
        Step();
        enemy.transform.position = new Vector3(cam.x, 15);
        Step();
        Assert.False(enemy);
    }
}

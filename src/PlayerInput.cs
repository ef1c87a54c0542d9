/*
 * Turns device input into Player calls every frame. Horizontal input is fixed at 1, so the
 * character always runs right, and only jumps and dashes come from the user. On touch devices, a
 * new touch on the right half of the screen dashes and one on the left half jumps, except in a
 * 50-pixel corner at the bottom left; otherwise the Fire1 and Jump buttons do the same. Input is
 * zeroed whenever Player has input disabled, time is paused or GameManager is not in Playing.
 */
using UnityEngine;

[RequireComponent(typeof(Player))]
public class PlayerInput : MonoBehaviour {
    Player player;

    Vector2 input;

    public float accelerometerMagnitude = 5.0f;
    public float rawThreshold = 0.1f;
    public bool useRawValues;

    public bool useTouchButtons = false;

    public enum mobileInputMethod { accelerometer, gyroscope };
    public mobileInputMethod mobileInput;

    private float accelerometerUpdateInterval = 0.025f;
    private float accelerometerTimer = 0;

    private int cameraPixelWidth;
    private int camHalfWidth;

    public TouchGesture.GestureSettings GestureSetting;
    private TouchGesture touch;

    private GameManager gm;

    void Start() {
        player = GetComponent<Player>();

        gm = FindObjectOfType<GameManager>();

        cameraPixelWidth = Camera.main.pixelWidth;
        camHalfWidth = cameraPixelWidth / 2;

        // Forced off at start whatever the inspector says; SwitchControls can turn it on.
        useTouchButtons = false;

        touch = new TouchGesture(GestureSetting);

        // Register for left and right swipe events
        StartCoroutine(touch.CheckHorizontalSwipes(delegate () {
            // Left Swipe action
            OnLeftSwipe();
        }, delegate () {
            // Right Swipe action
            OnRightSwipe();
        }));
    }

    private void OnLeftSwipe() {
    }

    private void OnRightSwipe() {
    }

    public void SwitchControls()
    {
        // Any stored Control value other than 1 enables touch buttons, including 0, which GetInt
        // returns when the key is missing.
        if (PlayerPrefs.GetInt("Control") != 1)
            useTouchButtons = true;
        else
            useTouchButtons = false;
    }

    public void SetInput(Vector2 _input) {
        player.SetDirectionalInput(_input);
    }

    public Vector2 GetInput() {
        return input;
    }

    void Update () {
        if (player.IsInputDisabled() || Time.timeScale == 0 || gm.gameState != GameManager.GameState.Playing) {
            input = Vector2.zero;
            player.SetDirectionalInput (input);
            return;
        }

        // With touch buttons on, nothing more is sent here, and the player keeps its last
        // directional input.
        if (useTouchButtons) {
            return;
        }

        if (Input.touchSupported) {
            input = new Vector2(1, 0);
            if (player.enableJumping) {
                for(int i = 0; i < Input.touchCount; i++) {
                    Touch touch = Input.GetTouch(i);
                    if (touch.phase == TouchPhase.Began) {
                        if (touch.position.x > camHalfWidth)
                            player.Attack();
                        else if (!(touch.position.x < 50 && touch.position.y < 50)){
                             player.OnJumpInputDown();
                        }
                             
                    }
                }
            }

            player.SetDirectionalInput(input);
        }
        else {
            input.x = 1;
            input.y = 0;

            player.SetDirectionalInput(input);

            if (Input.GetButtonDown("Fire1")) { // fire1 == ctrl
                player.Attack();
            }
            if(player.enableJumping && Input.GetButtonDown("Jump"))
                player.OnJumpInputDown();
        }
    }
}

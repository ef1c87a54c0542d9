/*
 * Drives a 2D runner character. Input setters fill a direction vector, and Update turns it,
 * together with gravity and short-lived pushes, into a velocity that Controller2D moves by. Update
 * then reads the controller's collision flags to reset jumps, play sounds, drive every Animator
 * and decide death. A side hit on anything not tagged "stairs" kills a living player, unless it is
 * dashing into a "destroyable" one. KillPlayer spends a life, notifies GameManager and then either
 * ends the game or calls Respawn, which casts for a block to stand beside and teleports there
 * after a delay, followed by a blinking invulnerable period. SaveData counts jumps in
 * OnJumpInputDown and dashes in Attack.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

[RequireComponent(typeof(Controller2D))]
public class Player : MonoBehaviour, IDamageable<int> {
    /// <summary>
    /// Plain counters held per player instance; in this class jumpCount rises in OnJumpInputDown
    /// and dashCount in Attack.
    /// </summary>
    public class SaveData {
        public int enemiesDestroyed = 0;
        public int jumpCount = 0;
        public int princessesSaved = 0;
        public int dashCount = 0;
    }

    public GameManager gameManager;
    public Transform respawnStartPosition;

    [Header("Player setup")]
    public int health = 1;
    public int lives = 1;
    public float attackTime = 0.5f;
    public float attackForce = 10.0f;

    public float moveSpeed = 6;
    public float maxVelocity = 24;
    public float gravity = -40;


	[Header("Collision Masks")]
	public LayerMask holeLayerMask;
	public LayerMask groundCollisionMask;

    [Header("Jumping setup")]
    public bool enableJumping = true;
    public float jumpVelocity = 12;
    /// <summary>
    /// Grace period in seconds after leaving the ground during which a first jump still counts as
    /// grounded; compared against timeInAir.
    /// </summary>
    public float timeAllowedForLateJump = 0.15f;
    /// <summary>
    /// Total jumps allowed before landing again; with 2, that is one ground jump plus one air jump.
    /// </summary>
    public int maxJumpCount = 2;
    /// <summary>
    /// Scales jumpVelocity for air jumps, so 12 * 0.75 gives 9.
    /// </summary>
    public float doubleJumpingMultipler = 0.75f;

    [Header("Misc setup")]
    public bool smoothMoveX = true;
    public float accelerationTimeAirborne = 0.2f;
    public float accelerationTimeGrounded = 0.1f;

    public bool allowWallJump = false;
    /// <summary>
    /// When set, sliding only starts if the controller reports fullRightHit, so grazing the top
    /// edge of a wall does not catch the player.
    /// </summary>
    public bool WallSlidingOnlyOnCharacterHigherThanWall = true;
    public float wallSlideSpeedMax = 3;
    public float wallStickTime = .15f;
    /// <summary>
    /// Countdown that holds horizontal velocity at zero while pushing away from a wall; it refills
    /// to wallStickTime whenever input does not point away.
    /// </summary>
    private float timeToWallUnstick;

    [Header("Wall jump multiplers")]
    public Vector2 wallJumpClimb;
    public Vector2 wallJumpOff;
    public Vector2 wallLeap;

    [Header("Particle systems")]
    public GameObject jumpDustPuff;
    public ParticleSystem attackParticles;

    [Header("Audio clips")]
    public AudioClip walkClip;
    public AudioClip jumpClip, dieClip, attackClip;
    /// <summary>
    /// Scales input in SetDirectionalInput; Update resets it to 1 at the end of every frame, so a
    /// caller must set it each frame for it to last.
    /// </summary>
    public float inputMultipler = 1;

    private Controller2D controller;
    public Vector3 velocity;
    private float velocityXsmoothing;

    [SerializeField]
    public Animator[] anim = new Animator[2];
    private SpriteRenderer[] spriteRenderer;
    private AudioSource myAudio;
    private Vector2 directionalInput;
    [HideInInspector]
    public bool facingRight = true;
    public float ladderClimbSpeed = 4;
    private bool isOnLadder = false;
    private float timeInAir = 0;
    private int jumpCounter = 0;
    [HideInInspector]
    public bool isGrounded = false;
    [HideInInspector]
    public bool alive = true;

    private bool drillingMode = false;
    private bool isAttacking = false;

    public bool disableInput = false;
    public bool invertedInputs = false;

    /// <summary>
    /// Extra push added by addForceToPlayer and fed into CalculateVelocity; Update multiplies it by
    /// 0.5 * deltaTime, so at 60 fps it drops to under 1% each frame.
    /// </summary>
    private Vector2 customForce;

    [HideInInspector]
    public SaveData saveData = new SaveData();

    public bool forceNextRespawnToSafePlace = false;

    [HideInInspector]
    public bool invicibility;

    [HideInInspector]
    public float speed;

    private float invertedInputs_startYpos;

    /// <summary>
    /// Wall sliding
    /// </summary>
    private bool wallSliding;
    private float wallDirx;

    private mapCreator map;

    /// <summary>
    /// Caches components and finds a GameManager if none is assigned; a GameManager must exist,
    /// because respawnStartPosition is read from it unconditionally.
    /// </summary>
    void Awake() {
        controller = GetComponent<Controller2D> ();

        spriteRenderer = GetComponents<SpriteRenderer>();
        if (spriteRenderer.Length == 0) // If no sprite renderer on object, get it fromits childs
            spriteRenderer = GetComponentsInChildren<SpriteRenderer>();
        anim = GetComponentsInChildren<Animator>();

        myAudio = GetComponent<AudioSource> ();

        map = GameObject.FindObjectOfType<mapCreator>();

        if (gameManager == null)
            gameManager = FindObjectOfType<GameManager>();

        respawnStartPosition = gameManager.respawnPosition;

        if (myAudio != null)
            myAudio.clip = walkClip;

        disableInput = false;
        drillingMode = false;
        alive = true;
    }

	IEnumerator invicibilityMode(float time){
		float endTime = 0;
        invicibility = true;

        disableInput = true;

		// Needs at least one SpriteRenderer from Awake; at the end, every renderer gets this first
		// renderer's color back.
		Color defColor = spriteRenderer[0].color;
		Color outColor = defColor;
		foreach (SpriteRenderer sr in spriteRenderer) {
			sr.color = outColor;
		}
		float startTime = Time.time;
		// Alpha follows sin(Time.time * 25), about one blink every 0.25 s, for the given seconds
		// of frame time, while damage and input stay blocked.
		while(endTime < time){
			outColor.a = Mathf.Sin (Time.time * 25);
			foreach (SpriteRenderer sr in spriteRenderer) {
				sr.color = outColor;
			}

			endTime += Time.deltaTime;
			yield return null;
		}

        foreach (SpriteRenderer sr in spriteRenderer)
        {
            sr.color = defColor;
        }

        invicibility = false;
        disableInput = false;
    }

    public void OnTriggerEnter2D(Collider2D collision) {
    }

    public void OnTriggerStay2D(Collider2D collision) {
    }

    /// <summary>
    /// Ignored while dead or invulnerable; health at or below zero, such as 1 - 1 = 0, triggers
    /// KillPlayer.
    /// </summary>
    public void TakeDamage(int damage) {
        if (!alive || invicibility)
            return;

        health -= damage;

        if (health <= 0)
            KillPlayer();
    }

    public bool IsAttacking() {
        return isAttacking;
    }

    IEnumerator invertInputsCoroutine(float time) {
        invertedInputs = true;
        invertedInputs_startYpos = transform.position.y;

        foreach (Animator a in anim)
            a.SetTrigger("Electrocuted");

        yield return new WaitForSeconds(time);

        invertedInputs = false;
    }

    public void electrocute(float time)  {
        // Skipped if already inverted, drilling or invulnerable, so shocks do not stack; gives a
        // small upward push and then inverts controls for time seconds.
        if (!invertedInputs && !drillingMode && !invicibility) {
            addForceToPlayer(new Vector2(0, 4.0f));
            StartCoroutine(invertInputsCoroutine(time));
        }

    }

    public void SetVelocity(Vector2 _v) {
        velocity = _v;
    }

    /// <summary>
    /// Adds to customForce and also overwrites velocity x and y with the force while clearing
    /// input, so the push takes over immediately; in drilling mode it is dropped unless
    /// IgnoreWhenDrillMode is false.
    /// </summary>
    public void addForceToPlayer(Vector2 _force, bool IgnoreWhenDrillMode = true) {
        if (drillingMode) {
            if (IgnoreWhenDrillMode)
                return;
        }

        customForce += _force;
        directionalInput = Vector2.zero;
        velocity.Set(_force.x, _force.y, velocity.z);
    }

    /// <summary>
    /// Negates input while controls are inverted, then scales it by inputMultipler.
    /// </summary>
    public void SetDirectionalInput (Vector2 input) {
        if (invertedInputs)
            directionalInput = -input;
        else
            directionalInput = input;

        directionalInput *= inputMultipler;
    }

    /// <summary>
    /// Undoes the inversion on the stored value before adding, so the sum is inverted once in
    /// SetDirectionalInput rather than twice.
    /// </summary>
    public void AddDirectionalInput(Vector2 input) {
        if (!disableInput)
            SetDirectionalInput((invertedInputs ? -directionalInput : directionalInput) + input);
    }

    public void OnJumpInputDown() {
        // Wall sliding start
        if (wallSliding) {
            if (!allowWallJump)
                return;

            // Pressing toward the wall climbs, no horizontal input drops off, and pressing away
            // leaps; x is always negated wallDirx, so the push points away from the wall.
            if (wallDirx == directionalInput.x) {
                velocity.x = -wallDirx * wallJumpClimb.x;
                velocity.y = wallJumpClimb.y;
            }
            else if (directionalInput.x == 0) {
                velocity.x = -wallDirx * wallJumpOff.x;
                velocity.y = wallJumpOff.y;
            }
            else {
                velocity.x = -wallDirx * wallLeap.x;
                velocity.y = wallLeap.y;
            }

            // Scales both components, for example a leap vector (1.5, 1) with jumpVelocity 12
            // gives 18 across and 12 up.
            velocity *= jumpVelocity;
        }
        // Wall sliding end
        if (((controller.collisions.below || timeInAir < timeAllowedForLateJump) && jumpCounter < maxJumpCount) || (jumpCounter < maxJumpCount && jumpCounter > 0)) {
            // On a too-steep slope the jump follows the slope normal instead, and this branch does
            // not advance jumpCounter.
            if (controller.collisions.slidingDownMaxSlope) {
                if (directionalInput.x != - Mathf.Sign(controller.collisions.slopeNormal.x)) { // not jumping against max slope
                    velocity.y = jumpVelocity * controller.collisions.slopeNormal.y;
                    velocity.x = jumpVelocity * controller.collisions.slopeNormal.x; // jump off the slope
                }
            }
            else {
                // Air jump: one jump is already used and there is no ground contact.
                if (jumpCounter >= 1 && !controller.collisions.below) {
                    velocity.y = jumpVelocity * doubleJumpingMultipler;
                    foreach (Animator a in anim)
                        a.SetTrigger("DoubleJumped");
                } else {
                    velocity.y = jumpVelocity;
                    foreach (Animator a in anim)
                        a.SetBool("Jumped", true);
                }

                foreach (Animator a in anim)
                    a.SetBool("Attacking", false);

                myAudio.PlayOneShot (jumpClip);
                isAttacking = false;
                foreach (Animator a in anim)
                    a.SetBool("Attacking", false);

                // Reset to 0 in Update on landing.
                jumpCounter++;
                saveData.jumpCount++;
            }
        }
    }

    public void OnJumpInputUp() {
    }

    void FlipSprite () {
        foreach (SpriteRenderer sr in spriteRenderer) {
            sr.flipX = !sr.flipX;
        }
        facingRight = !facingRight;
    }

    void Update () {
        // Skips all movement while the game is paused.
        if (Time.timeScale == 0)
            return;

        previousPosition = transform.position;

        // Fades the pushes from addForceToPlayer almost to nothing within a frame or two.
        customForce *= 0.5f * Time.deltaTime;

        if (!controller.collisions.below) { // if we are in air, make ourselfs smother
            // Boosts the stored input by 20% each airborne frame, compounding until
            // SetDirectionalInput replaces the value.
            directionalInput.x *= 1.2f;
        }

        // Dead or invulnerable players get no steering, so velocity comes only from forces and
        // gravity.
        if (!alive || invicibility)
            SetDirectionalInput(Vector2.zero);

        CalculateVelocity ();

        if (allowWallJump)
            HandleWallSliding ();

        // Captures last frame's ground contact before Move updates the flags; the landing check
        // below compares against it.
        bool wasGrounded = controller.collisions.below;

        // Limits total speed: (20, -20) has a length of about 28.3 and, with maxVelocity 24, is
        // scaled to about (17, -17).
        velocity = Vector3.ClampMagnitude(velocity, maxVelocity);
        controller.Move (velocity * Time.deltaTime, false, isOnLadder);

        // Faces the sprite along horizontal velocity; zero x leaves the facing unchanged.
        if (velocity.x > 0 && !facingRight || velocity.x < 0 && facingRight)
            FlipSprite ();

        // If we hit walls or floors, zero out the velocity
        if (controller.collisions.above || controller.collisions.below) {
            // On a max slope, vertical speed keeps gaining the slope-normal share of gravity, so
            // the player slides instead of stopping.
            if (controller.collisions.slidingDownMaxSlope) {
                velocity.y += controller.collisions.slopeNormal.y * -gravity * Time.deltaTime;
            } else
                velocity.y = 0;
        }

        // Landing after a jump clears the jump count and air time and ends the jump animation.
        if (controller.collisions.below && jumpCounter > 0) {
            jumpCounter = 0;
            timeInAir = 0;
            myAudio.clip = walkClip;

            foreach (Animator a in anim)
                a.SetBool("Jumped", false);
        }
        else
            timeInAir = controller.collisions.below ? 0 : timeInAir + Time.deltaTime;

        // Not on ground, but we are now on it
        if (!wasGrounded && controller.collisions.below) {
            if (jumpDustPuff != null) {
                GameObject dust = Instantiate<GameObject>(jumpDustPuff);
                dust.transform.position = transform.position;
                myAudio.PlayOneShot (jumpClip);
            }
        }

        // speed is the distance moved this frame, not per second, so it depends on frame rate.
        Vector3 movement = transform.position - previousPosition;
        speed = movement.magnitude;
        if (speed > 0.001f && controller.collisions.below) {
            if (!myAudio.isPlaying)
                myAudio.Play ();
        }

        foreach (Animator a in anim)
            a.SetFloat("Speed", Mathf.Abs(velocity.magnitude));
        foreach (Animator a in anim)
            a.SetBool("Grounded", controller.collisions.below);

        isGrounded = controller.collisions.below;

        // Side contact kills only a living player, and the "destroyable" exception holds only
        // while a dash is active.
        if((controller.collisions.left || controller.collisions.right) && alive) {
            if (controller.collisions.colliderTag != "stairs") {                
                if (!(controller.collisions.colliderTag == "destroyable" && isAttacking))
                    KillPlayer();
            }
        }

        // Makes inputMultipler last a single frame.
        inputMultipler = 1;
    }

    /// <summary>
    /// Horizontal speed eases toward input * moveSpeed plus customForce, faster on the ground;
    /// input 1 with moveSpeed 6 targets 6. On a ladder, vertical speed follows input directly and
    /// gravity is ignored.
    /// </summary>
    private void CalculateVelocity()
    {
        float targetVelocityX = customForce.x + directionalInput.x * moveSpeed;
        velocity.x = Mathf.SmoothDamp(velocity.x, targetVelocityX, ref velocityXsmoothing, (controller.collisions.below) ? accelerationTimeGrounded : accelerationTimeAirborne);

        if (isOnLadder)
            velocity.y = directionalInput.y * ladderClimbSpeed;
        else
            velocity.y += customForce.y + gravity * Time.deltaTime;
    }

    void HandleWallSliding() {
        // Defaults to 1 (right) when only the right side, or neither side, is touching.
        wallDirx = (controller.collisions.left) ? -1 : 1;
        wallSliding = false;
        if ((controller.collisions.left || controller.collisions.right)) {
            if (!controller.collisions.below && velocity.y < 0) {

                if (WallSlidingOnlyOnCharacterHigherThanWall && !controller.collisions.fullRightHit)
                    return;

                wallSliding = true;

                // Caps the fall while sliding, so -10 becomes -3 with wallSlideSpeedMax 3.
                if (velocity.y < -wallSlideSpeedMax) {
                    velocity.y = -wallSlideSpeedMax;
                }

                // While the timer runs, horizontal motion stays at zero; it counts down only while
                // input points away from the wall, so the player must hold away for wallStickTime
                // to let go.
                if (timeToWallUnstick > 0) {
                    velocityXsmoothing = 0;
                    velocity.x = 0;

                    if (directionalInput.x != wallDirx && directionalInput.x != 0) {
                        timeToWallUnstick -= Time.deltaTime;
                    }
                    else {
                        timeToWallUnstick = wallStickTime;
                    }
                }
                else {
                    timeToWallUnstick = wallStickTime;
                }
            }
        }
    }

    public void OnLadder(bool _onladder, Vector2 _laddertransform) {
        // Switches CalculateVelocity and Controller2D.Move into ladder mode.
        isOnLadder = _onladder;
    }
    
    public void DisableInputTime(float time) {
        // Each call starts its own timer, so the earliest one to finish re-enables input.
        disableInput = true;
        StartCoroutine(DisableInputTimeCoroutine(time));
    }

    IEnumerator DisableInputTimeCoroutine(float time) {
        yield return new WaitForSeconds(time);

        disableInput = false;

    }

    public bool IsInputDisabled() {
        return disableInput;
    }


    void KillPlayer () {
        if (myAudio.isPlaying)
            myAudio.Stop ();
        myAudio.PlayOneShot (dieClip, 2f);

        // alive goes false and invicibility true before GameManager is told, so TakeDamage and the
        // side-hit check cannot kill again during the respawn delay.
        disableInput = true;
        alive = false;
        // With lives 1 the first death leaves 0 and respawns; the next leaves -1 and ends the
        // game.
        lives--;
        // Input is cleared after the hop so the death jump is not steered.
        addForceToPlayer(new Vector2(0, 10.0f));
        SetDirectionalInput(Vector2.zero);
        foreach (Animator a in anim)
            a.SetBool("Dead", true);
        invicibility = true;
        isAttacking = false;
        gameManager.OnPlayerKilled();

        if (lives < 0) {
            gameManager.EndGame();
        }
        else
            Respawn();
    }

    /// <summary>
    /// Dash: sets velocity.x to attackForce once, and SmoothDamp then eases it back; isAttacking
    /// lasts attackTime seconds, or less if a jump or death clears it.
    /// </summary>
    IEnumerator AttackCoroutine() {
        foreach (Animator a in anim)
            a.SetBool("Attacking", true);
        isAttacking = true;
        velocity.x = attackForce;

        attackParticles.Play();

        float startTime = 0;
        while(isAttacking && startTime < attackTime) {
            startTime += Time.deltaTime;
            yield return null;
        }

        isAttacking = false;

        foreach (Animator a in anim) {
            a.SetBool("Attacking", false);
        }

    }

    public void Attack() { 
        // Ignored while a dash is running, so dashCount counts only dashes that start.
        if (!isAttacking) {
            saveData.dashCount++;
            myAudio.PlayOneShot(attackClip);
            StartCoroutine(AttackCoroutine());
        }
    }

    public void Respawn() {                    
		// The upward push happens at once; the search runs leftward with a one-unit offset, and
		// the move waits 2 s.
		addForceToPlayer(new Vector2(0, 5.0f));

		StartCoroutine(teleport (findClosestBlocker (Vector3.left, new Vector2(1,0)), 2f));
    }


    Vector3 previousPosition;
   

    /**
    * Finds the closest block near the player and returns teleport position for a player
    */
    Vector2 findClosestBlocker(Vector3 dir, Vector2 offset) {
		// Kept if all three casts find only holes.
		Vector2 respawnPos = new Vector2(0, 0.47f);
		LayerMask holeAndBlockersAtRight = GetComponent<Controller2D>().collisionMask;
		Vector2 rayPos = transform.position;
		bool foundRespawnPosition = false;
		int iterrations = 0;
		Vector2 otherpos = Vector2.zero;

		// Starting point for the search; the y below is raised by 3 from zero, not from the
		// player's height.
		otherpos.x = transform.position.x - 4; // Put the raycast to the left of the character, so it always detect the hole before detecting a blocker
		// Falls back to the start position whenever the search point lies left of it, here and
		// after each skip below.
		if (otherpos.x < respawnStartPosition.position.x) {
			respawnPos = respawnStartPosition.position;
			foundRespawnPosition = true;
		}
		otherpos.y += 3;

		holeAndBlockersAtRight = holeAndBlockersAtRight - groundCollisionMask; // deletes ground layer from layermask of found blockers.

		float radius = 2;

		while (!foundRespawnPosition && iterrations < 3) {
			iterrations++;
			// -1 for leftward searches and 2 otherwise; used for both the edge and the offset
			// math.
			float sign = (dir.x < 0) ? -1 : 2;//points to the direction so always detects block and not a hole
			RaycastHit2D holeOrBlocker = Physics2D.CircleCast (otherpos, radius, dir, Mathf.Infinity, holeAndBlockersAtRight);
			if (holeOrBlocker) {
				Vector2 checkForHole_raypos = new Vector2 (holeOrBlocker.point.x, 1);

				// A hole within radius 3 of the hit's x at height 1 means the hit is the hole, not
				// a block to stand beside.
				if (!Physics2D.OverlapCircle (checkForHole_raypos, 3, holeLayerMask)) { // if we didn't hit a hole, then move to block position
					BoxCollider2D bc = holeOrBlocker.collider.GetComponent<BoxCollider2D> ();
					if (!bc) { // if block doesn't have boxcollider2d, just teleport to hit position
						Debug.Log ("NO BOXCOLLIDER " + holeOrBlocker.point);
						respawnPos = holeOrBlocker.point;
					} 
					else {
						// With dir left and sign -1, a block at x 10 with width 4 gives 12, its
						// right edge, and the offset below moves it to 13.
						respawnPos = holeOrBlocker.collider.transform.position - sign * new Vector3 (bc.size.x / 2, 0, 0); // Move raycast perfectly to the edge of object
					}
					// Spawn height is fixed at 1, whatever was hit.
					respawnPos.y = 1;
					respawnPos -= sign * offset; // ofset the spawn position to the right or left

					foundRespawnPosition = true;
				} else { // if we hit the hole in the first raycast, move raycast to the right (need to do that because collider of a block is behind the hole)
					otherpos = holeOrBlocker.point;

					Renderer hitRenderer = holeOrBlocker.collider.transform.GetComponent<Renderer> ();
					if (hitRenderer)
						otherpos.x += sign * (hitRenderer.bounds.size.x * 2 + 6);
					else {
						float maxWidth = 0;
						// Without its own Renderer, the widest child renderer sets the skip; every
						// child must have a Renderer.
						foreach (Transform t in holeOrBlocker.collider.transform) {
							float wid = t.GetComponent<Renderer> ().bounds.size.x;
							if (wid > maxWidth)
								maxWidth = wid;
						}
						otherpos.x += sign * (maxWidth * 2 + 6);
						otherpos.y = 1;
					}

					if (otherpos.x < respawnStartPosition.transform.position.x) {
						respawnPos = respawnStartPosition.position;
						foundRespawnPosition = true;
					}

				}
			} else {
				// Nothing hit: if the first pooled map object lies right of the start, the search
				// restarts 8 units past it heading right; otherwise the start position is used.
				if (map.objectPool [0].transform.position.x > respawnStartPosition.position.x) {
					otherpos.x = map.objectPool [0].transform.position.x + 8; // Raycast to the right
					dir = Vector2.right;
					Debug.Log ("THIS SHOULDNT HAPPEND RAYCASTING TO RIGHT");
				} else {
					respawnPos = respawnStartPosition.position;
					foundRespawnPosition = true;
					Debug.Log ("DIDNT HIT ANYTHING");
				}
			}
		}
        return respawnPos;
    }

    /// <summary>
    /// Moves after the delay and restores alive, input and damage, then starts a 2 s blink that
    /// blocks input and damage again until it ends.
    /// </summary>
    IEnumerator teleport(Vector3 pos, float time) {
        yield return new WaitForSeconds(time);

        transform.position = pos;
        foreach (Animator a in anim)
            a.SetBool("Dead", false);

        forceNextRespawnToSafePlace = false;
        disableInput = false;
        invicibility = false;
		alive = true;

        StartCoroutine(invicibilityMode(2f));
	}
}

/*
 * Moves a platform back and forth between two computed points, or along a list of waypoints, and
 * carries objects on the passenger layer that it touches. Start converts the settings into
 * world-space waypoints. Each frame, Update works out the platform's displacement, raycasts from
 * its edges to find passengers and how far to push them, moves the passengers that must go first,
 * translates the platform, and then moves the riders. Passengers are moved through their
 * Controller2D, which is cached per transform.
 */
using System.Collections.Generic;
using UnityEngine;

public class PlatformController : RaycastController {
    /// <summary>
    /// One object to move this frame: v is its displacement, standingOnPlatform is passed on to
    /// Controller2D.Move, and moveBeforePlatform picks which of the two MovePassengers passes moves
    /// it.
    /// </summary>
    struct Passenger {
        public Transform transform;
        public Vector3 v;
        public bool standingOnPlatform;
        public bool moveBeforePlatform;

        public Passenger(Transform _transform, Vector3 _v, bool _standing, bool _moveBefore) {
            transform = _transform;
            v = _v;
            standingOnPlatform = _standing;
            moveBeforePlatform = _moveBefore;
        }
    }

    public enum movingOption { movingVertical, movingHorizontal, movingWaypoint }

    public movingOption movingType;
    [Header("Platform options")]
    [Range(0f, 10f)]
    public float platformSpeed = 2;

    [Range(0f, 10f)]
    public float waitTimeOnWaypoint = 0;

    /// <summary>
    /// In Start, startDirectionLeftOrUp takes priority over this flag.
    /// </summary>
    public bool offsetFromStartPosition = true;
    public bool startDirectionLeftOrUp = false;

    /// <summary>
    /// This is half the travel distance. For example, a horizontal platform with 2 and
    /// offsetFromStartPosition set runs from its start to 4 units right.
    /// </summary>
    [Range(-25f, 25f)]
    public float limitMovement = 2;

    /// <summary>
    /// 0 gives linear motion, and larger values slow the motion more near each waypoint (see Ease).
    /// </summary>
    [Range(0f, 10f)]
    public float easingModifier = 0;

    public LayerMask passengerMask;

    [Header("Waypoint system")]
    public Vector3[] wayPoints;
    public bool cyclic;
    /// <summary>
    /// currentWaypoint is the index where the current segment begins, and percentToNextWaypoint is
    /// the progress along it, from 0 to 1.
    /// </summary>
    int currentWaypoint;
    float percentToNextWaypoint;
    Vector3[] globalWaypoints;

    /// <summary>
    /// This list is rebuilt every frame by CalculatePassengerMovement.
    /// </summary>
    List<Passenger> passengers;
    /// <summary>
    /// Entries are added the first time a transform is seen and are never removed.
    /// </summary>
    Dictionary<Transform, Controller2D> passengerDict = new Dictionary<Transform, Controller2D>();

    /// <summary>
    /// The platform stays still until Time.time reaches this value.
    /// </summary>
    float nextMoveTime;
    Vector3 startPosition;

    public override void Start() {
        base.Start();
        startPosition = transform.position;

        // The waypoints are fixed in world space once, so the platform's own motion does not carry
        // them along.
        if (movingType == movingOption.movingWaypoint) {
            globalWaypoints = new Vector3[wayPoints.Length];
            for (int i = 0; i < wayPoints.Length; i++) {
                globalWaypoints[i] = wayPoints[i] + transform.position;
            }
        } else {
            globalWaypoints = new Vector3[2];
            Vector3 direction;

            if (movingType == movingOption.movingHorizontal) {
                direction = new Vector3(limitMovement, 0);
            } else direction = new Vector3(0, limitMovement);

            // For example, starting at x=0 with limit 2: the points are 2 then -2, so with a
            // positive limit the platform travels left or down.
            if (startDirectionLeftOrUp) {
                globalWaypoints[0] = transform.position + direction;
                globalWaypoints[1] = transform.position - direction;
            } else {
                // With a vertical limit of 2 and a start at y=1, this gives 1 to 5, and the
                // centred case below gives -1 to 3.
                if (offsetFromStartPosition) {
                    globalWaypoints[0] = transform.position;
                    globalWaypoints[1] = transform.position + direction * 2;
                } else {
                    globalWaypoints[0] = transform.position - direction;
                    globalWaypoints[1] = transform.position + direction;
                }
            }
        }

        currentWaypoint = 0;
    }

    void Update() {
        if (Time.timeScale == 0)
            return;

        // The ray origins are refreshed because the platform moved last frame.
        UpdateRaycastOrigins();

        Vector3 velocity;

        // With an empty waypoint array the velocity is zero, so no passenger rays are cast.
        if (globalWaypoints.Length > 0)
            velocity = CalculatePlatformMovement();
        else
            velocity = Vector3.zero;
        CalculatePassengerMovement(velocity);

        // Objects pushed by a rising or sideways-moving platform move first, so the platform never
        // moves into them. Riders on a falling or sideways platform move after it, so they follow
        // it.
        MovePassengers(true);
        transform.Translate(velocity);
        MovePassengers(false);
    }

    void OnDrawGizmos() {
        float gizmoSize = .3f;
        if (movingType == movingOption.movingWaypoint) {
            if (wayPoints != null) {
                Gizmos.color = Color.red;
                for (int i = 0; i < wayPoints.Length; i++) {
                    // In the editor the markers follow the object. In play mode they show the
                    // cached world points.
                    Vector3 globalWayPointPos = !Application.isPlaying ? wayPoints[i] + transform.position : globalWaypoints[i];
                    Gizmos.DrawLine(globalWayPointPos - Vector3.up * gizmoSize, globalWayPointPos + Vector3.up * gizmoSize);
                    Gizmos.DrawLine(globalWayPointPos - Vector3.right * gizmoSize, globalWayPointPos + Vector3.right * gizmoSize);
                }
            }
        } else {
            Vector3 direction;
            if (movingType == movingOption.movingHorizontal)
                direction = new Vector3(limitMovement, 0);
            else
                direction = new Vector3(0, limitMovement);

            // In play mode, startPosition keeps the markers fixed while the platform moves.
            Vector3 position = !Application.isPlaying ? transform.position : startPosition;

            if (!offsetFromStartPosition) {
                Gizmos.DrawLine(position + direction - Vector3.up * gizmoSize, position + direction + Vector3.up * gizmoSize);
                Gizmos.DrawLine(position + direction - Vector3.right * gizmoSize, position + direction + Vector3.right * gizmoSize);

                Gizmos.DrawLine(position - direction - Vector3.up * gizmoSize, position - direction + Vector3.up * gizmoSize);
                Gizmos.DrawLine(position - direction - Vector3.right * gizmoSize, position - direction + Vector3.right * gizmoSize);
            } else {
                Gizmos.DrawLine(position - Vector3.up * gizmoSize, position + Vector3.up * gizmoSize);
                Gizmos.DrawLine(position - Vector3.right * gizmoSize, position + Vector3.right * gizmoSize);

                Gizmos.DrawLine(position + direction * 2 - Vector3.up * gizmoSize, position + direction * 2 + Vector3.up * gizmoSize);
                Gizmos.DrawLine(position + direction * 2 - Vector3.right * gizmoSize, position + direction * 2 + Vector3.right * gizmoSize);
            }
        }
    }

    /// <summary>
    /// A passenger's Controller2D is looked up only once and then reused from passengerDict.
    /// </summary>
    void MovePassengers(bool beforeMovePlatform) {
        if (passengers!=null)
        foreach (Passenger passenger in passengers) {
            if (!passengerDict.ContainsKey(passenger.transform))
                passengerDict.Add(passenger.transform, passenger.transform.GetComponent<Controller2D>());
            if (passenger.moveBeforePlatform == beforeMovePlatform) {
                passengerDict[passenger.transform].Move(passenger.v, passenger.standingOnPlatform, false);
            }
        }
    }

    void CalculatePassengerMovement(Vector3 v) {
        // Each transform gets at most one Passenger per frame. The first pass that hits it
        // decides, in this order: vertical push, horizontal push, riding on top.
        HashSet<Transform> movedPassengers = new HashSet<Transform>();
        passengers = new List<Passenger>();

        // Mathf.Sign returns 1 for 0, which is why the rider check tests v.y == 0 separately.
        float directionX = Mathf.Sign(v.x);
        float directionY = Mathf.Sign(v.y);

        // Vertically moving play form
        if (v.y != 0) {
            // The ray reaches this frame's travel plus skinWidth, and skinWidth is taken off the
            // hit distance again below.
            float rayLength = Mathf.Abs(v.y) + skinWidth;

            for (int i = 0; i < verticalRayCount; i++) {
                Vector2 rayOrigin = (directionY == -1) ? raycastOrigins.bottomLeft : raycastOrigins.topLeft;
                rayOrigin += Vector2.right * (verticalRaySpacing * i);
                RaycastHit2D hit = Physics2D.Raycast(rayOrigin, Vector2.up * directionY, rayLength, passengerMask);

                if (hit) {
                    if (!movedPassengers.Contains(hit.transform)) {
                        movedPassengers.Add(hit.transform);
                        // Only objects above a rising platform are carried sideways. Objects under
                        // a falling one are pushed straight down.
                        float pushX = (directionY == 1) ? v.x : 0;
                        // With v.y=0.1, hit distance 0.05 and skinWidth 0.015, the gap is 0.035
                        // and pushY is 0.065, which leaves the object flush with the platform
                        // after it moves 0.1.
                        float pushY = v.y - (hit.distance - skinWidth) * directionY;

                        passengers.Add(new Passenger(hit.transform, new Vector3(pushX, pushY), directionY == 1, true));
                    }
                }
            }
        }

        // Horizontally moving platform
        if (v.x != 0) {
            float rayLength = Mathf.Abs(v.x) + skinWidth;

            for (int i = 0; i < horizontalRayCount; i++) {
                Vector2 rayOrigin = (directionX == -1) ? raycastOrigins.bottomLeft : raycastOrigins.bottomRight;
                rayOrigin += Vector2.up * (horizontalRaySpacing * i);
                RaycastHit2D hit = Physics2D.Raycast(rayOrigin, Vector2.right * directionX, rayLength, passengerMask);

                if (hit) {
                    if (!movedPassengers.Contains(hit.transform)) {
                        movedPassengers.Add(hit.transform);
                        // With v.x=0.2, hit distance 0.115 and skinWidth 0.015, the gap is 0.1, so
                        // the object is pushed 0.1 to stay at the platform's edge.
                        float pushX = v.x - (hit.distance - skinWidth) * directionX;
                        float pushY = -skinWidth;

                        passengers.Add(new Passenger(hit.transform, new Vector3(pushX, pushY), false, true));
                    }
                }
            }
        }

        // Passenger on top of a horizontally or downward movinig platfrom
        if (directionY == -1 || (v.y == 0 && v.x != 0)) {
            // Short upward rays from the top edge find objects resting on a platform that falls or
            // moves only sideways. They move by the full v after the platform. A rising platform's
            // riders are handled by the first pass.
            float rayLength = 0.03f;

            for (int i = 0; i < verticalRayCount; i++) {
                Vector2 rayOrigin = raycastOrigins.topLeft + Vector2.right * (verticalRaySpacing * i);
                RaycastHit2D hit = Physics2D.Raycast(rayOrigin, Vector2.up, rayLength, passengerMask);

                if (hit) {
                    if (!movedPassengers.Contains(hit.transform)) {
                        movedPassengers.Add(hit.transform);
                        float pushX = v.x;
                        float pushY = v.y;

                        passengers.Add(new Passenger(hit.transform, new Vector3(pushX, pushY), true, false));
                    }
                }
            }
        }
    }

    float Ease(float x) {
        // The result goes from 0 to 1 and gives 0.5 at 0.5. A modifier of 0 leaves x unchanged,
        // and a modifier of 1 with x=0.25 gives 0.0625/(0.0625+0.5625)=0.1.
        float a = easingModifier + 1;
        return Mathf.Pow(x, a) / (Mathf.Pow(x, a) + Mathf.Pow(1 - x, a));
    }

    Vector3 CalculatePlatformMovement() {
        if (Time.time < nextMoveTime) {
            return Vector3.zero;
        }

        // The modulo wraps a cyclic path from the last waypoint back to the first.
        currentWaypoint %= globalWaypoints.Length;
        int toWaypointIndex = (currentWaypoint + 1) % globalWaypoints.Length;
        float distanceToWaypoint = Vector3.Distance(globalWaypoints[currentWaypoint], globalWaypoints[toWaypointIndex]);
        // Progress grows by speed/distance per second. For example, speed 2 over a distance of 4
        // takes 2 seconds. A zero distance with positive speed clamps to 1 and finishes the
        // segment at once.
        percentToNextWaypoint += Time.deltaTime * platformSpeed / distanceToWaypoint;
        percentToNextWaypoint = Mathf.Clamp01(percentToNextWaypoint);
        float easedPercentToNextWaypoint = Ease(percentToNextWaypoint);

        Vector3 newPos = Vector3.Lerp(globalWaypoints[currentWaypoint], globalWaypoints[toWaypointIndex], easedPercentToNextWaypoint);

        if (percentToNextWaypoint >= 1) {
            percentToNextWaypoint = 0;
            currentWaypoint++;

            // A non-cyclic path reverses when it reaches the last point and starts again from
            // index 0, so it goes back and forth. With 2 points this happens after every segment,
            // and with 3 points after every second segment.
            if (!cyclic) {
                if (currentWaypoint >= globalWaypoints.Length - 1) {
                    currentWaypoint = 0;
                    System.Array.Reverse(globalWaypoints);
                }
            }
            nextMoveTime = Time.time + waitTimeOnWaypoint;
        }

        // The result is a displacement from the current position, so the platform lands exactly on
        // the interpolated point. If it starts away from waypoint 0, its first moving frame closes
        // that gap.
        return newPos - transform.position;
    }
}

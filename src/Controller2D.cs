/*
 * Moves a box-shaped body by a requested amount. The horizontal part is clipped first and then the
 * vertical part, each with rays cast from just inside the collider, and the body is translated by
 * what remains. Ray counts, spacing and origins come from RaycastController, so Start must have
 * run before Move. The collision flags are rebuilt on every Move and describe only the latest one.
 */
using UnityEngine;

/// <summary>
/// Moves a body by an amount, stopping it at the solid colliders of collisionMask. Triggers (water) are
/// passed through.
/// </summary>
public class Controller2D : RaycastController {
    public struct CollisionInfo {
        public bool above, below;
        public bool left, right;
        public string colliderTag;      // Tag of the collider hit sideways
        public bool fullRightHit;       // Every sideways ray hit, so the wall is as high as the body
        public Vector2 slopeNormal;
        public bool slidingDownMaxSlope;

        public void Reset() {
            above = below = false;
            left = right = false;
            colliderTag = "";
            fullRightHit = false;
            slopeNormal = Vector2.up;
            slidingDownMaxSlope = false;
        }
    }

    public LayerMask collisionMask;
    public float maxSlopeAngle = 80;

    public CollisionInfo collisions;

    public void Move(Vector3 moveAmount, bool standingOnPlatform, bool isOnLadder) {
        UpdateRaycastOrigins();
        collisions.Reset();

        HorizontalCollisions(ref moveAmount);
        // Horizontal rays are cast even when x is zero: Mathf.Sign(0) is 1, so they probe a skin
        // width to the right. Vertical rays are skipped at zero y, which leaves below false unless
        // the platform or ladder check sets it.
        if (moveAmount.y != 0)
            VerticalCollisions(ref moveAmount);

        transform.Translate(moveAmount);

        // A platform under the body, or a ladder, holds it like ground.
        if (standingOnPlatform || isOnLadder)
            collisions.below = true;
    }

    /// <summary>
    /// Returns the first non-trigger hit from RaycastAll; the empty hit returned otherwise tests
    /// false.
    /// </summary>
    RaycastHit2D SolidHit(Vector2 origin, Vector2 direction, float length) {
        foreach (RaycastHit2D hit in Physics2D.RaycastAll(origin, direction, length, collisionMask))
            if (!hit.collider.isTrigger)
                return hit;
        return new RaycastHit2D();
    }

    void HorizontalCollisions(ref Vector3 moveAmount) {
        float directionX = Mathf.Sign(moveAmount.x);
        float rayLength = Mathf.Abs(moveAmount.x) + skinWidth;
        int hits = 0;

        for (int i = 0; i < horizontalRayCount; i++) {
            Vector2 rayOrigin = (directionX == -1) ? raycastOrigins.bottomLeft : raycastOrigins.bottomRight;
            rayOrigin += Vector2.up * (horizontalRaySpacing * i);
            RaycastHit2D hit = SolidHit(rayOrigin, Vector2.right * directionX, rayLength);

            // A ray that starts inside a collider (the body overlaps it) doesn't stop the body.
            if (!hit || hit.distance == 0)
                continue;

            hits++;
            // This only ever shortens the move, so across rays the nearest wall wins: moving 0.1
            // with a hit at 0.065 leaves 0.05.
            if (hit.distance - skinWidth < Mathf.Abs(moveAmount.x))
                moveAmount.x = (hit.distance - skinWidth) * directionX;
            collisions.left = directionX == -1;
            collisions.right = directionX == 1;
            collisions.colliderTag = hit.collider.tag;
        }
        // Set in either direction, so a left wall that meets all the rays counts too.
        collisions.fullRightHit = hits == horizontalRayCount;
    }

    void VerticalCollisions(ref Vector3 moveAmount) {
        float directionY = Mathf.Sign(moveAmount.y);
        float rayLength = Mathf.Abs(moveAmount.y) + skinWidth;

        for (int i = 0; i < verticalRayCount; i++) {
            Vector2 rayOrigin = (directionY == -1) ? raycastOrigins.bottomLeft : raycastOrigins.topLeft;
            // Shifted by the clipped x, so the rays start where the body will be after the
            // horizontal move.
            rayOrigin += Vector2.right * (verticalRaySpacing * i + moveAmount.x);
            RaycastHit2D hit = SolidHit(rayOrigin, Vector2.up * directionY, rayLength);

            if (!hit)
                continue;

            moveAmount.y = (hit.distance - skinWidth) * directionY;
            // Each hit shortens the later rays to its distance, so the nearest surface decides the
            // move: falling 0.5 onto ground 0.2 below gives a y of -0.185.
            rayLength = hit.distance;
            collisions.below = directionY == -1;
            collisions.above = directionY == 1;

            if (collisions.below) {
                collisions.slopeNormal = hit.normal;
                // maxSlopeAngle is in degrees, so a surface tilted more than 80 degrees from flat
                // counts as too steep.
                collisions.slidingDownMaxSlope = Vector2.Angle(hit.normal, Vector2.up) > maxSlopeAngle;
            }
        }
    }
}

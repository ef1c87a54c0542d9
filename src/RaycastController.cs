using UnityEngine;

/// <summary>
/// Base of bodies that move by casting rays from just inside the edges of their BoxCollider2D.
/// </summary>
[RequireComponent(typeof(BoxCollider2D))]
public class RaycastController : MonoBehaviour {
    public struct RaycastOrigins {
        public Vector2 topLeft;
        public Vector2 bottomLeft, bottomRight;
    }

    // Rays start this far inside the collider, so a body resting on a surface still hits it.
    public const float skinWidth = .015f;
    const float distanceBetweenRays = .25f;

    [HideInInspector]
    public int horizontalRayCount;
    [HideInInspector]
    public int verticalRayCount;
    [HideInInspector]
    public float horizontalRaySpacing;
    [HideInInspector]
    public float verticalRaySpacing;

    [HideInInspector]
    public BoxCollider2D collider;
    public RaycastOrigins raycastOrigins;

    public virtual void Awake() {
        collider = GetComponent<BoxCollider2D>();
    }

    public virtual void Start() {
        CalculateRaySpacing();
    }

    public void UpdateRaycastOrigins() {
        Bounds bounds = collider.bounds;
        bounds.Expand(skinWidth * -2);

        raycastOrigins.bottomLeft = new Vector2(bounds.min.x, bounds.min.y);
        raycastOrigins.bottomRight = new Vector2(bounds.max.x, bounds.min.y);
        raycastOrigins.topLeft = new Vector2(bounds.min.x, bounds.max.y);
    }

    /// <summary>
    /// At least two rays a side, about distanceBetweenRays apart, spread from corner to corner.
    /// </summary>
    void CalculateRaySpacing() {
        Bounds bounds = collider.bounds;
        bounds.Expand(skinWidth * -2);

        horizontalRayCount = Mathf.RoundToInt(Mathf.Max(2, bounds.size.y / distanceBetweenRays));
        verticalRayCount = Mathf.RoundToInt(Mathf.Max(2, bounds.size.x / distanceBetweenRays));

        horizontalRaySpacing = bounds.size.y / (horizontalRayCount - 1);
        verticalRaySpacing = bounds.size.x / (verticalRayCount - 1);
    }
}

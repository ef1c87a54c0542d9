/*
 * Moves the camera each frame toward the Player-tagged object plus an offset recorded in Start,
 * with x and y smoothed separately by SmoothDamp. X can be pinned to zero, and the result can be
 * clamped between two bounds. SetMinCamPosition and SetMaxCamPosition record the camera's current
 * position as those bounds.
 */
using UnityEngine;

public class CameraFollow : MonoBehaviour
{
    // Offset of camera from player (When camera is following the player)
    private Vector3 startOffset;
    private GameObject player;

    public Vector3 minCameraPos;
    public Vector3 maxCameraPos;
    public bool offsetCameraToDefaultPosition = true;

    public float smoothTimex = 0.05f;
    public float smoothTimey = 0.05f;
    private Vector3 velocity = Vector3.zero;

    public bool bounds = false;
    public bool lockX = true;

    void Start()
    {
        player = GameObject.FindGameObjectWithTag("Player");
        if (offsetCameraToDefaultPosition)
        {
            // The x and y offsets are relative to the player, but z is set to the camera's
            // absolute z. For example, a camera at (0,2,-10) and a player at (3,0,0) give an
            // offset of (-3,2,-10).
            startOffset = transform.position - player.transform.position;
            startOffset.Set(startOffset.x, startOffset.y, transform.position.z);
        }
        else
            startOffset = transform.position;
    }

    /// <summary>
    /// LateUpdate runs after all Update calls, so the player's movement this frame is already
    /// applied when the camera follows.
    /// </summary>
    void LateUpdate()
    {
        // The velocity components are passed by ref and keep SmoothDamp's state between frames, so
        // that field must not be reset each frame.
        float posX = Mathf.SmoothDamp(transform.position.x, player.transform.position.x + startOffset.x, ref velocity.x, smoothTimex);
        float posY = Mathf.SmoothDamp(transform.position.y, player.transform.position.y + startOffset.y, ref velocity.y, smoothTimey);
        
        if (lockX)
            posX = 0f;
        posY = startOffset.y;

        transform.position = new Vector3(posX, posY, transform.position.z);
        if (bounds)
        {
            // All three axes are clamped, z included. The z values of minCameraPos and
            // maxCameraPos must bracket the camera's z, or enabling bounds will move it in depth.
            transform.position = new Vector3(Mathf.Clamp(transform.position.x, minCameraPos.x, maxCameraPos.x),
            Mathf.Clamp(transform.position.y, minCameraPos.y, maxCameraPos.y),
            Mathf.Clamp(transform.position.z, minCameraPos.z, maxCameraPos.z));
        }
    }

    public void SetMinCamPosition()
    {
        minCameraPos = this.gameObject.transform.position;
    }

    public void SetMaxCamPosition()
    {
        maxCameraPos = this.gameObject.transform.position;
    }
}

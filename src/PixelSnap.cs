/*
 * Just before a camera renders this object, snaps it to the pixel grid of the asset resolution,
 * but only when that camera has a PixelPerfectCamera with retroSnap set. OnRenderObject then
 * restores the true position. Start caches the sprite so its pivot and pixels per unit can shape
 * the snap. The two callbacks share actualPosition and shouldRestorePosition, so rendering sees
 * the snapped position while game logic between frames sees the unsnapped one.
 */
using UnityEngine;
public class PixelSnap : MonoBehaviour
{
    private Sprite sprite;
    private Vector3 actualPosition;
    private bool shouldRestorePosition;

    // Use this for initialization
    private void Start()
    {
        var spriteRenderer = GetComponent<SpriteRenderer>();
        if (spriteRenderer != null)
        {
            sprite = spriteRenderer.sprite;
        }
    }

    private void OnWillRenderObject()
    {
        var camera = Camera.current;
        if (!camera)
        {
            return;
        }
        var pixelPerfectCamera = camera.GetComponent<PixelPerfectCamera>();
        var retroSnap = pixelPerfectCamera != null && pixelPerfectCamera.retroSnap;

        if (!retroSnap)
        {
            return;
        }
        shouldRestorePosition = true;
        actualPosition = transform.position;
        // This is screen pixels per world unit. For example, pixelHeight 720 with orthographicSize
        // 5 gives 72.
        var pixelsPerUnit = camera.pixelHeight / (2.0f * camera.orthographicSize);
        var cameraUnitsPerPixel = 1 / pixelsPerUnit;

        // Snapping is done relative to the camera position so the grid moves with the camera.
        var cameraPositionInPixelical = new Vector2(camera.transform.position.x, camera.transform.position.y);
        var positionInPixelical = new Vector2(actualPosition.x, actualPosition.y);

        var difference = positionInPixelical - cameraPositionInPixelical;

        var fixOffset = new Vector2(0.0f, 0.0f);
        // With an odd pixel count, the camera centre falls in the middle of a pixel, so the grid
        // is shifted by half a pixel.
        fixOffset.x = (camera.pixelWidth % 2 != 0) ? 0.5f : 0.0f;
        fixOffset.y = (camera.pixelHeight % 2 != 0) ? 0.5f : 0.0f;

        var floatingPointErrorFix = new Vector2(0.0f, 0.0f);
        var pivotPixelCompensation = new Vector2(0.0f, 0.0f);

        if(sprite != null)
        {
            // Keeps only the fractional part of the pivot. For example, a pivot of (8.5, 0)
            // becomes (0.5, 0).
            var spritePivotInPixels = sprite.pivot - new Vector2(Mathf.Floor(sprite.pivot.x), Mathf.Floor(sprite.pivot.y));
            if (retroSnap)
            {
                pivotPixelCompensation = spritePivotInPixels;
            }
            else
            {
                var scale = pixelsPerUnit / sprite.pixelsPerUnit;
                spritePivotInPixels *= scale;
                pivotPixelCompensation = spritePivotInPixels - new Vector2(Mathf.Floor(spritePivotInPixels.x), Mathf.Floor(spritePivotInPixels.y));
                floatingPointErrorFix = spritePivotInPixels - pivotPixelCompensation;
            }
        }

        if (retroSnap)
        {
            var retroPixelsPerUnit = pixelPerfectCamera.assetsPixelsPerUnit;
            var retroCameraUnitsPerPixel = 1 / retroPixelsPerUnit;
            // This is screen pixels per asset pixel. For example, 72 / 16 = 4.5, which turns the
            // half-screen-pixel offset into 0.5 / 4.5 ≈ 0.11 asset pixels.
            var scale = pixelsPerUnit / (sprite != null ? sprite.pixelsPerUnit : retroPixelsPerUnit);
            fixOffset.x = fixOffset.x / scale;
            fixOffset.y = fixOffset.y / scale;
            // Converts the offset to asset pixels, removes the offsets, rounds, adds them back and
            // converts to units. For example, at 16 ppu with zero offsets, 0.53 units is 8.48 px,
            // which rounds to 8 and gives 0.5 units.
            difference.x = (Mathf.Round(difference.x / retroCameraUnitsPerPixel - fixOffset.x - pivotPixelCompensation.x) + fixOffset.x + pivotPixelCompensation.x) * retroCameraUnitsPerPixel;
            difference.y = (Mathf.Round(difference.y / retroCameraUnitsPerPixel - fixOffset.y - pivotPixelCompensation.y) + fixOffset.y + pivotPixelCompensation.y) * retroCameraUnitsPerPixel;
        }
        else
        {
            difference.x = (Mathf.Round(difference.x / cameraUnitsPerPixel - fixOffset.x - pivotPixelCompensation.x) + fixOffset.x + pivotPixelCompensation.x + floatingPointErrorFix.x) * cameraUnitsPerPixel;
            difference.y = (Mathf.Round(difference.y / cameraUnitsPerPixel - fixOffset.y - pivotPixelCompensation.y) + fixOffset.y + pivotPixelCompensation.y + floatingPointErrorFix.y) * cameraUnitsPerPixel;
        }

        positionInPixelical = difference + cameraPositionInPixelical;

        // Z is left unchanged, so depth sorting is not affected.
        transform.position = new Vector3(positionInPixelical.x, positionInPixelical.y, actualPosition.z);
    }

    void OnRenderObject()
    {
        // The flag makes sure the position is written back only after a snap actually happened
        // this render.
        if (shouldRestorePosition)
        {
            shouldRestorePosition = false;
            transform.position = actualPosition;
        }
    }
}

using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Recognises horizontal swipes of the first touch.
/// </summary>
public class TouchGesture {
    [Serializable]
    public struct GestureSettings {
        public float minSwipeDistance;      // In pixels
        public float maxSwipeTime;          // In seconds
    }

    GestureSettings settings;

    public TouchGesture(GestureSettings _settings) {
        settings = _settings;
    }

    /// <summary>
    /// Runs as a coroutine. A touch from Began to Ended that moved further sideways than up or down, past
    /// minSwipeDistance and within maxSwipeTime, is a swipe to the left or right.
    /// </summary>
    public IEnumerator CheckHorizontalSwipes(Action onLeftSwipe, Action onRightSwipe) {
        Vector2 startPosition = Vector2.zero;
        float startTime = 0;

        while (true) {
            if (Input.touchCount > 0) {
                Touch touch = Input.GetTouch(0);
                if (touch.phase == TouchPhase.Began) {
                    startPosition = touch.position;
                    startTime = Time.time;
                } else if (touch.phase == TouchPhase.Ended) {
                    Vector2 swipe = touch.position - startPosition;
                    if (Time.time - startTime <= settings.maxSwipeTime && Mathf.Abs(swipe.x) > settings.minSwipeDistance && Mathf.Abs(swipe.x) > Mathf.Abs(swipe.y)) {
                        if (swipe.x < 0)
                            onLeftSwipe();
                        else
                            onRightSwipe();
                    }
                }
            }
            yield return null;
        }
    }
}

/*
 * Destroys the object when it goes off-screen, but only after it has been visible once.
 */
using UnityEngine;

public class DestroyWhenInvisible : MonoBehaviour {
    private bool wasSeen = false;

    public void OnBecameVisible() {
        wasSeen = true;
    }

    public void OnBecameInvisible() {
        if (wasSeen)
            Destroy(gameObject);
    }
}

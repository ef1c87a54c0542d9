using UnityEngine;

public class Scroller : MonoBehaviour
{

    private Vector3 startPosition;
    public float scrollSpeed;
    public float tileSizeZ = 1f;

    // Use this for initialization
    void Start()
    {
        startPosition = transform.position;
    }

    // Update is called once per frame
    void Update()
    {
        // Wraps the offset into 0..tileSizeZ, so the object jumps back one tile length each loop.
        float newPosition = Mathf.Repeat(Time.time * scrollSpeed, tileSizeZ);
        transform.position = startPosition + Vector3.up * newPosition;
    }
}

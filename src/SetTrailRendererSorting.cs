/*
 * Copies sortingLayerId to the TrailRenderer on the same object once at start.
 */
using UnityEngine;

public class SetTrailRendererSorting : MonoBehaviour {

	[SerializeField]
	public int sortingLayerId;

	// Use this for initialization
	void Start () {
		TrailRenderer trailR = GetComponent<TrailRenderer>();
		trailR.sortingLayerID = sortingLayerId;
	}
}

/*
 * Destroys this object once its particle system's duration has passed.
 */
using UnityEngine;

public class DestroyParticleSystemWhenFinishedPlaying : MonoBehaviour {

    void Start() {
        Destroy(gameObject, GetComponent<ParticleSystem>().duration);
    }
}

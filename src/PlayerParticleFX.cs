/*
 * While grounded, sets this object's ParticleSystem emission rate to the first found Player's
 * per-frame movement distance times ratio, and to zero in the air.
 */
using UnityEngine;

public class PlayerParticleFX : MonoBehaviour {
    Player       player;
    ParticleSystem  walkingParticles;

    GameObject      walking_dustpuff;

    public float ratio = 125;

    void Start () {
        player = GameObject.FindObjectOfType<Player>();
        walkingParticles = this.gameObject.GetComponent<ParticleSystem>();
	}

    void Update() {
        if (player.isGrounded)
            walkingParticles.SetEmissionRate(player.speed * ratio);
        else
            walkingParticles.SetEmissionRate(0);
    }
}

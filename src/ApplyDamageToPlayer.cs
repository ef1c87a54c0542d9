/*
 * Handles a 2D collision with a Player-tagged collider in one of three ways. If the player is dead
 * or invincible, the contact is ignored. If the player is not attacking, the player takes one
 * damage. If the player is attacking, this object plays its sound, hides, disables its collider,
 * spawns optional particles and destroys itself after one second.
 */
using UnityEngine;
using UnityEngine.UI;

public class ApplyDamageToPlayer : MonoBehaviour
{
    /// <summary>
    /// A prefab that is instantiated when this enemy is destroyed
    /// by an attacking player.
    /// </summary>
    public GameObject deathParticles;
    public Vector3 particleOffset = new Vector2(0, 0.5f);

    public void OnCollisionEnter2D(Collision2D collision)
    {
        if (collision.collider.CompareTag("Player"))
        {
            var player = collision.collider.GetComponent<Player>();
            if (!player.alive || player.invicibility)
            {
                // Ignoring this collider pair stops later contacts from firing this handler again
                // while the player cannot be hurt.
                Physics2D.IgnoreCollision(GetComponent<Collider2D>(), collision.collider);
                return;
            }

            if (!player.IsAttacking())
            {
                // damage the player
                player.TakeDamage(1);
                return;
            }

            var audioSource = GetComponent<AudioSource>();
            if(audioSource)
                audioSource.Play();

            var sr = GetComponent<SpriteRenderer>();
            sr.enabled = false;
            GetComponent<Collider2D>().enabled = false;

            if (deathParticles != null)
            {
                var particles = Instantiate(deathParticles, transform);
                particles.transform.position = transform.position + particleOffset;
            }
            // The one-second delay lets the sound on this object and the particles parented to it
            // play before everything is removed.
            Destroy(gameObject, 1f);
        }
    }
}

/*
 * Destroys this object when the player touches it while attacking, after playing its sound and
 * optional particles.
 */
using UnityEngine;

public class DestroyOnAttack : MonoBehaviour {
    public GameObject deathParticles;
    public Vector3 particleOffset = new Vector2(0, .5f);

    public void OnTriggerEnter2D(Collider2D collision) {
        // Touches by objects without the Player tag do nothing.
        if (!collision.CompareTag("Player")) return;

        Player player = collision.GetComponent<Player>();

        if (player.IsAttacking()) {
            AudioSource _as = GetComponent<AudioSource>();
            if (_as) _as.Play();
            // The object is hidden and its box colliders are turned off rather than destroyed at
            // once, so its sound can keep playing and it cannot be hit again.
            GetComponent<SpriteRenderer>().enabled = false;
            foreach (BoxCollider2D box in GetComponents<BoxCollider2D>()) {
                box.enabled = false;
            }

            if (deathParticles != null) {
                // The particles are children of this object, so they go away with it a second
                // later.
                GameObject particles = Instantiate(deathParticles, transform);
                particles.transform.position = transform.position + particleOffset;
            }
            Destroy(gameObject, 1f);
        }
    }
}

/// <summary>
/// Anything that can take damage, e.g. the player from an enemy.
/// </summary>
public interface IDamageable<T> {
    void TakeDamage(T damage);
}

using UnityEngine;

/// <summary>
/// A level prop that reacts when hit: by a disc, a melee or disarm swing, or an explosion (which
/// calls Interact itself). Its disguiseType is the prop a hiding player may turn into near it;
/// the values match Player.DisguiseType.
/// </summary>
public class InteractiveObstacle : MonoBehaviour
{
    public enum DisguiseType
    {
        None = 0,
        Crate = 4,
    }

    public DisguiseType disguiseType;

    // push given to Interact by a disc or a swing
    public float hitStrength = 20f;

    // optional: gets the "Interact" trigger on each hit
    public Animator animator;

    public int timesHit;

    /// <summary>Reacts to a push of force (direction and strength) in world space.</summary>
    public virtual void Interact(Vector2 force)
    {
        timesHit++;
        if (animator != null && animator.isActiveAndEnabled)
        {
            animator.SetTrigger("Interact");
        }
    }

    protected virtual void OnTriggerEnter2D(Collider2D collider)
    {
        bool isHit = collider.gameObject.layer == LayerMask.NameToLayer("Projectile")
                     || collider.CompareTag("MeleeCollider")
                     || collider.CompareTag("DisarmCollider");
        if (!isHit)
        {
            return;
        }

        Vector2 direction = transform.position - collider.transform.position;
        Interact(direction.normalized * hitStrength);
    }
}

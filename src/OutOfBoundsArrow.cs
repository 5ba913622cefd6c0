/*
 * Turns a sprite arrow toward the nearest edge of the level boundary while its object is outside
 * the bounds. Start deactivates the object, so the arrow only runs after Enable. Disable waits a
 * quarter second of real time before deactivating, and an Enable inside that window cancels the
 * deactivation through isEnabled.
 */
using System.Collections;
using UnityEngine;

public class OutOfBoundsArrow : MonoBehaviour
{
    private float turningSpeed = 10f;
    private Quaternion lastRotation;
    private bool isEnabled;

    public SpriteRenderer sprite;
    public float alpha;

    private void Start()
    {
        gameObject.SetActive(false);
    }

    private void Update()
    {
        if (!Singleton<LevelManager>.Instance.IsInBounds(transform.position))
        {
            Vector2 edge = VectorExt.ClosestPointOnBoxColliderEdge(transform.position, Singleton<LevelManager>.Instance.levelBoundary);
            // lastRotation is only updated while out of bounds, so back inside the arrow keeps its
            // last heading instead of snapping.
            lastRotation = VectorExt.RotationZFromVectorDirection(edge - (Vector2)transform.position);
        }

        transform.rotation = lastRotation;
        // alpha is applied again every frame, so writing the public field changes the sprite's
        // transparency on the next Update.
        sprite.color = sprite.color.SetAlpha(alpha);
    }

    public void Enable()
    {
        gameObject.SetActive(true);
        isEnabled = true;
        alpha = 0f;
        // Calling Update directly sets rotation and alpha at once rather than one frame later.
        Update();
    }

    public void Disable()
    {
        if (gameObject.activeSelf)
        {
            isEnabled = false;
            StartCoroutine(FadeOut());
        }
    }

    private IEnumerator FadeOut()
    {
        yield return new WaitForSecondsRealtime(0.25f);

        if (!isEnabled)
        {
            this.gameObject.SetActive(false);
        }
    }
}

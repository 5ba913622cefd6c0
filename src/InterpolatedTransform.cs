using UnityEngine;

/// <summary>
/// Keeps the local position of the last two fixed steps, which is what a smoothed view draws
/// between while frames fall between fixed steps. Forgetting them after a teleport makes the
/// object appear at once instead of sliding from where it was.
/// </summary>
public class InterpolatedTransform : MonoBehaviour
{
    // [0] the newer fixed step, [1] the one before it; local to the parent at the time
    private Vector3[] previousPositions = new Vector3[2];

    void OnEnable()
    {
        ForgetPreviousTransforms();
    }

    void FixedUpdate()
    {
        previousPositions[1] = previousPositions[0];
        previousPositions[0] = transform.localPosition;
    }

    /// <summary>
    /// Both remembered steps become the current position, so nothing is drawn in between.
    /// </summary>
    public void ForgetPreviousTransforms()
    {
        previousPositions[0] = transform.localPosition;
        previousPositions[1] = transform.localPosition;
    }

    /// <summary>
    /// Called after the transform changed parent with its world position kept: the remembered
    /// steps are moved from the old parent's space into the new one's, so they keep their place
    /// in the world. A null parent is world space.
    /// </summary>
    public void ReparentPreviousTransforms(Transform oldParent, Transform newParent)
    {
        for (int i = 0; i < previousPositions.Length; i++)
        {
            Vector3 world = (oldParent != null) ? oldParent.TransformPoint(previousPositions[i]) : previousPositions[i];
            previousPositions[i] = (newParent != null) ? newParent.InverseTransformPoint(world) : world;
        }
    }
}

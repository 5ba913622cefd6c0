/*
 * Draws a pooled line-renderer beam: ShootBeam sets a two-point line, narrows it over 0.2 seconds
 * of unscaled time, then recycles the object. It must be run as a coroutine for the narrowing to
 * happen.
 */
using System.Collections;
using UnityEngine;

public class VFXBeam : MonoBehaviour
{
    private float duration = 0.2f;
    private LineRenderer lr;
    
    void Awake()
    {
        lr = gameObject.GetComponent<LineRenderer>();
    }

    public IEnumerator ShootBeam(Vector3 startPos, Vector3 endPos, Color color)
    {
        float strength = 2f;
        lr.positionCount = 2;
        lr.startWidth = strength;
        lr.endWidth = strength;
        lr.SetPosition(0, startPos);
        lr.SetPosition(1, endPos);

        // Subtracting 1 from alpha fades the start end, so an opaque colour goes from alpha 0 at
        // startPos to alpha 1 at endPos.
        lr.startColor = color - new Color(0, 0, 0, 1);
        lr.endColor = color;

        float timer = 0;
        while (timer < duration)
        {
            timer += Time.unscaledDeltaTime;

            // Eases the width from 2 to 0.25; timer can pass duration on the last frame, so the
            // final width may go slightly below 0.25 before recycling.
            strength = Mathf.Lerp(2f, 0.25f, Easing.EaseOut(timer / duration));
            lr.startWidth = strength;
            lr.endWidth = strength;

            yield return null;
        }

        // Returns the object to its pool at the end.
        gameObject.Recycle();
    }
}

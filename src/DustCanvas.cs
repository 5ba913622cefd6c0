/*
 * Plays a flipbook by enabling one canvas from dustFrames at a time, at 20 frames per second of
 * unscaled time, and moves shakeRoot to a random offset on each step.
 */
using UnityEngine;

public class DustCanvas : MonoBehaviour
{
    public RectTransform shakeRoot;
    public Canvas[] dustFrames;

    // Frame rate of the animation
    static float timeBetweenFrames = 1f / 20f;
    private int currentFrameIndex;
    private float lastFrameTimestamp;

    void Start()
    {
        // Only the first frame starts visible; Update then moves the single enabled frame forward.
        if (dustFrames.Length > 0)
        {
            dustFrames[0].enabled = true;
        }

        for (int i = 1; i < dustFrames.Length; i++)
        {
            dustFrames[i].enabled = false;
        }
    }

    void Update()
    {
        float timeSince = Singleton<TimeKeeper>.Instance.TimeSinceUnscaled(lastFrameTimestamp);
        // Advances at most one frame per Update, so a frame rate below 20 slows the flipbook
        // rather than skipping frames.
        if (timeSince > timeBetweenFrames)
        {
            lastFrameTimestamp = Singleton<TimeKeeper>.Instance.CurrentTimeUnscaled;
            dustFrames[currentFrameIndex].enabled = false;
            currentFrameIndex++;

            // Wraps to frame 0 after the last frame, so the animation loops.
            if (currentFrameIndex >= dustFrames.Length)
            {
                currentFrameIndex = 0;
            }

            dustFrames[currentFrameIndex].enabled = true;

            // Offsets the root by a random point within a radius of 100 anchored units.
            if (shakeRoot != null)
            shakeRoot.anchoredPosition = Random.insideUnitCircle * 100;
        }
    }
}

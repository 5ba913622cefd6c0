/*
 * Plays impact particles that advance on real time even when game time is scaled or paused. Play
 * tints every particle system and restarts the timer. Update manually simulates the first system
 * and its children by real elapsed time until duration passes, then recycles the object.
 */
using UnityEngine;

public class ImpactLine : MonoBehaviour
{
	public ParticleSystem[] particles;
    public float startWidth;
    public float finishWidth;
    public float duration;
    private float timer;
    private Vector3 scale;
    private double lastTime;

    public void Play (Color startColor)
    {
        // Play must run before Update, or the first step would simulate all time since startup.
        lastTime = Time.realtimeSinceStartup;
        timer = 0.0f;
        for (int i = 0; i < particles.Length; i++) {
            var mainModule = particles[i].main;
            mainModule.startColor = startColor;
        }
    }

    private void Update ()
    {
        if (timer < duration) {
            timer += Time.unscaledDeltaTime;

            float deltaTime = Time.realtimeSinceStartup - (float)lastTime;
            particles[0].Simulate(deltaTime, withChildren: true, restart: false);
            lastTime = Time.realtimeSinceStartup;
        } else {
            gameObject.Recycle();
        }
    }
}

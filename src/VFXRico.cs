/*
 * Spawns a hit effect from three particle systems in order: blast, sparks and tracer, each scaled
 * by strength. The particles array must hold at least three entries. Update recycles the object
 * once lifetime has elapsed.
 */
using UnityEngine;

public class VFXRico : MonoBehaviour
{
    public ParticleSystem[] particles;
    
    int numParticles;
    public float lifetime;
    
    float timer;

    public void Emit(Color color, float strength)
    {
        // Resetting the timer gives a reused instance its full lifetime again.
        timer = 0f;

        Color c = color;

        // Blast
        var main = particles[0].main;
        main.startColor = c;
        
        // Sparks appear only from strength 20 and grow toward 12 particles as strength nears 90,
        // capped there by the clamp.
        if (strength >= 20)
        {
            // Sparks
            main = particles[1].main;
            main.startColor = c;

            var em = particles[1].emission;
            particles[1].Emit(Mathf.RoundToInt(Mathf.Lerp(0, 12, Easing.EaseIn(Mathf.Clamp01(strength / 90f)))));
        }

        // Tracer
        c -= new Color(0, 0, 0, 1f - Mathf.Clamp01(strength / 90f));
        // The tracer appears only from strength 90, where the alpha reduction above is zero, so it
        // uses the full colour.
        if (strength >= 90)
        {
            particles[2].gameObject.SetActive(true);
            main = particles[2].main;
            main.startColor = c;
        }
        else
        {
            particles[2].gameObject.SetActive(false);
        }

        // At strength 45 the blast alpha drops by 0.5; at 90 or more it is unchanged.
        main = particles[0].main;
        // This overrides the blast colour set above with the colour's alpha scaled by strength.
        main.startColor = color - new Color(0, 0, 0, 1f - Mathf.Clamp01(strength / 90f));
        // Play restarts the blast for this emission.
        particles[0].Play();
    }

    void Update()
    {
        if (timer < lifetime)
        {
            // Counts scaled time, so the effect lingers while the game is slowed or paused.
            timer += Time.deltaTime;
        }
        else
        {
            gameObject.Recycle();
        }
    }

}

using UnityEngine;


public class RecycleParticle:MonoBehaviour
{
  private ParticleSystem particle;
  private bool particleStarted;

  // Start is called before the first frame update
  void Start()
  {
    particle = GetComponent<ParticleSystem>();
  }

  /// <summary>
  /// Runs on every reuse from the pool, arming the check that sends the effect back once it stops.
  /// </summary>
  void OnEnable()
  {
    particleStarted = true;
  }

  void Update()
  {
    if (!particle.isPlaying) //if the particle system isn't playing
    {
      if (particleStarted) //if the particle system did play, but has stopped
      {
        // Cleared before recycling so this object returns to the pool once per enable; OnEnable
        // sets it again on reuse.
        particleStarted = false;
        gameObject.Recycle(); //appearing in the pool again
      }
    }
  }
}

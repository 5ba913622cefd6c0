/*
 * Turns particle collisions from ps into splat decals at the hit points, tinted with the system's
 * start colour.
 */
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class SplatDecalSpawner : MonoBehaviour
{
    public ParticleSystem ps;
    public List<ParticleCollisionEvent> collisionEvents = new List<ParticleCollisionEvent>();
    
    void OnParticleCollision(GameObject other) 
    {
        // Fills the shared collisionEvents list with this frame's hits against other and returns
        // how many were recorded.
        int numCollisionEvents = ps.GetCollisionEvents(other, collisionEvents);
        // Caps the work at 4 decals per colliding object per call.
        numCollisionEvents = Mathf.Min(numCollisionEvents, 4);

        var main = ps.main;

        for (int i = 0; i < numCollisionEvents; i++)
        {
            // Only impacts faster than 5 units per second leave a splat.
            if (collisionEvents[i].velocity.magnitude > 5f)
            {
                Singleton<DecalManager>.Instance.SpawnSplatDecal(null, collisionEvents[i].intersection, Quaternion.identity, main.startColor.color);
            }
        }
    }
}

/*
 * Spawns ice and splat decals from pools and tracks every spawned object in activeDecals, so they
 * can be recycled one at a time, by collider, or all at once. Setup must create the pools before
 * any spawn. Positions come in as world points and become local to the given parent before
 * spawning.
 */
using System.Collections.Generic;
using UnityEngine;

public class DecalManager : Singleton<DecalManager>
{
    /// <summary>
    /// Can hold entries whose objects were destroyed elsewhere, so every loop over it checks for
    /// null.
    /// </summary>
    public List<GameObject> activeDecals = new List<GameObject>();
    public SplatDecal splatDecal;
    public Decal iceDecal;

    public void Setup()
    {
        // 128 splat decals and 1024 ice decals are prepared.
        splatDecal.CreatePool(128);
        iceDecal.CreatePool(1024);
    }

    public Decal SpawnIceDecal(Transform parent, Vector3 position, Quaternion rotation)
    {
        if (parent != null)
        {
            // Turns the world point into a point local to the parent; with no parent it stays a
            // world point.
            position = parent.InverseTransformPoint(position);
        }

        Decal decal = iceDecal.Spawn(parent, position, rotation);
        activeDecals.Add(decal.gameObject);
        return decal;
    }

    public SplatDecal SpawnSplatDecal(Transform tf, Vector3 position, Quaternion rotation, Color color)
    {
        // Reject position if it's not grounded, to have no decals in air. Fixes a "wallopse" bug
        var col = Physics2D.OverlapPoint(position, Singleton<LevelManager>.Instance.floorLayers);
        // Callers get null when no floor collider is at the point, and must handle that.
        if (!col) return null;
        
        if (tf != null)
        {
            position = tf.InverseTransformPoint(position);
        }

        SplatDecal decal = splatDecal.Spawn(tf, position, rotation);
        decal.SetColor(color);
        activeDecals.Add(decal.gameObject);
        return decal;
    }

    public void CleanUpDecals()
    {
        for (int i = 0; i < activeDecals.Count; i++)
        {
            if (activeDecals[i] != null)
            {
                // Destroyed entries are skipped, and the list is emptied afterwards either way.
                activeDecals[i].Recycle();
            }
        }

        activeDecals.Clear();
    }

    // Remove any decals that are touching a specific collider, such as a disabled tile
    public void RemoveDecalsTouchingCollider(Collider2D col)
    {
        // Matches are collected first and removed after the loop, because removing while indexing
        // forward would skip the next element.
        List<GameObject> decalsToRemove = new List<GameObject>();
        for (int i = 0;  i < activeDecals.Count; i++)
        {
            if (activeDecals[i] == null)
            {
                Debug.LogWarning("Tried to remove destroyed decal!");
                continue;
            }
            // Only the decal's pivot position is tested, so a decal that overlaps the collider
            // with its edge but not its centre stays.
            if (col.OverlapPoint(activeDecals[i].transform.position))
            {
                activeDecals[i].Recycle();
                decalsToRemove.Add(activeDecals[i]);
            }
        }
        for (int i = 0; i < decalsToRemove.Count; i++)
        {
            activeDecals.Remove(decalsToRemove[i]);
        }
    }

    public void RecycleDecal(GameObject go)
    {
        // Objects that aren't in the tracked list are left alone, even if they are decals.
        if (go != null && activeDecals.Contains(go))
        {
            go.Recycle();
            activeDecals.Remove(go);
        }
    }
}

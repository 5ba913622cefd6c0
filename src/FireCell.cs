/*
 * Runs one burning cell. Burn registers it in GameManager's activeFires list and starts a
 * countdown that Update drains each frame. When the countdown ends, or an extinguish method is
 * called, the Extinguish coroutine stops the particles. It then moves the object to the Default
 * layer at 0.3 s. At 1.7 s it returns the object to the Fire layer, removes it from activeFires
 * and recycles it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Rewired;

public class FireCell : MonoBehaviour
{

    public float spread;

    public float lifetime;
    /// <summary>
    /// Holds the lifetime passed to Burn, while lifetime itself counts down.
    /// </summary>
    float initLifetime;
    public bool isBurning = false;

    public Actor fireOwner;

    public CircleCollider2D fireCollider;
    float colliderRadius;
    Bounds colliderBounds;

    public LayerMask collisionLayer, extinguishLayers;
    Collider2D touchingExtinguisher, touchingFloor;

    /// <summary>
    /// Reused buffer for the plant overlap query, so at most six hits are recorded per query.
    /// </summary>
    Collider2D[] touchingPlants = new Collider2D[6];

    public ParticleSystem particles;

    /// <summary>
    /// Registration happens before CheckTouching, which returns early unless isBurning is already
    /// true; moveDuration is not read here.
    /// </summary>
    public void Burn(float lifetime = 3, float moveDuration = 0, Actor fireOwner = null)
    {
        colliderRadius = fireCollider.radius;
        this.lifetime = lifetime;
        this.fireOwner = fireOwner;
        transform.position += Vector3.zero;
        this.isBurning = true;

        Singleton<GameManager>.Instance.activeFires.Add(this.gameObject);

        initLifetime = lifetime;

        CheckTouching();

    }

    void Update()
    {
        if (lifetime > 0)
        {
            lifetime -= Time.deltaTime;

            return;
        }

        else if (lifetime <= 0 && isBurning)
        {
            // The flag is cleared before the coroutine starts, so this branch runs once per burn.
            this.isBurning = false;
            StartCoroutine(Extinguish());
        }

    }

    void CheckTouching()
    {
        if (!isBurning) return;

        if (touchingFloor && touchingFloor.CompareTag("MovingFloor"))
        {
            transform.SetParent(touchingFloor.transform);
        }

        // The mask is 1 shifted by the Plant layer index, so layer 8 would give 256; the call
        // returns how many colliders it wrote into touchingPlants.
        int collisions = Physics2D.OverlapCircleNonAlloc((Vector2)transform.position, colliderRadius, touchingPlants, 1 << LayerMask.NameToLayer("Plant"));
        for (int i = 0; i < collisions; i++)
        {
        }
    }

    public void ExtinguishAfterDelay()
    {
        gameObject.layer = LayerMask.NameToLayer("Default");
        // A start value of 1.75 already passes both thresholds in Extinguish (0.3 and 1.7), so the
        // particles stop and RemoveCell runs within this call rather than after a wait.
        StartCoroutine(Extinguish(1.75f));
    }

    public void ExtinguishImmediately(bool playSteamEffect = false)
    {
        // Zeroing lifetime and clearing isBurning keeps Update from starting a second Extinguish
        // coroutine.
        this.isBurning = false;
        lifetime = 0f;
        StartCoroutine(Extinguish(0));

        if (playSteamEffect)
        {
            Singleton<CellManager>.Instance.PlaySteamPFXAt(transform.position);
        }
    }

    IEnumerator Extinguish(float extinguishTimer = 0)
    {
        particles.Stop();

        // Particles are no longer burning, so the cell layer is set to default
        while (extinguishTimer < 0.3f)
        {
            extinguishTimer += Time.deltaTime;

            yield return null;
        }

        gameObject.layer = LayerMask.NameToLayer("Default");

        while (extinguishTimer < 1.7f)
        {
            extinguishTimer += Time.deltaTime;

            yield return null;
        }

        RemoveCell();
    }

    void RemoveCell()
    {
        // The object is put back on the Fire layer before recycling, so it starts there when
        // reused.
        gameObject.layer = LayerMask.NameToLayer("Fire");
        Singleton<GameManager>.Instance.activeFires.Remove(this.gameObject);
        gameObject.Recycle();
    }

    void UpdatePaths()
    {
        // The box has a side of twice the collider radius, centred on the cell, and the rescan
        // covers that area.
        colliderBounds = new Bounds(transform.position, new Vector3(colliderRadius * 2, colliderRadius * 2, 1));
        Singleton<LevelManager>.Instance.RescanGraphArea(colliderBounds, true);
    }

}

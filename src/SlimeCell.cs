/*
 * Manages one slime patch. Init resets its visuals, randomizes mini-slime placement and sizes,
 * registers it in GameManager.activeSlimes, samples what lies beneath it and cuts overlapping
 * plants. Update grows the mini slimes over one second and counts lifetime down. At zero,
 * Extinguish shrinks the main slime, and RemoveCell unregisters and recycles it. A cell with any
 * sample point over no floor-layer collider becomes floor slime: pushed in z, moved to the Floor
 * layer, recolored and enlarged by 25%.
 */
using System;
using System.Collections;
using UnityEngine;

public class SlimeCell : MonoBehaviour
{
	private Vector2[] hazardCollisionPoints = new Vector2[5];
	private Collider2D[] touchingPlants = new Collider2D[4];
	private Collider2D[] floorColliders = new Collider2D[3];

	public float lifetime;
	public float moveDuration;
	public LayerMask collisionLayer;
	public Player slimeOwner;
	public Transform bigSlime;
	public Transform[] miniSlimes;
	public Vector3[] miniSlimeScales;
	public Color colorDefault;
	public Color colorFloor;
	public SpriteRenderer[] renderers;
	public LayerMask hazardLayers;
	private float appearTimer;
	public Vector3 initScale;
	public AnimationCurve growthCurve;

	public CircleCollider2D collider;
	public bool isActive = true;

	private float colliderRadius;
	private Bounds colliderBounds;
	private bool isFloor;

	private void Awake()
	{
		// Caches the authored radius so each Init can undo the 25% floor enlargement; without it a
		// reused cell would grow every time, for example 0.5, 0.625, 0.78.
		colliderRadius = collider.radius;
	}

    public void Init (float lifetime = 4.0f, Player slimeOwner = null)
    {
    	this.lifetime = lifetime;
        this.slimeOwner = slimeOwner;
        transform.localScale = initScale;
        bigSlime.localScale = Vector3.one;
        isFloor = false;
        collider.radius = colliderRadius;

        for (int i = 0; i < renderers.Length; i++) {
	        renderers[i].color = colorDefault;
	        renderers[i].receiveShadows = true;
	        renderers[i].shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
       	}

        // Each mini slime starts at 0.3 and grows toward a random target between 0.4 and 1.0.
        miniSlimeScales = new Vector3[miniSlimes.Length];
        float scale = UnityEngine.Random.Range(1.4f, 2.0f);
        transform.localScale = new Vector3(scale, scale, 1.0f);
        for (int i = 0; i < miniSlimes.Length; i++) {
        	miniSlimes[i].localPosition = new Vector3(UnityEngine.Random.Range(-0.3f, 0.3f), UnityEngine.Random.Range(-0.3f, 0.3f), 0.0f);
        	scale = UnityEngine.Random.Range(0.4f, 1.0f);
	        miniSlimeScales[i] = new Vector3(scale, scale, 1.0f);
	        miniSlimes[i].localScale = Vector3.one * 0.3f;
        }

        transform.position += Vector3.zero;

        // add to active list
        isActive = true;
        collider.enabled = true;
        // Registered here and removed only in RemoveCell, so every Init must end in RemoveCell.
        Singleton<GameManager>.Instance.activeSlimes.Add(gameObject);

        // hazard check
        CheckForHazardsAndFloor(transform.position);

        // cut plants
        int numColliders = Physics2D.OverlapCircleNonAlloc(transform.position, colliderRadius, touchingPlants, 1 << LayerMask.NameToLayer("Plant"));
        // At most four plants are cut, because touchingPlants holds four colliders.
        for (int i = 0; i < numColliders; i++) {
        	Plant plant = touchingPlants[i].GetComponent<Plant>();
        	if (plant != null) {
        		plant.Cut(true);
        	}
        }

        transform.Rotate(new Vector3(0.0f, 0.0f, UnityEngine.Random.Range(0.0f, 359.0f)));
        appearTimer = 0.0f;
    }

    // Update is called once per frame
    void Update ()
    {
        // Appear
        if(appearTimer < 1.0f) {
        	appearTimer += Time.deltaTime;
            for (int i = 0; i < miniSlimes.Length; i++) {
	        	// The curve is sampled at appearTimer, so growth takes one second; at 0.5 s it is
	        	// evaluated at 0.5.
	        	miniSlimes[i].localScale = Vector3.Lerp(Vector3.one * 0.3f, miniSlimeScales[i], growthCurve.Evaluate(appearTimer/1.0f));
	        }
        }

        // Decay
    	if (lifetime > 0.0f) {
        	lifetime -= Time.deltaTime;
        } else if (lifetime <= 0.0f && isActive) {
        	isActive = false;
        	StartCoroutine(Extinguish(0.0f));
        }
    }

    private void OnTriggerEnter2D (Collider2D collider)
    {
        // Only floor slime reacts to a moving floor; zeroing lifetime lets Update start
        // Extinguish.
        if (collider.CompareTag("MovingFloor") && isFloor) {
            lifetime = 0.0f;
        }
    }

    public void ExtinguishImmediately ()
    {
        collider.enabled = false;
    	// Extinguish resets its timer to zero at the start, so the 0.2 passed here does not change
    	// the timing.
    	StartCoroutine(Extinguish(0.2f));
    }

    // slime death
    private IEnumerator Extinguish (float extinguishTimer = 0.0f)
    {
        extinguishTimer = 0.0f;
        while (extinguishTimer < 0.1f) {
            extinguishTimer += Time.deltaTime;
            // Scale follows the timer over 0.2 s; at 0.1 s the easing input is 0.5.
            bigSlime.localScale = Vector3.Lerp(Vector3.one, Vector3.zero, Easing.EaseIn(extinguishTimer / 0.2f));
            yield return null;
        }

        // The collider switches off halfway through the shrink, so the cell stops colliding before
        // it fully vanishes.
        collider.enabled = false;

    	while (extinguishTimer < 0.2f) {
    		extinguishTimer += Time.deltaTime;
			bigSlime.localScale = Vector3.Lerp(Vector3.one, Vector3.zero, Easing.EaseIn(extinguishTimer / 0.2f));
			yield return null;
		}

    	RemoveCell();
    }

    // slime removal from game
    private void RemoveCell ()
    {
    	Singleton<GameManager>.Instance.activeSlimes.Remove(gameObject);
        // Detaches from any moving floor it was parented to before the object is recycled.
        transform.SetParent(null);
		gameObject.Recycle();
    }

    // this method updates the cell's status based on what is underneath it
    private void CheckForHazardsAndFloor (Vector2 position)
    {
        // sample points for hazards
        hazardCollisionPoints[0] = position;
        // Samples the centre plus four points at collider radius: up, right, down and left.
        hazardCollisionPoints[1] = position + colliderRadius * new Vector2(0, 1).normalized;
        hazardCollisionPoints[2] = position + colliderRadius * new Vector2(1, 0).normalized;
        hazardCollisionPoints[3] = position + colliderRadius * new Vector2(0, -1).normalized;
        hazardCollisionPoints[4] = position + colliderRadius * new Vector2(-1, 0).normalized;

        int openFloor = 0;  // mark cell as using default tiles as floor
        int wetFloor = 0;

        // iterate through all points
        for (int i = 0; i < hazardCollisionPoints.Length; i++) {
            // At most three floor colliders are read per point, because floorColliders holds
            // three.
            int numColliders = Physics2D.OverlapPointNonAlloc(hazardCollisionPoints[i], floorColliders, Singleton<LevelManager>.Instance.floorLayers);
            // update flags
            int numWetHits = 0; // number of hits on current point
            if (numColliders > 0) {
                for (int j = 0; j < numColliders; j++) {
                    numWetHits++;
                    if (!isFloor && floorColliders[j].CompareTag("MovingFloor")) {
                        // isFloor is still false throughout Init's scan, so each point that hits a
                        // MovingFloor reparents the cell while keeping its world position; the
                        // last such point decides the parent.
                        transform.SetParent(floorColliders[j].transform, true);   // moving parent
                        break;
                    }
                }
                if (numWetHits > 0) {
                    wetFloor++;
                }
            }
            // update flags
            if (numColliders == 0 || numWetHits == 0) {  // hit nothing? then hit open floor
                openFloor++;
            }
        }

        // One open point out of five is enough. For example, a centre on a floor collider with the
        // right edge over nothing still turns the cell into floor slime.
        if (openFloor > 0) {   // consider ourselves dry
            transform.position += new Vector3(0, 0, 0.5f);
            isFloor = true;

            gameObject.layer = LayerMask.NameToLayer("Floor");
            for (int i = 0; i < renderers.Length; i++) {
	        	renderers[i].color = colorFloor;
	        }
            transform.localScale *= 1.25f;
            // Collider and visuals grow together; for example, scale 1.6 becomes 2.0 and radius
            // 0.5 becomes 0.625.
            collider.radius *= 1.25f;
        }
    }
}

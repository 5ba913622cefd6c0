/*
 * Animates a pooled decal through scale-in, hold and scale-out phases, then returns it to
 * DecalManager. OnEnable picks a random size and roll and starts the scale-in. Update advances the
 * state machine and resets timeElapsed at each phase change. OnEnable overwrites originalScale and
 * transitionDuration, so SetLocalScale, SetScaleInDuration and Init only take effect when called
 * after enabling.
 */
using UnityEngine;

public class Decal : MonoBehaviour
{
    public AnimationCurve scaleInCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
    public AnimationCurve scaleOutCurve = AnimationCurve.Linear(0f, 1f, 1f, 0f);
	public float scaleInDuration = 1f;
	public Transform decal;
	private Vector3 originalScale;
	public float minSize;
	public float maxSize;
	public float lifetime = 20f;
    public float scaleOutDuration = 0.5f;

    private float timeElapsed;

    protected float transitionDuration;

	[SerializeField]
	private SplatState splatState = SplatState.Stopped;

	protected virtual void OnEnable()
	{
        // setup
        float size = Random.Range(minSize, maxSize);
        // Only x and y are animated; z stays at 3 throughout.
        originalScale = new Vector3(size, size, 3f);
		timeElapsed = 0f;
		splatState = SplatState.TransitionIn;
		transform.Rotate(0f, 0f, Random.Range(-90f, 90f));
        transitionDuration = scaleInDuration;

        decal.transform.localScale = new Vector3(originalScale.x * scaleInCurve.Evaluate(0f), originalScale.y * scaleInCurve.Evaluate(0f), originalScale.z);
	}

	private void Update()
	{
		switch (splatState)
		{
			case SplatState.TransitionIn:
				if (timeElapsed < transitionDuration)
				{
					timeElapsed += Time.deltaTime;
					// Curves are sampled at elapsed time divided by duration: with the default
					// linear curve and a 1 s duration, 0.5 s gives half size.
					decal.transform.localScale = new Vector3(originalScale.x * scaleInCurve.Evaluate(timeElapsed / transitionDuration), originalScale.y * scaleInCurve.Evaluate(timeElapsed / transitionDuration), originalScale.z);
				}
				else
				{
					timeElapsed = 0f;
					// interestingly enough, setting it at 1 here causes it pause for a frame before scaling out, making the transition
					// seem bigger
                   	if (lifetime > 0.0f) {
                        // A lifetime of zero or less skips Playing and leaves the decal in Stopped
                        // at full size, where Update does nothing and it is never recycled.
                        decal.transform.localScale = originalScale * scaleInCurve.Evaluate(1.0f);
                        splatState = SplatState.Playing;
                    	break;
                    } else {
    					decal.transform.localScale = originalScale * scaleInCurve.Evaluate(1f);
                        splatState = SplatState.Stopped;
                        break;
                    }
				}
				break;

			case SplatState.Playing:
				if (timeElapsed < lifetime)
				{
					timeElapsed += Time.deltaTime;
				}
				else
				{
					timeElapsed = 0f;
                    // TransitionOut reuses transitionDuration, so it is switched to the scale-out
                    // length here.
                    transitionDuration = scaleOutDuration;
                    splatState = SplatState.TransitionOut;
                    
				}
				break;

			case SplatState.TransitionOut:
				if (timeElapsed < transitionDuration)
				{
					timeElapsed += Time.deltaTime;
					decal.transform.localScale = new Vector3(originalScale.x * scaleOutCurve.Evaluate(timeElapsed / transitionDuration), originalScale.y * scaleOutCurve.Evaluate(timeElapsed / transitionDuration), originalScale.z);
				}
				else
				{
					timeElapsed = 0f;
					decal.transform.localScale = originalScale * scaleOutCurve.Evaluate(1f);
					splatState = SplatState.Stopped;
					
					// Recycling happens only after the final scale-out size has been applied.
					Singleton<DecalManager>.Instance.RecycleDecal(gameObject);

				}
				break;

            default:
                break;
		}
	}

    public void Init()
    {
        // Applies the full size directly, bypassing the scale-in curve.
        decal.transform.localScale = originalScale;
    }

    public void SetLocalScale(Vector3 size)
    {
        originalScale = size;
    }

	public void SetRotation(Quaternion rotation)
	{
		transform.rotation = rotation;
		transform.Rotate(0f, 0f, Random.Range(-30f, 30f));
	}

    public void SetScaleInDuration (float duration)
    {
        // For example, a 1 s duration becomes between 0.9 and 1.2 s.
        transitionDuration = duration * Random.Range(0.9f, 1.2f);
    }

	private enum SplatState
	{
		Stopped,
		TransitionIn,
		Playing,
		TransitionOut
	}
}

using UnityEngine;

public class SplatDecal : Decal
{
	public Renderer rend;
	public MaterialPropertyBlock block;
    public LayerMask reparentLayers;

    /// <summary>
    /// Property block sets colour per renderer without creating a new material.
    /// </summary>
    public void SetColor (Color targetColor)
    {
        if (block == null) {
			block = new MaterialPropertyBlock();
		} else {
			block.Clear();
		}

		block.SetColor("_Color", targetColor);
		rend.SetPropertyBlock(block);
    }

    protected override void OnEnable()
    {
        // at spawn-time, look for moving floors as a parent
        // to place the decal upon, or else accidentally line up badly 
        var collider = Physics2D.OverlapPoint(transform.position, reparentLayers);
        if (collider != null) {
            // Non-uniform parent scale would skew the decal, so it is disabled instead of
            // parented.
            if (collider.transform.IsUniformScale()) {
                transform.SetParent(collider.transform, true);
            } else {
                Debug.LogWarning("Decal tried to parent with an object that has non-uniform scale!");
                gameObject.SetActive(false);
            }
        }

        // Base setup runs after parenting so its random rotation applies relative to the new
        // parent.
        base.OnEnable();
        transitionDuration = transitionDuration * Random.Range(0.9f, 1.2f);
    }
}

/*
 * Scrolls the main texture of this object's own material instance by adding scrollSpeed times
 * frame time each frame.
 */
using UnityEngine;

public class ScrollingUV : MonoBehaviour
{
	[SerializeField]
	private string textureName = "_MainTex";
    public Vector2 scrollSpeed;
    Material mat;
	private Vector2 offset;

	void Awake()
    {
        mat = GetComponent<Renderer>().material;
	}

	// Update is called once per frame
	void Update()
	{
		offset += Time.deltaTime * scrollSpeed;
		mat.mainTextureOffset = offset;
	}
}

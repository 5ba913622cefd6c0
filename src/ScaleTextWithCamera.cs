/*
 * Multiplies the RectTransform's current scale by a zoom-based factor, compounding with each call.
 */
using UnityEngine;

public class ScaleTextWithCamera : MonoBehaviour
{
    public void Scale()
    {
        Vector3 scale = this.GetComponent<RectTransform>().localScale;
        this.GetComponent<RectTransform>().localScale = scale * (0.66f + 1.25f *
        (Singleton<Camera3D>.Instance.currentZoom / Singleton<Camera3D>.Instance.maximumZoom));
    }
}

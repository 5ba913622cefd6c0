/*
 * Swaps in the XRay replacement shader, matched by tag, on this camera whenever it is enabled,
 * including in the editor.
 */
using UnityEngine;

[ExecuteInEditMode]
public class XRayReplacement : MonoBehaviour
{

    public Shader XRayShader;

    void OnEnable()
    {
        GetComponent<Camera>().SetReplacementShader(XRayShader, "XRay");
    }

}

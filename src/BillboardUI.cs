using UnityEngine;

// UI elements in 3D space rotate to face camera
public class BillboardUI : MonoBehaviour
{
    public bool lookAtCamera;

    // Update is called once per frame
    void Update()
    {
        if (lookAtCamera)
        {
            // Forward points away from the camera, as the camera's own does, so the element's
            // front faces the camera and is not mirrored.
            transform.rotation = Quaternion.LookRotation(transform.position - Singleton<Camera3D>.Instance.transform.position, Vector3.up);
        }
        else
        {
            // Matching the camera's forward keeps all labels parallel instead of each turning
            // toward the camera point.
            transform.forward = Singleton<Camera3D>.Instance.transform.forward;
        }
    }
}

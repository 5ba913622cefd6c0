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
            // Up is passed as negative so the element is not mirrored when facing the camera.
            transform.LookAt(Singleton<Camera3D>.Instance.transform.position, -Vector3.up);
        }
        else
        {
            // Matching the camera's forward keeps all labels parallel instead of each turning
            // toward the camera point.
            transform.forward = Singleton<Camera3D>.Instance.transform.forward;
        }
    }
}

/*
 * Test driver that, each frame, points the wipe at an active target's screen position, or at
 * targetPos in pixels when no target is set. It holds progress at 0.95.
 */
using UnityEngine;

public class UICircleWipeTester : MonoBehaviour
{
    UICircleWipe wipe;
    public Transform target;
    public Vector2 targetPos;

    // Start is called before the first frame update
    void Start()
    {
        // Expects a UICircleWipe on the same object.
        wipe = GetComponent<UICircleWipe>();
    }

    // Update is called once per frame
    void Update()
    {
        if (target != null)
        {
            if (target.gameObject.activeSelf)
            {
                Vector2 screenPosition = ((Vector2)Singleton<Camera3D>.Instance.gameCamera.WorldToScreenPoint(target.position + wipe.wipeFocusOffset));  
                wipe.SetFocusPosition(screenPosition);
                wipe.SetProgress(0.95f);
            }
        }
        else
        {
            wipe.SetFocusPosition(targetPos);
            wipe.SetProgress(0.95f);
        }
    }
}

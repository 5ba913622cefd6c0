using UnityEngine;

public class AnimMeleeDisc : MonoBehaviour
{
    public Transform parentHand;        //the bone this object should follow

    void Update()
    {
    	transform.position = parentHand.position;
    	// Only the hand's z angle is applied; the disc keeps its own x and y angles.
    	transform.rotation = Quaternion.Euler(transform.eulerAngles.x, transform.eulerAngles.y, parentHand.eulerAngles.z);
    }
}

using UnityEngine;

public class AnimMeleeDisc : MonoBehaviour
{
    public Transform parentHand;        //the bone this object should follow

    void Update()
    {
    	transform.position = parentHand.position;
    	// The z value from the quaternion is used as an Euler angle; only the hand's z value is
    	// applied.
    	transform.rotation = Quaternion.Euler(transform.rotation.x, transform.rotation.y, parentHand.rotation.z);
    }
}

/*
 * Caches, in Start, the Player component of the assigned targetPlayer and the child objects named
 * Highlight and Count; Update is empty.
 */
using UnityEngine;

public class PowerupCounter : MonoBehaviour {

    public GameObject targetPlayer;
    private Player targetPlayerCandidate;

    public int targetNumberOfDiscs;

    private GameObject highlight;
    private GameObject count;

    private void Start ()
    {
        targetPlayerCandidate = targetPlayer.GetComponent<Player>();
        highlight = this.transform.Find("Highlight").gameObject;
        count = this.transform.Find("Count").gameObject;
    }

    private void Update ()
    {
	}
}

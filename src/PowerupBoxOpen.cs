/*
 * Each time the object is enabled, starts a coroutine that recycles it after one second of scaled
 * time.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PowerupBoxOpen : MonoBehaviour
{
    private void OnEnable()
    {
        StartCoroutine(Hide());
    }

    private IEnumerator Hide () {
        yield return new WaitForSeconds(1f);
        gameObject.Recycle();
    }
}

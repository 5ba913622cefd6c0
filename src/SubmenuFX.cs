/*
 * Starts the typing effect for every SpellerText under this object. All texts are initialized and
 * blanked first, then each starts typing on its own coroutine, with 0.125 s between starts.
 */
using System.Collections;
using UnityEngine;

public class SubmenuFX : MonoBehaviour
{
    private SpellerText[] spellerTexts;
    private IEnumerator spellerRoutine;
    private WaitForSeconds spellerStringDelay = new WaitForSeconds(.125f);

    public void StartFX()
    {
        spellerRoutine = SpellText();
        spellerTexts = GetComponentsInChildren<SpellerText>();

        StartCoroutine(spellerRoutine);
    }

    private IEnumerator SpellText()
    {
        // Every text is blanked before any starts typing; otherwise later texts would show in full
        // until their turn.
        foreach (SpellerText text in spellerTexts)
        {
            text.Init();
        }

        foreach (SpellerText text in spellerTexts)
        {
            // Each typing coroutine runs on its text's own component, so this loop only paces the
            // starts and does not wait for a text to finish.
            text.StartCoroutine(text.TypeText());
            yield return spellerStringDelay;
        }
    }
}

/*
 * Types out a Text component's starting string one character at a time. Init stores and clears the
 * text and spreads 0.25 s evenly over its characters. TypeText is a coroutine that appends one
 * character per pause.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class SpellerText : MonoBehaviour
{
    private float letterTime = 0.25f;

    private string message;
    private Text text;

    private WaitForSeconds letterPause;

    public void Init()
    {
        text = GetComponent<Text>();
        // With 10 characters, each pause is 0.025 s. Init reads the current text, so calling it
        // again after typing has begun captures only what was typed so far.
        letterPause = new WaitForSeconds(letterTime / text.text.Length);

        message = text.text;
        text.text = "";
    }

    public IEnumerator TypeText()
    {
        foreach (char letter in message.ToCharArray())
        {
            text.text += letter;
            yield return letterPause;
        }
    }
}

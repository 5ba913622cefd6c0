/*
 * Calls Application.Quit to end the running application when invoked.
 */
using UnityEngine;

public class QuitButton : MonoBehaviour
{
    public void QuitProgram()
    {
        Application.Quit();
    }
}

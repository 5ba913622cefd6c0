using UnityEngine;

//used attached to animator to trigger animator events that play sounds
public class AnimatorAudio : MonoBehaviour 
{
	public void PlaySound(string eventName)
	{
		// eventName is passed to the audio manager unchanged.
		AudioManager.Instance.PlayOneShot(eventName);
	}
}

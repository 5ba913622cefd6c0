using UnityEngine;

/// <summary>
/// Pulses a renderer's alpha between 0 and 0.5 while blinking, otherwise holds it at 0.25.
/// </summary>
public class Blink : MonoBehaviour
{
	private bool blinkOn = false;
	private float blinkTimer;
	private float blinkRate = 0.075f;
	private Renderer blinkRenderer;

	public bool isBlinking = false;
	public int fadeAmt;

    // Start is called before the first frame update
    void Start()
    {
        blinkRenderer = GetComponent<Renderer>();
    }

    // Update is called once per frame
    void Update()
    {
        if (isBlinking) {
        	// Toggles once blinkTimer passes 0.075 s, so one full on-off cycle takes about 0.15 s.
        	if (blinkTimer < blinkRate) {
        		blinkTimer += Time.deltaTime;
        		return;
        	} 

        	ToggleBlink();
        	blinkTimer = 0.0f;        	
        } else {	// set to default fade (so model is see-through even when static)
        	// Reading material creates a per-renderer instance, so only this object's alpha
        	// changes.
        	blinkRenderer.material.color = new Color(blinkRenderer.material.color.r, blinkRenderer.material.color.g, blinkRenderer.material.color.b, 0.25f);
        }
    }

    private void ToggleBlink ()
    {

        if (blinkOn) {
        	blinkOn = false;
        	blinkRenderer.material.color = new Color(blinkRenderer.material.color.r, blinkRenderer.material.color.g, blinkRenderer.material.color.b, 0.0f);
        } else {
        	blinkOn = true;
        	blinkRenderer.material.color = new Color(blinkRenderer.material.color.r, blinkRenderer.material.color.g, blinkRenderer.material.color.b, 0.5f);
        }
    }

    // adjust scale based on key amounts
    public void SetScale (int complete, int total)
    {
        float xScale = (float)complete / (float)total * 0.66f;
        transform.localScale = new Vector3(xScale, 0.66f, 0.66f);
    }

    public void ResetScale ()
    {
        transform.localScale = new Vector3(0.66f, 0.66f, 0.66f);
    }
}

/*
 * Each frame, counts the players whose position, multiplied by 1.33, is outside the level bounds.
 * It sets a target alpha of 0.6 if any are, or 0.2 otherwise, and eases the border material's
 * alpha toward that target.
 */
using UnityEngine;

public class Border : MonoBehaviour
{
	private float targetAlpha = 0.07f;
	private float currentAlpha = 0.07f;
	private Renderer borderRenderer;
	private int playersNearBorder;

    // Start is called before the first frame update
    void Start()
    {
        borderRenderer = GetComponent<Renderer>();
    }

    // Update is called once per frame
    void Update()
    {
        playersNearBorder = 0;

        for (int i = 0; i < Singleton<GameManager>.Instance.players.Count; i++) {
        	// Multiplying by 1.33 scales the point away from the world origin, so the test uses a
        	// point farther out than the player.
        	if (!Singleton<LevelManager>.Instance.IsInBounds(Singleton<GameManager>.Instance.players[i].transform.position * 1.33f)) {
        		playersNearBorder += 1;
        	}
        }

        if (playersNearBorder > 0) {
            targetAlpha = 0.6f;
        } else {
            targetAlpha = 0.2f;
        }

        if (currentAlpha != targetAlpha) {
            // At 60 fps the factor is about 0.083, so each frame closes roughly 8% of the gap to
            // the target.
            currentAlpha = Mathf.Lerp (currentAlpha, targetAlpha, 5.0f * Time.deltaTime);
            borderRenderer.material.SetAlpha(currentAlpha);
        }
    }
}

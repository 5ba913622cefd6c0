/*
 * Shows a player's remaining seek attempts in a UI bar kept 100 units above the player's projected
 * position. Awake caches the parent rect. Init stores the player, builds a background color from
 * the character color and deactivates the bar until ShowSeekAttemptBar activates it. Update
 * flashes the background toward light red on a 0.5 s loop while exactly one attempt remains.
 * LateUpdate moves the bar and refreshes its number. Show, Hide and Pulse each set their own
 * animator trigger and reset the other two, so a leftover trigger cannot fire later.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class SeekAttemptBar : MonoBehaviour
{
    public Player player;
    public TextMeshProUGUI text;
    public Animator anim;
    public Image background;
    private Color backgroundColor;
    private Color flashColor = new Color(1f, 0.5f, 0.5f);
    public AnimationCurve flashCurve;
    private float flashTimer;
    private const float flashDur = 0.5f;

    private RectTransform parentRect;

    private void Awake()
    {
        parentRect = transform.parent.GetComponent<RectTransform>();
    }

    public void Init(Player player)
    {
        this.player = player;
        background = this.GetComponent<Image>();

        transform.GetComponent<RectTransform>().localScale = Vector3.one;

        HSBColor hsb = HSBColor.FromColor(player.character.Color);
        hsb.a = 0.9f;
        // For example, a character color with brightness 1 gets brightness 0.7, while a color
        // already at 0.5 keeps its value.
        hsb.b = Mathf.Min(hsb.b, 0.7f); // make sure brightness is sufficiently low so colors show as expected
        backgroundColor = hsb.ToColor();

        gameObject.SetActive(false);
    }

    private void Update()
    {
        if (player != null && player.seekAttemptsRemaining == 1)
        {
            // The modulo wraps the timer, so flashCurve is sampled from 0 to 1 in every
            // half-second cycle.
            flashTimer = (flashTimer + Time.deltaTime) % flashDur;
            background.color = Color.Lerp(backgroundColor, flashColor, flashCurve.Evaluate(flashTimer / flashDur));
        }
        else
        {
            background.color = backgroundColor;
        }
    }

    private void LateUpdate()
    {
        // LateUpdate runs after every Update of the frame, so the bar uses the player's position
        // from this frame.
        FollowPlayer();
    }

    private void FollowPlayer()
    {
        if (player != null)
        {
            Vector2 screenPosition = Singleton<Camera3D>.Instance.gameCamera.WorldToScreenPoint(player.transform.position);

            Vector2 localPosition;

            RectTransformUtility.ScreenPointToLocalPointInRectangle(parentRect, screenPosition, Singleton<Camera3D>.Instance.gameCamera, out localPosition);

            //now you can set the position of the ui element
            transform.localPosition = localPosition + new Vector2(0, 100);

            text.text = player.seekAttemptsRemaining.ToString();
        }
    }

    public void ShowSeekAttemptBar()
    {
        gameObject.SetActive(true);

        // Positions the bar immediately so it does not appear for a frame at its old place.
        FollowPlayer();

        anim.ResetTrigger("Hide");
        anim.SetTrigger("Show");
        anim.ResetTrigger("Pulse");
    }

    public void HideSeekAttemptBar()
    {
        anim.ResetTrigger("Show");
        anim.SetTrigger("Hide");
        anim.ResetTrigger("Pulse");
    }

    public void PulseSeekBar()
    {
        anim.ResetTrigger("Show");
        anim.ResetTrigger("Hide");
        anim.SetTrigger("Pulse");
    }
}

using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A small tag naming a player ("Player 1", or "Bot"), in the player's colour; it can bob up and
/// down to show the player is still choosing.
/// </summary>
public class UIPlayerIcon : MonoBehaviour
{
    public Image background;
    public TextMeshProUGUI label;

    /// <summary>
    /// The child that bobs while bouncing (the icon itself when left empty).
    /// </summary>
    public RectTransform bounceTarget;
    public float bounceHeight = 6f;
    public float bouncesPerSecond = 2f;

    public int playerID;
    public bool isActive;

    private bool isBouncing;
    private float bounceTime;
    private Vector2 bounceRestPosition;

    public void SetPlayer(int playerID, PlayerType playerType)
    {
        this.playerID = playerID;
        if (label != null)
        {
            // Player numbers are shown one-based.
            label.text = playerType == PlayerType.Bot ? LocalizationManager.GetTranslation("ui_bot") : LocalizationManager.GetTranslation("ui_player_prefix") + (playerID + 1);
        }
    }

    public void SetColor(Color color)
    {
        Image image = background != null ? background : GetComponent<Image>();
        if (image != null)
        {
            image.color = color;
        }
    }

    public void SetActive(bool active)
    {
        if (!active)
        {
            StopBouncing();
        }
        isActive = active;
        gameObject.SetActive(active);
    }

    public void SetAnchoredPosition(Vector2 anchoredPosition)
    {
        RectTransform rectTransform = GetComponent<RectTransform>();
        rectTransform.anchoredPosition = anchoredPosition;
        if (isBouncing && GetBounceTarget() == rectTransform)
        {
            // Bouncing the icon itself: the bob goes on around the new place.
            bounceRestPosition = anchoredPosition;
        }
    }

    public void StartBouncing()
    {
        if (isBouncing)
        {
            return;
        }
        RectTransform target = GetBounceTarget();
        bounceRestPosition = target.anchoredPosition;
        bounceTime = 0f;
        isBouncing = true;
    }

    public void StopBouncing()
    {
        if (!isBouncing)
        {
            return;
        }
        isBouncing = false;
        GetBounceTarget().anchoredPosition = bounceRestPosition;
    }

    private RectTransform GetBounceTarget()
    {
        return bounceTarget != null ? bounceTarget : GetComponent<RectTransform>();
    }

    void Update()
    {
        if (!isBouncing)
        {
            return;
        }
        // Real time, so the menus bounce even while the game's time is stopped.
        bounceTime += Time.unscaledDeltaTime;
        float height = Mathf.Abs(Mathf.Sin(bounceTime * bouncesPerSecond * Mathf.PI)) * bounceHeight;
        GetBounceTarget().anchoredPosition = bounceRestPosition + new Vector2(0f, height);
    }
}

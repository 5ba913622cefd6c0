/*
 * Places a UI arrow at the canvas border that points toward a Player whose position is outside the
 * game camera's view. AssignTarget must run first: it caches this object's Image and the
 * RectTransforms of the arrow and its parent canvas, tints the arrow with the character color and
 * hides it. Each Update hides the arrow when the game is not Playing, when the target is on screen
 * or when it is dead. Otherwise Update clamps the arrow to the screen border, turns it toward the
 * target and sets its opacity from how far off screen the target is.
 */
using UnityEngine;
using UnityEngine.UI;

public class OffscreenPointer : MonoBehaviour
{
    /// <summary>
    /// Added to the target's position before every projection, so all on-screen tests use a point
    /// one unit toward negative z from the player.
    /// </summary>
    private Vector3 targetZOffset = new Vector3(0f, 0f, -1f);
    public Player pointerTarget;

    private Vector2 targetViewportPos;

    private Vector3 targetScreenPos;

    private Vector2 pointerCanvasPos;
    private Vector3 pointerScreenPos;
    private Vector2 directionToTarget;

    private Image pointerImage;

    private RectTransform canvasRect;

    private RectTransform rt;

    public void AssignTarget(Player target)
    {
        pointerTarget = target;
        pointerImage = GetComponent<Image>();
        pointerImage.color = target.character.Color;

        canvasRect = transform.parent.GetComponent<RectTransform>();
        rt = transform.GetComponent<RectTransform>();

        pointerImage.enabled = false;
    }

    private void Update()
    {
        if (Singleton<GameManager>.Instance.gameState != GameManager.GameState.Playing)
        {
            pointerImage.enabled = false;
            return;
        }

        if (pointerTarget != null)
        {
            targetViewportPos = Singleton<Camera3D>.Instance.gameCamera.WorldToViewportPoint(pointerTarget.transform.position + targetZOffset);

            // The comparisons are strict, so a target exactly on a viewport edge (0 or 1) counts
            // as off screen and keeps the arrow visible.
            if (targetViewportPos.x > -0.0f && targetViewportPos.x < 1.0f && targetViewportPos.y > -0.0f && targetViewportPos.y < 1.0f || pointerTarget.actorState == Actor.ActorState.Dead)
            {
                pointerImage.enabled = false;
                return;
            }

            // Keeps a 3% margin so the arrow stays fully inside the view; for example, a target at
            // viewport x = 1.4 is pinned to 0.97.
            Vector2 clampedViewportPos = new Vector2(
                Mathf.Clamp(targetViewportPos.x, 0.03f, 0.97f),
                Mathf.Clamp(targetViewportPos.y, 0.03f, 0.97f)
            );

            // Maps viewport 0..1 to coordinates centered on the canvas middle; on a canvas 1920
            // wide, x = 0.97 gives 0.97 * 1920 - 960 = 902.4.
            pointerCanvasPos = new Vector2(
                (clampedViewportPos.x * canvasRect.sizeDelta.x) - canvasRect.sizeDelta.x * 0.5f,
                (clampedViewportPos.y * canvasRect.sizeDelta.y) - canvasRect.sizeDelta.y * 0.5f
            );

            rt.anchoredPosition = pointerCanvasPos;

            targetScreenPos = Singleton<Camera3D>.Instance.gameCamera.WorldToScreenPoint(pointerTarget.transform.position + targetZOffset);
            // Projects the arrow's own world position with the same camera, so the direction below
            // is measured in screen pixels; the Vector2 cast drops z.
            pointerScreenPos = Singleton<Camera3D>.Instance.gameCamera.WorldToScreenPoint(transform.position);

            directionToTarget = (Vector2)(targetScreenPos - pointerScreenPos).normalized;

            Vector2 distOutsideScreen = Vector2.zero;
            if (targetScreenPos.x > Singleton<Camera3D>.Instance.gameCamera.pixelWidth)
            {
                distOutsideScreen.x = targetScreenPos.x - Singleton<Camera3D>.Instance.gameCamera.pixelWidth;
            }
            else if (targetScreenPos.x < 0)
            {
                distOutsideScreen.x = targetScreenPos.x;
            }
            if (targetScreenPos.y > Singleton<Camera3D>.Instance.gameCamera.pixelHeight)
            {
                distOutsideScreen.y = targetScreenPos.y - Singleton<Camera3D>.Instance.gameCamera.pixelHeight;
            }
            else if (targetScreenPos.y < 0)
            {
                distOutsideScreen.y = targetScreenPos.y;
            }

            // Opacity grows with the pixel distance beyond the screen edge; both axes count
            // through the magnitude. For example, 10 pixels out gives alpha 0.7, and about 14.3
            // pixels gives full opacity.
            pointerImage.color = new Color(pointerImage.color.r, pointerImage.color.g, pointerImage.color.b, distOutsideScreen.magnitude * 0.07f);

            // Atan2 gives zero rotation when the target lies straight to the right of the arrow on
            // screen, and 90 degrees when it lies straight above.
            transform.localRotation = Quaternion.Euler(0, 0, (Mathf.Atan2(directionToTarget.y, directionToTarget.x) * Mathf.Rad2Deg));

            pointerImage.enabled = true;
        }
    }
}

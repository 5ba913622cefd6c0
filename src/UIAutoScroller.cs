/*
 * Keeps the selected control of a vertical ScrollRect in view by easing the scroll position each
 * frame. Awake fills selectables with the Selectables under the scroll content. While enabled, the
 * component listens to UIManager.OnSelectionChanged and stores the RectTransform to track,
 * preferring an ancestor that is a direct child of the content. Update jumps to the top on the
 * first frame after enabling, then ScrollToSelected compares the item with a padded window and
 * lerps the scroll toward it. ScrollToSelected also fades a bottom soft-edge overlay when the
 * content is taller than the viewport.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using DG.Tweening;

[RequireComponent(typeof(ScrollRect))]
public class UIAutoScroller : MonoBehaviour
{
    protected ScrollRect scrollRect;
    protected RectTransform scrollRectRT;
    [SerializeField]
    protected List<Selectable> selectables;
    [SerializeField]
    protected RectTransform selectedRT;
    [SerializeField]
    private float scrollSpeed = 5f;
    [SerializeField]
    private float scrollPaddingTop = 200f;
    [SerializeField]
    private float scrollPaddingBottom = 100f;

    public CanvasGroup softEdgeBottom;

    private bool wasJustEnabled;

    protected virtual void Awake()
    {
        scrollRect = GetComponent<ScrollRect>();
        if (scrollRect != null)
        {
            // This overload of GetComponentsInChildren replaces the list contents and collects
            // only active components, so Selectables added or activated later are ignored by
            // HandleOnSelectionChanged.
            scrollRect.content.GetComponentsInChildren(selectables);
        }

        scrollRectRT = scrollRect.GetComponent<RectTransform>();
    }

    protected virtual void Update()
    {
        if (selectables == null || selectables.Count == 0)
        {
            return;
        }

        if (wasJustEnabled)
        {
            // A normalized position of 1 is the top of the content.
            scrollRect.verticalNormalizedPosition = 1;
            wasJustEnabled = false;
        }

        ScrollToSelected();
    }

    private void ScrollToSelected()
    {
        if (selectedRT == null)
        {
            return;
        }

        float oldScrollAmount = scrollRect.verticalNormalizedPosition;
        float desiredScrollAmount = 0;
        Vector3 selectedRectDiff = scrollRectRT.localPosition - selectedRT.localPosition;
        float scrollableHeight = scrollRect.content.rect.height - scrollRectRT.rect.height;
        float desiredScrolledPosition = scrollRect.content.rect.height - selectedRectDiff.y;
        float currentScrollAmount = scrollRect.verticalNormalizedPosition * scrollableHeight;
        // For example, with current scroll 300, item height 50, viewport height 400 and top
        // padding 200, the min bound is 300 - 25 + 400 - 200 = 475 and the max bound is 300 + 25 +
        // 100 = 425.
        float normalisedScrollMin = currentScrollAmount - selectedRT.rect.height / 2f + scrollRectRT.rect.height - scrollPaddingTop;
        float normalisedScrollMax = currentScrollAmount + selectedRT.rect.height / 2f + scrollPaddingBottom;

        if (desiredScrolledPosition > normalisedScrollMin)
        {
            // The amount beyond the bound is added to the current scroll and normalized. For
            // example, desired 500 against min 475 with a scrollable height of 1000 gives (300 +
            // 25) / 1000 = 0.325.
            float scrollTopRemainder = desiredScrolledPosition - normalisedScrollMin;
            desiredScrollAmount = currentScrollAmount + scrollTopRemainder;
            desiredScrollAmount = desiredScrollAmount / scrollableHeight;
            // The lerp factor uses unscaled time, so scrolling is independent of timeScale. At 60
            // fps, 5 / 60 is about 0.083, so about 8% of the gap closes per frame.
            scrollRect.verticalNormalizedPosition = Mathf.Lerp(scrollRect.verticalNormalizedPosition, desiredScrollAmount, scrollSpeed * Time.unscaledDeltaTime);
        }
        else if (desiredScrolledPosition < normalisedScrollMax)
        {
            float scrollTopRemainder = desiredScrolledPosition - normalisedScrollMax;
            desiredScrollAmount = currentScrollAmount + scrollTopRemainder;
            desiredScrollAmount = desiredScrollAmount / scrollableHeight;
            scrollRect.verticalNormalizedPosition = Mathf.Lerp(scrollRect.verticalNormalizedPosition, desiredScrollAmount, scrollSpeed * Time.unscaledDeltaTime);
        }

        if (softEdgeBottom != null)
        {
            if (SoftEdgesShouldBeVisible())
            {
                // Checking for alpha exactly 0 avoids restarting the fade every frame; DOComplete
                // first finishes any running tween on the overlay.
                if (scrollRect.verticalNormalizedPosition > 0.01f && softEdgeBottom.alpha == 0f)
                {
                    softEdgeBottom.DOComplete();
                    softEdgeBottom.DOFade(1f, 0.3f);
                }
                else if (scrollRect.verticalNormalizedPosition <= 0.01f && oldScrollAmount > 0.01f)
                {
                    softEdgeBottom.DOComplete();
                    softEdgeBottom.DOFade(0f, 0.2f);
                }
            }
            else
            {
                softEdgeBottom.alpha = 0f;
            }
        }
    }

    private bool SoftEdgesShouldBeVisible()
    {
        return (scrollRect.content.rect.height > scrollRect.viewport.rect.height);
    }

    private void OnEnable()
    {
        UIManager.OnSelectionChanged += HandleOnSelectionChanged;
        wasJustEnabled = true;
    }

    private void OnDisable()
    {
        UIManager.OnSelectionChanged -= HandleOnSelectionChanged;
    }

    private void HandleOnSelectionChanged(GameObject selectedGameObject)
    {
        if (selectedGameObject != null)
        {
            Selectable selectable = selectedGameObject.GetComponent<Selectable>();
            if (selectable != null && selectables.Contains(selectable))
            {
                selectedRT = selectable.GetComponent<RectTransform>();

                Transform t = selectedGameObject.transform.parent;
                // Walks up at most four levels from the selected object's parent. A button inside
                // a row that is a direct child of the content makes the whole row the tracked
                // rect.
                for (int i = 0; i < 4; i++)
                {
                    // & evaluates both operands, and a null parent never equals the content
                    // transform, so the result matches &&.
                    if (t.parent != null & t.parent == scrollRect.content.transform)
                    {
                        selectedRT = t as RectTransform;
                        break;
                    }
                    else
                    {
                        if (t.parent != null)
                        {
                            t = t.parent;
                        }
                    }
                }
            }
            else
            {
                // A selection outside this scroller's list clears tracking, so ScrollToSelected
                // stops moving the view.
                selectedRT = null;
            }
        }
        else
        {
            selectedRT = null;
        }
    }
}

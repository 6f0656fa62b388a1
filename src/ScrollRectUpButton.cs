/*
 * Drives a scroll-to-top button that fades in once the ScrollRect content moves more than
 * visibleDelta from its origin. A click resets the content position and stops scrolling. Start
 * hides the button and attaches the listener, and Update recomputes visibility only when the
 * content's y position changes.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class ScrollRectUpButton : MonoBehaviour {

	public ScrollRect scrollRect;

	private RectTransform scrollBody;

	public float visibleDelta;
	private Button button;
	private Color alpha;
	private float lastAnchoredPosition;

	private void Start()
	{
		if (scrollRect == null)
		{
			// Without a ScrollRect, Update never runs and the button stays hidden and inert.
			enabled = false;
			button = GetComponent<Button>();
			button.interactable = false;
			button.image.color = Color.clear;
			return;
		}

		// NaN never equals a number, so the first Update always evaluates visibility.
		lastAnchoredPosition = float.NaN;

		scrollBody = scrollRect.content;

		alpha = Color.white;
		alpha.a = 0f;

		button = GetComponent<Button>();
		button.onClick.RemoveAllListeners();
		button.onClick.AddListener(() =>
		{
			scrollBody.anchoredPosition = Vector2.zero;
			scrollRect.velocity = Vector2.zero;
		});
		button.interactable = false;
		button.image.color = Color.clear;
	}
	private void Update()
	{
		if (lastAnchoredPosition.Equals(scrollBody.anchoredPosition.y))
			return;

		if (Mathf.Abs(scrollBody.anchoredPosition.y) > visibleDelta)
		{
			button.interactable = true;
			// Alpha grows linearly past the threshold: with visibleDelta 100, a y of 150 gives 0.5
			// and 200 gives 1. A zero visibleDelta shows the button fully at once.
			alpha.a = visibleDelta > 0f ? (Mathf.Abs(scrollBody.anchoredPosition.y) - visibleDelta) / visibleDelta : 1f;
			button.image.color = alpha;
		}
		else
		{
			button.interactable = false;
			button.image.color = Color.clear;
		}
		lastAnchoredPosition = scrollBody.anchoredPosition.y;
	}
}

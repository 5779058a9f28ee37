/*
 * Makes a Text wider than this RectTransform scroll back and forth: StartScrolling measures it
 * with a GUIStyle copied in Awake, widens the Text to fit and starts a per-frame coroutine;
 * StopScrolling ends it and restores wrapping, position and width.
 */
using UnityEngine;
using UnityEngine.UI;

public class TextScroller : MonoBehaviour
{
	public Text ScrolledText;
	public float ScrollSpeed = 30.0f;
	public float ScrollMinimumDuration = 2.0f;
	public float ScrollWaitTime = 0.4f;
	public float Padding = 20.0f;

	private RectTransform rectTransform;

	private GUIStyle style;

    [HideInInspector]
    public System.Collections.IEnumerator scrollingCoroutine;

	void Awake() {
		rectTransform = transform as RectTransform;
		style = new GUIStyle() {
			font = ScrolledText.font,
			fontSize = ScrolledText.fontSize,
			fontStyle = ScrolledText.fontStyle,
			alignment = ScrolledText.alignment
		};
	}

	public void StartScrolling() {
		// Estimate width of the text
		float width = style.CalcSize(new GUIContent(this.ScrolledText.text)).x;
		// Text that already fits is left static and no coroutine starts.
		if (width <= rectTransform.rect.width) {
			return;
		}

		ScrolledText.horizontalOverflow = HorizontalWrapMode.Overflow;
		ScrolledText.rectTransform.sizeDelta = new Vector2(width, ScrolledText.rectTransform.rect.height);

		float distance = width - rectTransform.rect.width;
		scrollingCoroutine = Scroll(distance);
		StartCoroutine(scrollingCoroutine);
	}

	public void StopScrolling() {
		if (scrollingCoroutine == null) {
			return;
		}

		StopCoroutine(scrollingCoroutine);
		scrollingCoroutine = null;

		ScrolledText.horizontalOverflow = HorizontalWrapMode.Wrap;		
		ScrolledText.rectTransform.anchoredPosition = new Vector2(0, 0);
		ScrolledText.rectTransform.sizeDelta = new Vector2(rectTransform.rect.width, ScrolledText.rectTransform.rect.height);
	}

	private static float SmoothStep(float edge0, float edge1, float x) {
		float t = Mathf.Clamp01((x - edge0) / (edge1 - edge0));
		return t * t * (3.0f - 2.0f * t);
	}

	System.Collections.IEnumerator Scroll(float distance) {
		float scrollTime = 0;
		// Example: distance 90 at ScrollSpeed 30 gives a 3 s sweep (above the 2 s minimum), so
		// with a 0.4 s wait each period lasts 3.4 s.
		float scrollDuration = Mathf.Max(distance / ScrollSpeed, ScrollMinimumDuration);
		float scrollPeriod = ScrollWaitTime + scrollDuration;

		while (true) {
			scrollTime += Time.deltaTime;

			// Rescale progress to scrollPeriod(i.e. 0 - distance - padding)
			float periodTime = scrollTime % scrollPeriod;
			int periodIndex = (int)(scrollTime / scrollPeriod);
			// Progress stays at 0 through the first ScrollWaitTime seconds of each period, then
			// eases to 1; 1.9 s into a period of the example, t and progress are both 0.5.
			float progress = SmoothStep(ScrollWaitTime, scrollPeriod, periodTime);

			// Calculate offset
			progress = (periodIndex % 2 == 0) ? progress : 1 - progress; 
			// Odd periods run backwards, so the text ping-pongs without a jump; offset spans
			// -Padding to distance + Padding, and in the example 0.5 × 130 − 20 gives 45.
			float offset = progress * (distance + 2 * Padding) - Padding;
			
			ScrolledText.rectTransform.anchoredPosition = new Vector2(-offset, 0);
		    yield return null;
		}
		
	}
}

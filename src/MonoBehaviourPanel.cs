/*
 * Base for UI panels, with empty navigation hooks that subclasses override and a touch shield. The
 * shield is a child Image with anchors from 0 to 1 and zero size delta, created on first use and
 * shown or hidden by ShieldTouch.
 */
using UnityEngine;
using UnityEngine.UI;

public class MonoBehaviourPanel : MonoBehaviour 
{
	GameObject shieldPanel;

	public virtual void OnForwardEnter()
	{

	}

	public virtual void OnBackEnter()
	{

	}

	public virtual void Back()
	{

	}

	private void CreateShieldPanel()
	{
		shieldPanel = new GameObject ();
		Image image = shieldPanel.AddComponent<Image> ();
		RectTransform rTransform = image.GetComponent<RectTransform> ();
		rTransform.anchorMin = Vector2.zero;
		rTransform.anchorMax = Vector2.one;
		rTransform.sizeDelta = Vector2.zero;
		BasicFunc.SetParent (shieldPanel, gameObject);
	}

	protected void ShieldTouch(bool val)
	{
		// Calling with false still creates the shield first, then hides it.
		if(shieldPanel == null)
		{
			CreateShieldPanel ();
		}

		shieldPanel.SetActive (val);
	}
}

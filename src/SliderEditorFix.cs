/*
 * Holds a slider's fill RectTransform at the anchored position and edge offsets typed into this
 * component, reapplying them every editor frame outside play mode.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
[RequireComponent(typeof(Slider))]
[System.Serializable]
public class SliderEditorFix : MonoBehaviour
{ 	
	RectTransform _fillRect;

	public float _left;
	public float _top;
	public float _right;
	public float _bottom;
	public Vector2 _anchoredPos = new Vector2();

	//-------------------------------------------------------------------
	void Awake ()
	{
		_fillRect = GetComponent<Slider>().fillRect;
	}

	//-------------------------------------------------------------------
	void Update()
	{
		// In play mode the fill rect is left to the Slider; only in edit mode are the stored
		// values forced back each frame.
		if ( !Application.isPlaying)
		{
			// Use the serialized settings, rather than those stored in the RectTransform itself

			_fillRect.anchoredPosition = _anchoredPos;
			// offsetMax takes right and top and offsetMin takes left and bottom, matching the
			// RectTransform's edge offsets.
			_fillRect.offsetMax = new Vector2(_right, _top);
			_fillRect.offsetMin = new Vector2(_left, _bottom);
		}
	}
}

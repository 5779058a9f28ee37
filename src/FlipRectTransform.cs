/*
 * Mirrors a RawImage horizontally by rewriting its UV rectangle, on Awake in both editor and play
 * mode, and again whenever FlipHorizontal is called.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
[RequireComponent(typeof(RawImage))]
public class FlipRectTransform : MonoBehaviour {

	[Header("Flip Horizontal UVs")]
	[SerializeField]
	private bool _horizontal;

	RawImage _uvToFlip;

	// Unity API
	//-------------------------------------------------------------
	void Awake()
	{
		_uvToFlip = GetComponent<RawImage>();
		FlipHorizontal(_horizontal);
	}

	public void FlipHorizontal(bool horizontal)
	{
		if (horizontal)
		{
			// A width of -1 starting at u=1 samples the texture from right to left; the other
			// branch restores the plain full rectangle.
			_uvToFlip.uvRect = new Rect( 1, 0, -1, 1);
		}
		else
		{
			_uvToFlip.uvRect = new Rect( 0, 0, 1, 1);
		}
	}
}

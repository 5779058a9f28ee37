/*
 * Colours each UI vertex by its horizontal place in the mesh bounds, blending from _leftColor at
 * the leftmost vertex to _rightColor at the rightmost; Start replaces both colours from the
 * matching ColorToolManager entry, if one exists.
 */
using UnityEngine;
using UnityEngine.UI;

///<summary>
/// Allow to add gradient horizontaly
///</summary>
[AddComponentMenu("UI/Effects/Horizontal Gradient")]
public class HorizontalGradientText : GradientText
{
	//-----------------------------------------------------
	
    public GradiantColorType gradiantColorType;
	[SerializeField] private Color32 _leftColor = Color.white;
    [SerializeField] private Color32 _rightColor = Color.black;

	//-----------------------------------------------------

	protected override void Start()
	{
		ColorObject color = ColorToolManager.Instance.RetrieveColor(gradiantColorType);
		if (color != null)
			SetColors(color);
	}

    private void SetColors(ColorObject c)
    {
        _leftColor = c.leftColor;
        _rightColor = c.rightColor;
    }

	//-----------------------------------------------------

	protected override Color32 GetVertexColorFromPosition(Vector3 vertexPosition, Rect textBounds)
	{
		// Example: in bounds from x=0 to x=200, a vertex at x=50 gets the colour a quarter of the
		// way from left to right.
		return Color32.Lerp(_leftColor, _rightColor, (vertexPosition.x - textBounds.xMin) / textBounds.width);
	}

	//-----------------------------------------------------
}

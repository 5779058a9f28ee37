/*
 * Colours each UI vertex from four corner colours: a bottom-to-top blend chosen by the vertex
 * height and a left-to-right blend chosen by its x position are mixed half and half. The four
 * colours are replaced once, in Start, when ColorToolManager has an entry matching
 * gradiantColorType.
 */
using UnityEngine;
using UnityEngine.UI;

///<summary>
/// Allow to add 4 color gradient like webpage gradient with 4 corner
///</summary>
[AddComponentMenu("UI/Effects/WTF Gradient")]
public class CornersGradientText : GradientText
{
	//-----------------------------------------------------

	public GradiantColorType gradiantColorType;

    [SerializeField] private Color32 _topColor = Color.white;
    [SerializeField] private Color32 _bottomColor = Color.black;
    [SerializeField] private Color32 _leftColor = Color.red;
    [SerializeField] private Color32 _rightColor = Color.blue;

	//-----------------------------------------------------

	protected override void Start()
	{
		ColorObject color = ColorToolManager.Instance.RetrieveColor(gradiantColorType);
		if (color != null)
			SetColors(color);
	}

    private void SetColors(ColorObject c)
    {
        _topColor = c.topColor;
        _bottomColor = c.bottomColor;
        _leftColor = c.leftColor;
        _rightColor = c.rightColor;
    }

	//-----------------------------------------------------

	protected override Color32 GetVertexColorFromPosition(Vector3 vertexPosition, Rect textBounds)
	{
		Color32 temp1 = Color32.Lerp(_bottomColor, _topColor, (vertexPosition.y - textBounds.yMin) / textBounds.height);
		Color32 temp2 = Color32.Lerp(_leftColor, _rightColor, (vertexPosition.x - textBounds.xMin) / textBounds.width);

		// Example: at the top-left vertex temp1 is _topColor and temp2 is _leftColor, so with the
		// defaults white and red the result is full red with green and blue near 127.
		return Color32.Lerp(temp1, temp2, 0.5f);
	}

	//-----------------------------------------------------
}

/*
 * Colours each UI vertex by its height within the mesh bounds, from _bottomColor at the lowest
 * vertex to _topColor at the highest; it runs in edit mode too, and Start replaces both colours
 * from the matching ColorToolManager entry when there is one.
 */
using UnityEngine;
using UnityEngine.UI;

///<summary>
/// Allow to add gradient verticaly
///</summary>
[AddComponentMenu("UI/Effects/Vertical Gradient")]
[ExecuteInEditMode]
public class VerticalGradientText : GradientText
	{
		//-----------------------------------------------------

		public GradiantColorType gradiantColorType;

        [SerializeField] private Color32 _topColor = Color.white;
        [SerializeField] private Color32 _bottomColor = Color.black;

		//-----------------------------------------------------

		protected override void Start()
		{
			// The colours are read only here, so later changes to the manager's entry do not reach
			// this component.
			ColorObject color = ColorToolManager.Instance.RetrieveColor(gradiantColorType);
			if (color != null)
				SetColors(color);
		}

        private void SetColors(ColorObject c)
        {
            _topColor = c.topColor;
            _bottomColor = c.bottomColor;
        }

		//-----------------------------------------------------

		protected override Color32 GetVertexColorFromPosition(Vector3 vertexPosition, Rect textBounds)
		{
			// 0 at the lowest vertex, 1 at the highest.
			return Color32.Lerp(_bottomColor, _topColor, (vertexPosition.y - textBounds.yMin) / textBounds.height);
		}

		//-----------------------------------------------------
	}

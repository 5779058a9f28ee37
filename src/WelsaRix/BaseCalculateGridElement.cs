using UnityEngine;
using UnityEngine.UI;

namespace WelsaRix
{
    /// <summary>
    /// Base of the grid scrollers: works out how many items of a row fit in a width.
    /// </summary>
    public class BaseCalculateGridElement : MonoBehaviour
    {
        /// <summary>
        /// Items of itemWidth that fit in width once the row's padding is taken off, with the
        /// row's spacing between them; at least one.
        /// </summary>
        protected int CalculateElementInGridHorizontal(float width, HorizontalLayoutGroup rowLayout, float itemWidth)
        {
            float spacing = rowLayout != null ? rowLayout.spacing : 0f;
            float padding = rowLayout != null ? rowLayout.padding.left + rowLayout.padding.right : 0f;
            int count = Mathf.FloorToInt((width - padding + spacing) / (itemWidth + spacing));
            return Mathf.Max(count, 1);
        }
    }
}

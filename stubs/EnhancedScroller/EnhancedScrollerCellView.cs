// Stand-in for the EnhancedScroller plug-in's cell view and delegate (EnhancedUI.EnhancedScroller):
// a plain version written for this build from how src/ calls them, not the plug-in's code.
using UnityEngine;

namespace EnhancedUI.EnhancedScroller
{
    /// <summary>What a scroller asks of the object that feeds it.</summary>
    public interface IEnhancedScrollerDelegate
    {
        int GetNumberOfCells(EnhancedScroller scroller);

        /// <summary>Width of the cell for a horizontal scroller, height for a vertical one.</summary>
        float GetCellViewSize(EnhancedScroller scroller, int dataIndex);

        EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex);
    }

    /// <summary>Base of the views a scroller shows; the scroller keeps its bookkeeping on them.</summary>
    public class EnhancedScrollerCellView : MonoBehaviour
    {
        // Instance id of the prefab this view was made from (0: not made by a scroller): the key for reuse.
        internal int PrefabId;
        internal int DataIndex;

        /// <summary>Called by EnhancedScroller.RefreshActiveCellViews on every active view.</summary>
        public virtual void RefreshCellView() { }
    }
}

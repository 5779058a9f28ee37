/*
 * Binds one coverflow row to its data and to the ScrollerItemController on the same object.
 * SetData stores the row, records its category id, sets the row's visibility, then hands the row's
 * song list to the controller; RefreshCellView only re-checks visibility. A favorites row is faded
 * out while the favorites list is empty.
 */
using WelsaRix;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Guarantees the controller exists, so the lookup in Awake succeeds.
/// </summary>
[RequireComponent(typeof(ScrollerItemController))]
public class ScrollerRowCoverflow : BaseObjectCoverflowScroll
{
    ScrollerDataRowCoverflow _scrollerDataRowCoverflow;

    private ScrollRect _scrollRect;
    private ScrollerItemController _scrollerItemController;

    private System.Collections.Generic.List<ChooseSongItem> _childGameObjects = new System.Collections.Generic.List<ChooseSongItem>();

    // ** VARIABLES ** //
    public string categoryID; // Id category

    // ** MONOBEHAVIOUR ** //
    private void Awake()
    {
        _scrollerItemController = GetComponent<ScrollerItemController>();
    }

    public override void SetData(BaseScrollerObject data)
    {
        base.SetData(data);

        // Rows must be ScrollerDataRowCoverflow; any other type makes this cast throw.
        _scrollerDataRowCoverflow = (ScrollerDataRowCoverflow)data;
        categoryID = _scrollerDataRowCoverflow.id;

        // Verify conditionToHideScroller before hiding category
        bool conditionToFade = _scrollerDataRowCoverflow.isFavorite && SongData.Instance.IsFavoriteEmpty();

        _HandleCategoryAlpha(conditionToFade);

        _scrollerItemController.InitItems(_scrollerDataRowCoverflow.dataElement, _scrollerDataRowCoverflow);
    }

    /// <summary>
    /// Depends on SetData having stored the row first.
    /// </summary>
    public override void RefreshCellView()
    {
        // Verify conditionToHideScroller before fading
        bool conditionToFade = _scrollerDataRowCoverflow.isFavorite && SongData.Instance.IsFavoriteEmpty();

        _HandleCategoryAlpha(conditionToFade);
    }

    private void _HandleCategoryAlpha(bool conditionToFade)
    {
        CanvasGroup canvasGroup = GetComponent<CanvasGroup>();

        // Added once and reused on later calls.
        if (canvasGroup == null)
            canvasGroup = gameObject.AddComponent<CanvasGroup>();

        // Only alpha changes; the group's other settings are left untouched.
        if (conditionToFade)
            canvasGroup.alpha = 0;
        else
            canvasGroup.alpha = 1;
    }
}

using EnhancedUI.EnhancedScroller;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using WelsaRix;

/// <summary>
/// Delegate for one category row's horizontal EnhancedScroller: supplies cell count, sizes and
/// views from _data, and snaps the row to the item nearest its centre.
/// </summary>
public class ScrollerItemController : MonoBehaviour, IEnhancedScrollerDelegate
{
    List<ChooseSongItemData> _data;

    [Header("Scroller / prefabs")]
    public EnhancedScroller scrollerRowCoverflow;
    public ChooseSongItem chooseSongItemPrefab;

    [Header("Tween")]
    public EnhancedScroller.TweenType hScrollerTweenType;
    public float hScrollerTweenTime;

    [Header("Velocity at which the scroll focus on an item")]
    public float horizontalVelocityCap;

    [Header("Stretch element")]
    [Range(0, 5), SerializeField] private float _easeDuration;
    [SerializeField] private LeanTweenType _easeType;
    [SerializeField] private Vector2 _firstPadderDimensions = default;

    private ScrollRect _scrollRectHorizontal;
    private RectTransform _scrollRectTransform;
    private CoverFlowView _coverFlowView;
    private int _IDItem;
    private float _firstElementWidth;
    private int _offset;
    private RectTransform _elementToStop;

    private Transform _container; // Container for song items
    private float _basicDecelerationRate;

    private bool _tweenToItemForLayout;

    private const float _PREDICT_NEXT_FRAME = 0.05f;

    // ***  -- MONOBEHAVIOUR -- *** //

    private void Awake()
    {
        _scrollRectHorizontal = scrollerRowCoverflow.GetComponent<ScrollRect>();
        _basicDecelerationRate = _scrollRectHorizontal.decelerationRate; // Save default value
        _scrollRectTransform = scrollerRowCoverflow.GetComponent<RectTransform>();
        _container = _scrollRectHorizontal.content.transform;
    }

    public void Start ()
    {
        scrollerRowCoverflow.Delegate = this;
        scrollerRowCoverflow.ReloadData(0);

        _coverFlowView = UIManager.Instance.GetController<CoverFlowView>(ControllerViewID.CoverFlowView);
    }

    public void InitItems(List<ChooseSongItemData> dataSongItems, ScrollerDataRowCoverflow scrollerDataRow)
    {
        _data = dataSongItems;

        // Each data entry keeps a back reference to this controller.
        for (int i = 0; i < _data.Count; i++)
            _data[i].scrollerItemController = this;

        _IDItem = scrollerDataRow.dataIndex;
        scrollerRowCoverflow.ReloadData(0);

        // Unregisters first so calling InitItems again does not add duplicate handlers for the
        // same signals.
        EventManager.Instance.UnregisterEvent(this);
        EventManager.Instance.RegisterEvent(this, EventSignal.DownloadContentStart, _OnSongStartDownloaded);
        EventManager.Instance.RegisterEvent(this, EventSignal.SongDownloaded, _OnSongDownloaded);
        EventManager.Instance.RegisterEvent(this, EventSignal.SongDownloadSort, _OnSongDownloadSort);

        _tweenToItemForLayout = false;
    }

    private void Update()
    {
        // Preselect the element at index 2
        if (!_tweenToItemForLayout)
        {
            // Runs once per InitItems: centres data index 2 as the preselected item; InitItems
            // clears the flag so a new data set is recentred.
            scrollerRowCoverflow.JumpToDataIndex(2, .5f, .5f, true, hScrollerTweenType, 0f, null);
            _tweenToItemForLayout = true;
        }

        // Stop item when scroller reaches it
        if(_elementToStop != null)
            _CalculateDistanceItem();
    }

    private void _CalculateDistanceItem()
    {
        float distance = Mathf.Round(_CalculateDistanceElement(_elementToStop, _offset) * 1000f) / 1000f;

        // The distance is rounded to three decimals; once it drops under the one-frame prediction
        // margin (or goes past zero), the item is treated as reached rather than waiting to
        // overshoot.
        if (distance < 0f || distance < _PREDICT_NEXT_FRAME)
        {
            // Stops any running jump tween on the scroller so it cannot keep moving the content
            // after the immediate snap below.
            scrollerRowCoverflow.StopAllCoroutines();

            // Midpoint of the visible cell range, e.g. cells 3..7 give 5; integer division rounds
            // down for an even span.
            int centerElement = (scrollerRowCoverflow.StartCellViewIndex + scrollerRowCoverflow.EndCellViewIndex) / 2;
            _scrollRectHorizontal.velocity = Vector2.zero;      // We stop scroller
            
            scrollerRowCoverflow.JumpToDataIndex(centerElement, .5f, .5f, true, EnhancedScroller.TweenType.immediate, 0f, null);

            _coverFlowView.OnFoundItem(_elementToStop.GetComponent<ChooseSongItem>(), true);
            _elementToStop = null;
        }
    }

    private float _CalculateDistanceElement(RectTransform elementToCalculate, int offset)
    {
        var posElement = elementToCalculate.position.x;
        var posRectCenter = _scrollRectTransform.position.x;

        // Signed distance from the element to the viewport centre, flipped by offset so a positive
        // value means the element has not yet reached the centre in the travel direction; offset 0
        // always yields 0.
        return ((posElement - posRectCenter) * offset) * -1f;
    }   
    
    //  ** SCROLLER API FUNCTIONS ** // 
    public void ScrollerJumpToElement(bool fromCoverflow = false, int indexElementToSnap = -1, string songID = "") // For scroller or choose song item called on click or when scroller has jumped
    {
        // When indexElementToSnap isn't provided, feet the center element
        if (indexElementToSnap == -1)
            indexElementToSnap = ((scrollerRowCoverflow.StartCellViewIndex + scrollerRowCoverflow.EndCellViewIndex) / 2);

        _elementToStop = null;

        scrollerRowCoverflow.JumpToDataIndex(indexElementToSnap, .5f, .5f, true, hScrollerTweenType, hScrollerTweenTime, delegate
         {
             // Song chosen without scroller
             if (!String.IsNullOrEmpty(songID))
                 _coverFlowView.OnFoundItem(_GetSongItemFromSongID(songID), fromCoverflow);
             // Jump directly to the closest item or exact data index
             else
                 _GetCenteredItem(fromCoverflow);
         });
    }

    public void JumpTodataAndCenter(string songID)
    {
        int indexElementToSnap = GetIndexDataFromID(songID); 

        JumpTodataAndCenter(indexElementToSnap);
    }   
    
    public void JumpTodataAndCenter(int songID)
    {
        // -1 means the ID was not found, so no jump is made.
        if (songID != -1)
        {
            scrollerRowCoverflow.JumpToDataIndex(songID, .5f, .5f, true, hScrollerTweenType, hScrollerTweenTime, delegate
            {
            });
        }
    }

    //  ** ADDITONAL FUNCTIONS ** //

    // Fetch the closest item from scroller center
    private RectTransform _GetCenteredItem(int offset)
    {
        float shortestDistance = float.MaxValue;
        int elementIndex = -1;
        ChooseSongItem item = null;

        // Find in the scroller the element closest to the center
        for (int i = 0; i < _container.childCount; i++)
        {
            Transform currElementTransform = _container.GetChild(i);
            item = currElementTransform.GetComponent<ChooseSongItem>();

            if (item != null)
            {
                float distance = _CalculateDistanceElement(currElementTransform.GetComponent<RectTransform>(), offset);

                // Only elements still ahead of the centre (distance > 0) count; if none qualify,
                // elementIndex stays -1 and GetChild(-1) throws.
                if (shortestDistance > distance && distance > 0)
                {
                    shortestDistance = distance;
                    elementIndex = i;
                }
            }
        }

        return _container.GetChild(elementIndex).GetComponent<RectTransform>();
    }

    // For coverflow usage (no offset funcitonality)
    private void _GetCenteredItem(bool fromCoverflow)
    {
        float shortestDistance = float.MaxValue;
        int elementIndex = -1;
        ChooseSongItem item = null;

        // Find in the scroller the element closest to the center
        for (int i = 0; i < _container.childCount; i++)
        {
            Transform currElementTransform = _container.GetChild(i);
            item = currElementTransform.GetComponent<ChooseSongItem>();

            if (item != null)
            {
                var posElement = currElementTransform.GetComponent<RectTransform>().position.x;
                var posRectCenter = _scrollRectTransform.position.x;

                // Absolute distance, so the nearest child on either side wins; at least one
                // ChooseSongItem child is required or GetChild(-1) throws.
                float distance = Mathf.Abs(posElement - posRectCenter);

                if (shortestDistance > distance)
                {
                    shortestDistance = distance;
                    elementIndex = i;
                }
            }
        }

        ChooseSongItem SongItem = _container.GetChild(elementIndex).GetComponent<ChooseSongItem>();
        _coverFlowView.OnFoundItem(SongItem, fromCoverflow);
    }

    public int GetIndexDataFromID(string songID)
    {
        // An empty ID never matches; -1 is also the not-found value JumpTodataAndCenter(int)
        // skips.
        if (songID == string.Empty)
            return -1;

        for (int i = 0; i < _data.Count; i++)
        {
            ChooseSongItemData data = _data[i];

            if (data != null && data.songID == songID)
                return i;
        }

        return -1;
    }

    private ChooseSongItem _GetSongItemFromSongID(string songID)
    {        
        ChooseSongItem item = null;

        // Find in the scroller the element concerned
        for (int i = 0; i < _container.childCount; i++)
        {
            Transform currElementTransform = _container.GetChild(i);
            item = currElementTransform.GetComponent<ChooseSongItem>();

            if (item != null && songID == item.SongID)
                return item;
        }

        return null;
    }

    #region EnhancedScroller functions 

    /// <summary>
    /// This tells the scroller the number of cells that should have room allocated. This should be the length of your data array.
    /// </summary>
    /// <param name="scroller">The scroller that is requesting the data size</param>
    /// <returns>The number of cells</returns>
    public int GetNumberOfCells(EnhancedScroller scroller)
    {
        return _data.Count;
    }
    /// <summary>
    /// This tells the scroller what the size of a given cell will be. Cells can be any size and do 
    /// not need to be uniform. For horizontal scrollers the width is used. For vertical scrollers the height is used.
    /// You can customize this to be sized any way you want.
    /// </summary>
    /// <param name="scroller">The scroller requesting the cell size</param>
	/// <param name="dataIndex">The index of the data that the scroller is requesting</param>
    /// <returns>The size of the cell</returns>
    public float GetCellViewSize(EnhancedScroller scroller, int dataIndex)
    {
        // Cells take the prefab width except the first and last, whose size becomes the space from
        // the viewport edge to the centre of the nearest real item.
        float elementWidth = chooseSongItemPrefab.GetComponent<RectTransform>().sizeDelta.x;
        HorizontalLayoutGroup container = _container.GetComponent<HorizontalLayoutGroup>();

        float widthByIndex = container.spacing;

        if (dataIndex == 0)
        {
            widthByIndex += container.padding.left;
            widthByIndex += elementWidth / 2f;

            // Example: viewport 1000, spacing 20, left padding 10, item 200 gives 500 - (20 + 10 +
            // 100) = 370. The value is kept for the padder tween in SetPaddersStretch.
            _firstElementWidth = _scrollRectTransform.rect.size.x / 2f - widthByIndex;

            return _firstElementWidth;
        }
        else if (dataIndex == _data.Count - 1)
        {
            widthByIndex += container.padding.right;
            widthByIndex += elementWidth / 2f;

            // Same rule as the first cell, using right padding, so the last item can also reach
            // the centre.
            return _scrollRectTransform.rect.size.x / 2f - widthByIndex;
        }

        return elementWidth; 
    }
    /// <summary>
    /// Gets the cell to be displayed. You can have numerous cell types, allowing variety in your list.
    /// Some examples of this would be headers, footers, and other grouping cells. Generally it is safe to avoid 
    /// caching cell views with this method. Use EnhancedScroller.GetCellView() to 
    /// instantiate the cell prefab and keep track of it for you, pulling from inactive cells that already exist.
    /// </summary>
    /// 
    /// This function is called by Enhanced Scroller to get the cell to insert. 
    /// This will be called for both pooled or recycled cells. Most of the time you can avoid using the cached cell
    /// because it is tracking the cell prefab for you in the scroller, and is reusing cells that scroll out of
    /// visibility.
    /// 
    /// However in some situations you used need custom caching and can use the cached cell in that case.
    /// 
    /// <param name="scroller">The scroller requesting the cell</param>
    /// <param name="dataIndex">The index of the data to display</param>
    /// <param name="cellIndex">The index of the list. This will likely be different from the dataIndex if the scroller is looping</param>  
    /// <returns></returns>
    public EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex)
    {
        // Cells are pooled by the scroller, so SetData must overwrite every field a recycled view
        // might still show.
        ChooseSongItem item = scroller.GetCellView(chooseSongItemPrefab) as ChooseSongItem;
        item.SetData(_data[dataIndex]);

        return item;
    }
    #endregion
    #region SongItem events

    private void _OnSongDownloadSort(object arg)
    {
        // Inactive rows do not report their visible range for download sorting.
        if (!gameObject.activeSelf)
            return;

        DownloadManager.Instance.DownloadSongsSetSortValues(_IDItem, _data, scrollerRowCoverflow.StartCellViewIndex,
                                                                              scrollerRowCoverflow.EndCellViewIndex);
    }

    private void _OnSongStartDownloaded(object arg)
    {
        // This signal carries a DownloadFileData; a null or other type makes the cast null and the
        // id access throws.
        DownloadFileData downloadedFile = arg as DownloadFileData;
        ChooseSongItem foundSong = _FindSongItem(downloadedFile.id);

        if (foundSong != null)
            foundSong.OnSongStartDownloaded();
    }

    private void _OnSongDownloaded (object arg)
    {
        // SongDownloaded carries the song ID as a string, unlike the start signal.
        string id = arg as string;
        ChooseSongItem foundSong = _FindSongItem(id);

        if (foundSong != null)
            foundSong.OnSongDownloaded();
    }

    private ChooseSongItem _FindSongItem(string songId)
    {
        // Skips songs outside this row; the view must also be pooled and active to receive the
        // update.
        var datSong = _data.Find(e => e.songID == songId);
        if(datSong != null)
        {
            ChooseSongItem item = _GetSongItemFromSongID(songId);
            if (item != null && item.gameObject.activeInHierarchy)
                return item;
        }

        return null;
    }
    #endregion
    #region Scroller layout

    public void UpdateChooseSongItem()
    {
        for (int i = 0; i < _container.childCount; i++)
        {
            Transform currElementTransform = _container.GetChild(i);
            ChooseSongItem item = currElementTransform.GetComponent<ChooseSongItem>();
            
            if (item != null)
            {
                item.UpdateSongItemsFromEvent();
            }
        }
    }

    public void UpdateCovers()
    {
        // Verify child are active
        if (_container == null)
            return;

        for (int i = 0; i < _container.childCount; i++)
        {
            Transform currElementTransform = _container.GetChild(i);
            ChooseSongItem item = currElementTransform.GetComponent<ChooseSongItem>();

            if (item != null)
            {
                item.LoadCover();
            }
        }
    }

    public void SetPaddersStretch(bool previouslySelected) // Tween padder
    {
        // Relies on a fixed hierarchy: the second child of this object's first child holds the
        // padder LayoutElement.
        LayoutElement layoutFirstElem = transform.GetChild(0).GetChild(1).GetComponent<LayoutElement>();

        // The selected item stretches to four times the padder width; the padder takes half the
        // difference from the normal item width so the stretched item stays centred. Example:
        // padder 100, item 200 gives (400 - 200) / 2 = 100.
        float targetWidth = _firstPadderDimensions.x * 4;

        // Leave room at the 0 and last index for other element on scroller
        float offsetValue = Mathf.Abs(targetWidth - chooseSongItemPrefab.GetComponent<RectTransform>().sizeDelta.x) / 2;

        Vector2 targetDimensions = new Vector2(offsetValue, _firstPadderDimensions.y);

        if (previouslySelected)
            LeanTween.value(this.gameObject, Vector2.zero, targetDimensions, _easeDuration).setOnUpdate((Vector2 val) =>
            {
                scrollerRowCoverflow.SetPadders(val, ref layoutFirstElem, _firstElementWidth, previouslySelected);
            }).setEase(_easeType);
        else // Deselect
            scrollerRowCoverflow.SetPadders(Vector2.zero, ref layoutFirstElem, _firstElementWidth, previouslySelected);
    }

    public void SetItemStretch(LayoutElement layoutItem, bool previousSelected)
    {
        // A zero padder size turns item stretching off entirely.
        if (_firstPadderDimensions == Vector2.zero)
            return;

        float defaultWidth = chooseSongItemPrefab.GetComponent<RectTransform>().sizeDelta.x;
        // Deselecting tweens from the default width to itself, so the width simply stays at the
        // default.
        float targetWidth = previousSelected ? _firstPadderDimensions.x * 4 : defaultWidth;

        LeanTween.value(this.gameObject, (float width) =>
        {
            layoutItem.minWidth = width;
        }, defaultWidth, targetWidth, _easeDuration).setEase(_easeType).setOnComplete(() =>
        {
            // Fix Padding value due by Leantween (#100 -> #99.99996)
            layoutItem.minWidth = targetWidth;
        });
    }
    #endregion
}

/*
 * Shows song search results as rows of a grid inside an EnhancedScroller, with this class acting
 * as the scroller's delegate. DoSearch turns the matched song IDs into ChooseSongItemData entries
 * and works out how many items fit across one row, then reloads the scroller. The scroller then
 * asks for the row count, each row's height and a recycled GridContainer, which is filled with one
 * slice of the shared _data list. Drag start and end on the scroller are passed on to the
 * SearchView so it can time its cover cleanup.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using EnhancedUI.EnhancedScroller;
using UnityEngine.EventSystems;

namespace WelsaRix
{
    public class ScrollerGridContainer : BaseCalculateGridElement, IEnhancedScrollerDelegate
    {
        public EnhancedScroller scrollerGridContainer;
        public GridContainer gridContainerPrefab;

        public ChooseSongItem chooseSongItem;

        float _chooseSongItemHeight;
        int _numberItems;
        int _maxObjectInGrid;

        List<ChooseSongItemData> _data = new List<ChooseSongItemData>();

        private void Awake()
        {
            // Every row uses this height, taken from the item template's RectTransform, so a row
            // is exactly one item tall.
            _chooseSongItemHeight = chooseSongItem.GetComponent<RectTransform>().rect.size.y;
        }

        void Start()
        {
            EventTrigger trigger = scrollerGridContainer.GetComponent<EventTrigger>();
            trigger.AddEventListener(EventTriggerType.BeginDrag, _OnBeginDrag);
            trigger.AddEventListener(EventTriggerType.EndDrag, _OnEndDrag);

            // The delegate is assigned before ReloadData because the reload asks this object for
            // the row count and the cells.
            scrollerGridContainer.Delegate = this;
            scrollerGridContainer.ReloadData();
        }

        void _OnBeginDrag(BaseEventData eventData)
        {
            SearchView search = UIManager.Instance.GetController<SearchView>(ControllerViewID.SearchView);
            search.OnSearchBeginDrag();
        }

        void _OnEndDrag(BaseEventData eventData)
        {
            SearchView search = UIManager.Instance.GetController<SearchView>(ControllerViewID.SearchView);
            search.OnSearchEndDrag();
        }

        public void DoSearch(List<string> t)
        {
            _CalculateHowMuchElementInside(t);
            // The reload comes after _data is rebuilt, so the scroller picks up the new row count.
            scrollerGridContainer.ReloadData(0f);
        }

        void _CalculateHowMuchElementInside(List<string> searchedSongName = null)
        {
            // _data is rebuilt from scratch on each search, so rows from an earlier query never
            // linger.
            _numberItems = searchedSongName.Count;

            _data.Clear();

            float widthRect = scrollerGridContainer.GetComponent<RectTransform>().rect.width;

            HorizontalLayoutGroup horizontalLayoutGroup = gridContainerPrefab.GetComponent<HorizontalLayoutGroup>();

            int chooseSongItemWidth = (int)chooseSongItem.GetComponent<RectTransform>().rect.width;

            // Items per row depend on the scroller's current width, the row template's horizontal
            // layout group and the item width, so a resized scroller gives a different grid on the
            // next search.
            _maxObjectInGrid = CalculateElementInGridHorizontal(widthRect, horizontalLayoutGroup, chooseSongItemWidth);

            SongData sd = SongData.Instance;

            for (int i = 0; i < searchedSongName.Count; i++)
            {
                string searchedSong = searchedSongName[i];

                SongInfo songInfo = sd.GetSong(searchedSong);

                // A song with no category is logged and skipped, so _data can end up shorter than
                // the list of IDs passed in.
                if(songInfo.catIds.Count == 0)
                {
                    Debug.LogError("Song Found error cat" + searchedSong);
                    continue;
                }

                ChooseSongItemData chooseSongItemData = new ChooseSongItemData();
                // Only the song's first category is kept for the cell.
                chooseSongItemData.categoryID = songInfo.catIds[0];
                chooseSongItemData.songID = searchedSong;

                _data.Add(chooseSongItemData);
            }
        }

        public int GetNumberOfCells(EnhancedScroller scroller)
        {
            // Rows are rounded up so a partly filled last row still appears. For example, 7 items
            // with 3 per row gives ceil(2.33) = 3 rows, and the last row holds 1 item.
            return Mathf.CeilToInt((float)_data.Count / (float)_maxObjectInGrid);
        }

        public float GetCellViewSize(EnhancedScroller scroller, int dataIndex)
        {
            return _chooseSongItemHeight;
        }

        public EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex)
        {
            GridContainer gridInstance = scroller.GetCellView(gridContainerPrefab) as GridContainer;

            // Each row receives the slice that starts at dataIndex times the row width. For
            // example, with 3 per row, row 2 starts at item 6.
            gridInstance.SetData(ref _data, dataIndex * _maxObjectInGrid, _maxObjectInGrid);

            return gridInstance;
        }
    }
}

/*
 * Feeds an EnhancedScroller a flat list of category blocks, each an optional header, a row of
 * songs and an optional footer, and steers its vertical scrolling. Start builds that list from
 * SongData, makes the first song found the current one, registers itself as the delegate and
 * reloads; ReloadData repeats this later. The delegate methods read the list to size and fill
 * cells. The tween and jump methods find a category's data index, scroll to it and then ask that
 * row's item controller to centre a song. FixedUpdate uses drag flags set by EventTrigger
 * listeners and pulls the content toward a one-block offset when favourites are empty.
 */
using System.Collections.Generic;
using EnhancedUI.EnhancedScroller;
using WelsaRix;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ScrollerCoverflowController : UIBehaviour, IEnhancedScrollerDelegate
{
	/// <summary>
	/// Flat scroller model in display order; it stays null until _InitiliazeData first runs, which
	/// is what IsScrollReady reports.
	/// </summary>
	private List<BaseScrollerObject> _data;

	[Header("Scroller")]
	public EnhancedScroller scrollerVerticalCoverflow;

	[Header("Prefabs")]
	public EnhancedScrollerCellView scrollerRowCoverflow;
	public EnhancedScrollerCellView headerCategory;
	public EnhancedScrollerCellView footerCategory;

	[Header("Tween")]
	public EnhancedScroller.TweenType hScrollerTweenType;
	public float hScrollerTweenTime;

	private ScrollRect _scrollerVerticalCoverflow;
	private RectTransform _scrollRectTransform;
	private Transform _container;
	private RectTransform _containerRectTranform;
	private VerticalLayoutGroup _verticalLayoutGroup;
	/// <summary>
	/// Set while FixedUpdate pulls the content toward the target offset; cleared, with the velocity
	/// zeroed, once the content passes it.
	/// </summary>
	private bool _shouldForceValue = false;

	/// <summary>
	/// Row controller last centred by _FinishRowTween; its row coroutines are stopped before any
	/// new vertical scroll or centring.
	/// </summary>
	private ScrollerItemController _rowCentered;

	/// <summary>
	/// Height of one header, row and footer block; it is only computed inside GetCellViewSize, so
	/// it stays zero until the scroller has asked for a size.
	/// </summary>
	private float _sizeTotalGroupRows;

	/// <summary>
	/// Passed as both offsets to JumpToDataIndex for the first and last category rows; other rows
	/// get 0.5.
	/// </summary>
	private float _percentageTopElement = 0.0977f;
	private float _percentageBottomElement = 0.8165f;

	private float _rowHeight;
	private float _headerHeight;
	private float _footerHeight;

	private Vector2 _prevPosition = Vector2.zero;

	private bool _dragging;

	/// <summary>
	/// Data indices of the first and last row entries; -1 means not found yet, and they are cached
	/// after the first lookup in CalculateDistanceElement.
	/// </summary>
	private int _firstItemIndex = -1;
	private int _lastItemIndex = -1;
	
	public bool IsScrollReady
	{
		get
		{
			return (_data != null);
		}
	}

	private void Awake()
	{
		// These heights come from the prefabs' sizeDelta, not from laid-out instances.
		_rowHeight = scrollerRowCoverflow.GetComponent<ScrollerItemController>().chooseSongItemPrefab.GetComponent<RectTransform>().sizeDelta.y;
		_headerHeight = headerCategory.GetComponent<RectTransform>().sizeDelta.y;
		_footerHeight = footerCategory.GetComponent<RectTransform>().sizeDelta.y;

		_scrollerVerticalCoverflow = scrollerVerticalCoverflow.GetComponent<ScrollRect>();
		_scrollRectTransform = scrollerVerticalCoverflow.GetComponent<RectTransform>();
	}

	private void Start()
	{
		// These must be set before the ReloadData call below, because GetCellViewSize reads the
		// layout group's spacing and padding.
		_container = _scrollerVerticalCoverflow.content.transform;
		_containerRectTranform = _container.GetComponent<RectTransform>();
		_verticalLayoutGroup = _container.GetComponent<VerticalLayoutGroup>();

		// The begin and end drag listeners registered here are what toggle _dragging for
		// FixedUpdate.
		EventTrigger trigger = _scrollerVerticalCoverflow.GetComponent<EventTrigger>();
		trigger.AddEventListener(EventTriggerType.BeginDrag, _OnBeginDrag);
		trigger.AddEventListener(EventTriggerType.EndDrag, _OnEndDrag);

		DefaultSongCat defaultSongCat;
		_InitiliazeData(out defaultSongCat);

		// The default is stored and made current only when some category supplied a non-empty song
		// ID.
		if(defaultSongCat != null)
		{
			SongData.Instance.defaultSongCat = defaultSongCat; 
			GameManager.Instance.SetCurrentSongID(SongData.Instance.defaultSongCat.defaultSong, SongData.Instance.defaultSongCat.defaultCategory);
		}

		// The delegate must be set before ReloadData, which asks it for the cell count, sizes and
		// views.
		scrollerVerticalCoverflow.Delegate = this;
		scrollerVerticalCoverflow.ReloadData();

		// Runs after the reload so that _sizeTotalGroupRows has already been filled in by
		// GetCellViewSize.
		_TweenToSpecificPosition();
	}

	private void _TweenToSpecificPosition()
	{
		UIManager uiManager = UIManager.Instance;

		if(!uiManager.IsFTUECoverflowLimitedDone())
			return;

		_containerRectTranform.anchoredPosition = new Vector2(0f, _CalculateSpaceItem());
	}

	/// <summary>
	/// Returns one block's height when favourites are empty and 0 otherwise; with header 100, row
	/// 300 and footer 50 that is 450.
	/// </summary>
	private float _CalculateSpaceItem()
	{
		float space = 0f;
		
		if(SongData.Instance.IsFavoriteEmpty())
		{
			space += _sizeTotalGroupRows;
		}

		return space;
	}

	public void ReloadData(out DefaultSongCat defaultSongCat)
	{
		// Cleared first so that callers get null when Awake has not yet cached the ScrollRect.
		defaultSongCat = null;

		if(_scrollerVerticalCoverflow == null)
			return;

		_InitiliazeData(out defaultSongCat);

		scrollerVerticalCoverflow.ReloadData();

		_TweenToSpecificPosition();
	}

	/// <summary>
	/// Rebuilds _data from scratch: for each kept category it adds an optional header, the row and
	/// an optional footer, then closes the list with a single trailing footer.
	/// </summary>
	private void _InitiliazeData(out DefaultSongCat defaultSongCat)
	{
		_data = new List<BaseScrollerObject>();

		SongData sd = SongData.Instance;

		List<SongCategory> songCategories = sd.SortedSongCategories;
		defaultSongCat = null;

		if(songCategories == null)
			return;

		for(int i = 0;i < songCategories.Count;++i)
		{
			SongCategory cat = songCategories[i];

			string catName = cat.id;

			bool isFavorite = (catName == sd.CAROUSEL_CATEGORY_NAME_FAVORITES);

			// VIP players skip free categories; empty categories are skipped, except favourites,
			// so an empty favourites row still appears.
			bool isFreeCat = sd.IsFreeCat(catName);
			if(AppCoreDatas.Instance.IsPlayerVIP && isFreeCat)
			{
				continue;
			}

			if(cat.songs.Count == 0 && !isFavorite)
				continue;

			HeaderCategoryDataCoverflow headerCategory = null;
			FooterCategoryDataCoverflow footerCategory = null;

			// Only named categories get a header and a footer, so a nameless category contributes
			// a lone row.
			if(!string.IsNullOrEmpty(cat.name))
			{
				headerCategory = new HeaderCategoryDataCoverflow();
				headerCategory.headerCategoryName = cat.name;
				headerCategory.isFavorite = isFavorite;
				footerCategory = new FooterCategoryDataCoverflow();
				footerCategory.isFavorite = isFavorite;
			}

			ScrollerDataRowCoverflow scrollerRowCoverflow = new ScrollerDataRowCoverflow();
			scrollerRowCoverflow.id = catName;
			scrollerRowCoverflow.dataElement = new List<ChooseSongItemData>();
			// dataIndex is the category's position in the sorted source list, not its index in
			// _data.
			scrollerRowCoverflow.dataIndex = i;
			scrollerRowCoverflow.isFavorite = isFavorite;

			// The element list is padded with an empty item at both ends; the same instance is
			// added twice, so a row with 3 songs holds 5 entries.
			ChooseSongItemData emptyData = new ChooseSongItemData();
			emptyData.songID = string.Empty;
			emptyData.categoryID = string.Empty;
			scrollerRowCoverflow.dataElement.Add(emptyData);

			for(int j = 0;j < cat.songs.Count;++j)
			{
				ChooseSongItemData item = new ChooseSongItemData();
				string currentID = cat.songs[j];
				item.songID = currentID;
				item.categoryID = catName;

				scrollerRowCoverflow.dataElement.Add(item);

				// The first non-empty song ID in a category with a non-empty ID becomes the
				// default, so favourites supply it when they come first and hold songs.
				if((defaultSongCat == null) && !string.IsNullOrEmpty(catName) && !string.IsNullOrEmpty(currentID))
				{
					defaultSongCat = new DefaultSongCat();
					defaultSongCat.defaultCategory = catName;
					defaultSongCat.defaultSong = currentID;
				}
			}				

			emptyData.songID = string.Empty;
			emptyData.categoryID = string.Empty;
			scrollerRowCoverflow.dataElement.Add(emptyData);
			

			if(headerCategory != null)
			{
				scrollerRowCoverflow.headerLinked = headerCategory;

				_data.Add(headerCategory);
			}

			_data.Add(scrollerRowCoverflow);

			if(footerCategory != null)
			{
				scrollerRowCoverflow.footerLinked = footerCategory;

				_data.Add(footerCategory);
			}
		}

		// This entry is always the last index, which GetCellViewSize sizes from the scroll rect
		// instead of the footer height.
		FooterCategoryDataCoverflow lastElement = new FooterCategoryDataCoverflow();
		_data.Add(lastElement);
	}

	/// <summary>
	/// Acts only after the UIManager check passes and while favourites are empty, so that maxSpace
	/// is non-zero. When not dragging, and the scroller is moving or the content sits within 1 unit
	/// of 0, a content y at or below maxSpace is smoothed toward maxSpace, using elasticity as the
	/// smooth time and feeding the y velocity back. While dragging with inertia, the velocity is
	/// blended toward the measured movement.
	/// </summary>
	private void FixedUpdate()
	{
		UIManager uiManager = UIManager.Instance;

		if(!uiManager.IsFTUECoverflowLimitedDone())
			return;

		float maxSpace = _CalculateSpaceItem();

		if(maxSpace == 0f)
			return;

		float value = _containerRectTranform.anchoredPosition.y;

		float dt = Time.unscaledDeltaTime;

		if(!_dragging)
		{
			if(((scrollerVerticalCoverflow.Velocity != Vector2.zero) || 
				(_containerRectTranform.anchoredPosition.y > -1f && _containerRectTranform.anchoredPosition.y < 1f)))
			{
				if(value <= maxSpace)
				{
					float yVelocity = _scrollerVerticalCoverflow.velocity.y;
					float val = Mathf.SmoothDamp(value, maxSpace, ref yVelocity, _scrollerVerticalCoverflow.elasticity,
						Mathf.Infinity, dt);
					_scrollerVerticalCoverflow.velocity = new Vector2( _scrollerVerticalCoverflow.velocity.x, yVelocity);
					if(_scrollerVerticalCoverflow.velocity.y != val)
					{
						_containerRectTranform.anchoredPosition = new Vector2(_containerRectTranform.anchoredPosition.x, val);
					}

					_shouldForceValue = true;
				}
			}
		}

		if(_dragging && _scrollerVerticalCoverflow.inertia && value <= maxSpace)
		{
			// _prevPosition is only updated here, so the first dragging step measures from
			// whatever position was stored last.
			Vector2 velocity = (_containerRectTranform.anchoredPosition - _prevPosition) / dt;
			_prevPosition = _containerRectTranform.anchoredPosition;
			// Lerp factor dt * 10: with a 0.02 s step, the velocity moves 20% of the way toward
			// the measured value.
			_scrollerVerticalCoverflow.velocity = Vector2.Lerp(_scrollerVerticalCoverflow.velocity, velocity, dt * 10f);
		}

		// After a pull, once the content passes maxSpace the velocity is zeroed a single time,
		// stopping the motion there.
		if(_shouldForceValue && value > maxSpace)
		{
			_shouldForceValue = false;
			_scrollerVerticalCoverflow.velocity = Vector2.zero;
		}
	}

	/// <summary>
	/// Stops the running scroll coroutines, scrolls to the first row whose id matches over
	/// hScrollerTweenTime, then centres the song in that row; with no match, nothing scrolls and no
	/// callback runs.
	/// </summary>
	public void TweenToCategory(string categoryID, string songID, bool fromCoverflow)
	{
		if(_data == null)
		{
			Debug.LogError("ScrollerCoverflowController : Not initiliazed correctly");
			return;
		}

		scrollerVerticalCoverflow.StopAllCoroutines();

		if(_rowCentered != null)
			_rowCentered.scrollerRowCoverflow.StopAllCoroutines();

		for (int i = 0; i < _data.Count; i++) 
		{
			ScrollerDataRowCoverflow data = _data[i] as ScrollerDataRowCoverflow;

			if (data == null)
				continue;

			if (data.id == categoryID) 
			{
				float offset = CalculateDistanceElement(i);
				scrollerVerticalCoverflow.JumpToDataIndex(i, offset, offset, true, hScrollerTweenType, hScrollerTweenTime, () =>
				{
					_FinishRowTween(fromCoverflow, categoryID, songID);
				});
				break;
			}
		}
	}

	public void JumpToCategory(string categoryID, UnityAction<int> onComplete)
	{
		scrollerVerticalCoverflow.StopAllCoroutines();

		if(_rowCentered != null)
			_rowCentered.scrollerRowCoverflow.StopAllCoroutines();

		for (int i = 0; i < _data.Count; i++) 
		{
			ScrollerDataRowCoverflow data = _data[i] as ScrollerDataRowCoverflow;

			if (data == null)
				continue;

			if (data.id == categoryID) 
			{
				float offset = CalculateDistanceElement(i);
				scrollerVerticalCoverflow.JumpToDataIndex(i, offset, offset, true, hScrollerTweenType, 0f, () =>
				{
					// The lambda captures i, but the loop returns right after, so the callback
					// receives the matched index.
					onComplete(i);
				});
				return;
			}
		}

		onComplete(-1);
	}

	/// <summary>
	/// Skips vertical scrolling and only centres the song within the category's row, if that row is
	/// instantiated.
	/// </summary>
	public void CenterHorizontaly(string categoryID, string songID, bool fromCoverflow)
	{
		scrollerVerticalCoverflow.StopAllCoroutines();

		if(_rowCentered != null)
			_rowCentered.scrollerRowCoverflow.StopAllCoroutines();

		_FinishRowTween(fromCoverflow, categoryID, songID);
	}
	
	/// <summary>
	/// Gives top percentage for the first row, bottom for the last, 0.5 otherwise. When favourites
	/// are empty, the index three after the first row also gets the top value: with a header at 0,
	/// the first row at 1, a footer at 2 and a header at 3, that is the next category's row at 4.
	/// </summary>
	private float CalculateDistanceElement(int index)
	{
		float sizeWithoutFooter = _sizeTotalGroupRows;
		
		if(_firstItemIndex == -1 || _lastItemIndex == -1)
			_FindLastAndFirstRowElement();

		float dO = (index) * sizeWithoutFooter;
		float dT = (_data.Count - index) * sizeWithoutFooter;
		
		float total = Mathf.Abs(_containerRectTranform.rect.yMin - _containerRectTranform.rect.yMax);

		if(SongData.Instance.IsFavoriteEmpty() && (index == (_firstItemIndex + 3)))
		{
			return _percentageTopElement;
		}

		if(index == _firstItemIndex)
		{
			return _percentageTopElement;
		}

		if(index == _lastItemIndex)
		{
			return _percentageBottomElement;
		}

		return 0.5f;
	}

	/// <summary>
	/// Scans forward for the first row entry and backward for the last; with no rows in _data both
	/// stay -1 and the scan runs again on the next call.
	/// </summary>
	private void _FindLastAndFirstRowElement()
	{
		for (int i = 0; i < _data.Count; i++) 
		{
			if(_data[i] is ScrollerDataRowCoverflow)
			{
				_firstItemIndex = i;
				break;
			}
		}

		for (int i = _data.Count; i-- > 0;) 
		{
			if(_data[i] is ScrollerDataRowCoverflow)
			{
				_lastItemIndex = i;
				break;
			}
		}
	}

	private void _FinishRowTween(bool fromCoverflow, string categoryID, string songID)
	{
		// The lookup only searches instantiated children, so it only succeeds when the category's
		// row cell is currently alive in the container.
		_rowCentered = GetElementFromChildren(categoryID);

		if(_rowCentered == null)
			return;

		int index = _rowCentered.GetIndexDataFromID(songID);
		_rowCentered.ScrollerJumpToElement(fromCoverflow, index, songID);
	}

	/// <summary>
	/// Matches on ScrollerRowCoverflow.categoryID and returns the ScrollerItemController on the
	/// same object, which is null if that object has none.
	/// </summary>
	private ScrollerItemController GetElementFromChildren(string categoryID)
	{
		ScrollerRowCoverflow obj = null;

		for (int i = 0; i < _container.childCount; i++) 
		{
			Transform child = _container.GetChild(i);
			obj = child.GetComponent<ScrollerRowCoverflow>();

			if(obj != null && obj.categoryID == categoryID)
			{
				return child.GetComponent<ScrollerItemController>();
			}
		}

		return null;
	}

	public int GetNumberOfCells(EnhancedScroller scroller)
	{
		return _data.Count;
	}

	/// <summary>
	/// Also recomputes _sizeTotalGroupRows on every call. For the last index, bottom padding plus
	/// half a row and half a footer are added to the spacing; the sum is subtracted from half the
	/// scroll rect's width and the result halved. Example: width 1000, spacing 10, padding 20, row
	/// 300, footer 50 gives 205, then (500 - 205) / 2 = 147.5.
	/// </summary>
	public float GetCellViewSize(EnhancedScroller scroller, int dataIndex)
	{
		_sizeTotalGroupRows = _rowHeight + _headerHeight + _footerHeight;

		float spacing = _verticalLayoutGroup.spacing;

		float numberoptionvisible = 2f;
		if(dataIndex == (_data.Count - 1))
		{
			spacing += _verticalLayoutGroup.padding.bottom;
			spacing += _rowHeight / 2f + _footerHeight / 2f;

			float val = ((_scrollRectTransform.rect.size.x / 2f) - spacing) / numberoptionvisible;

			return val;
		}

		if (_data[dataIndex] is HeaderCategoryDataCoverflow)
			return _headerHeight;
		if (_data[dataIndex] is ScrollerDataRowCoverflow)
			return _rowHeight;

		return _footerHeight;
	}

	/// <summary>
	/// Picks the prefab by the entry's type; any entry that is neither a header nor a footer is
	/// treated as a row.
	/// </summary>
	public EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex)
	{
		BaseObjectCoverflowScroll cellView;
		if (_data[dataIndex] is HeaderCategoryDataCoverflow)
			cellView = scroller.GetCellView(headerCategory) as HeaderCategory;
		else if (_data[dataIndex] is FooterCategoryDataCoverflow)
			cellView = scroller.GetCellView(footerCategory) as FooterCategory;
		else
			cellView = scroller.GetCellView(scrollerRowCoverflow) as ScrollerRowCoverflow;

		cellView.SetData(_data[dataIndex]);
		return cellView;
	}

	/// <summary>
	/// Edits the favourites element list in place, then reloads the row if it is instantiated. When
	/// adding, both branches insert at Count - 1, just before the trailing padding, which is index
	/// 1 when only the two padding items exist. When removing, the first item with that song ID is
	/// removed, and nothing changes if none matches.
	/// </summary>
	public void UpdateFavorite(bool addElement, string currentSong)
	{
		int count = 0;
		for (int i = 0; i < _data.Count; i++) 
		{
			ScrollerDataRowCoverflow data = _data[i] as ScrollerDataRowCoverflow;

			if (data == null)
				continue;

			if (data.id == SongData.Instance.CAROUSEL_CATEGORY_NAME_FAVORITES) 
			{
				ScrollerItemController favListTransform = GetElementFromChildren(data.id);

				List<ChooseSongItemData> dataArray = data.dataElement;
				if(addElement)
				{
					ChooseSongItemData newFav = new ChooseSongItemData();
					newFav.songID = currentSong;
					newFav.categoryID = data.id;

					if(dataArray.Count == 2)
					{
						dataArray.Insert(1, newFav);
					}
					else
					{
						dataArray.Insert(data.dataElement.Count - 1, newFav);
					}
				}
				else
				{
					ChooseSongItemData newFav = dataArray.Find(o => o.songID == currentSong);
					dataArray.Remove(newFav);
				}

				// The count includes the two padding items, so a count above 2 means at least one
				// favourite remains.
				count = dataArray.Count;

				if(favListTransform != null)
				{
					favListTransform.scrollerRowCoverflow.ReloadData();
					scrollerVerticalCoverflow.RefreshActiveCellViews();

					if(count > 2)
					{
						UIManager.Instance.DelayTimeCall(0.5f, () =>
						{
							_SwipeFavoriteIfShowed(currentSong);

						});
					}
				}

				break;
			}
		}
	}

	/// <summary>
	/// Looks the favourites row up again after the delay and does nothing if it is no longer
	/// instantiated.
	/// </summary>
	private void _SwipeFavoriteIfShowed(string currentSong)
	{
		for (int i = 0; i < _data.Count; i++) 
		{
			ScrollerDataRowCoverflow data = _data[i] as ScrollerDataRowCoverflow;

			if (data == null)
				continue;

			if (data.id == SongData.Instance.CAROUSEL_CATEGORY_NAME_FAVORITES) 
			{
				ScrollerItemController favListTransform = GetElementFromChildren(data.id);

				if(favListTransform != null)
				{
					favListTransform.JumpTodataAndCenter(currentSong);
				}
			}
		}	
	}

	/// <summary>
	/// Ignored while the scroller is inactive, so _dragging only changes for drags on an active
	/// scroller.
	/// </summary>
	private void _OnBeginDrag(BaseEventData eventData)
	{
		if(!scrollerVerticalCoverflow.isActiveAndEnabled)
			return;

		_dragging = true;
		EventManager.Instance.SendEvent(EventSignal.CoverflowBeginScrolling, true);
	}

	private void _OnEndDrag(BaseEventData eventData)
	{
		if(!scrollerVerticalCoverflow.isActiveAndEnabled)
			return;
			
		_dragging = false;
		EventManager.Instance.SendEvent(EventSignal.CoverflowEndScrolling, true);
	}

	private void _UpdateValueExampleCallback(float val, float ratio)
	{
		_containerRectTranform.anchoredPosition = new Vector2(0f, val);		
	}

	public void ActiveScrollBehavior(bool state)
	{
		_scrollerVerticalCoverflow.enabled = state;
	}

	/// <summary>
	/// The category's row must be instantiated; otherwise the lookup returns null and this call
	/// throws.
	/// </summary>
	public RectTransform GetRowRectTransform(string catId)
	{
		return GetElementFromChildren(catId).GetComponent<RectTransform>();
	}

	/// <summary>
	/// Does nothing before Start has cached the container; otherwise refreshes every child that has
	/// a ScrollerItemController.
	/// </summary>
	public void UpdateVisibleView()
	{
		if(_container == null)
			return;

		for (int i = 0; i < _container.childCount; i++) 
		{
			Transform child = _container.GetChild(i);
			ScrollerItemController obj = child.GetComponent<ScrollerItemController>();

			if(obj != null)
			{
				obj.UpdateChooseSongItem();
			}
		}
	}

	public void UpdateCovers()
	{
		if(_container == null)
			return;

		for (int i = 0; i < _container.childCount; i++) 
		{
			Transform child = _container.GetChild(i);
			ScrollerItemController obj = child.GetComponent<ScrollerItemController>();

			if(obj != null)
			{
				obj.UpdateCovers();
			}
		}
	}
}

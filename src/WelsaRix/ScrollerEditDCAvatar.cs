/*
 * Shows the player's unlocked avatars in an EnhancedScroller whose cells are rows of several
 * avatars. Each unlocked avatar ID becomes an AvatarDCData entry with a click callback. The
 * scroller width decides how many avatars fit in a row, and GetCellView hands each row its slice
 * of the list. A click stores the avatar ID in AppCoreDatas and plays feedback. While the
 * component is enabled, download events go to the matching visible AvatarItem, and drag begin and
 * end are forwarded to the edit dancer card popup.
 */
using UnityEngine;
using System.Collections.Generic;
using EnhancedUI.EnhancedScroller;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System;

namespace WelsaRix {

	public class ScrollerEditDCAvatar : BaseCalculateGridElement, EnhancedUI.EnhancedScroller.IEnhancedScrollerDelegate
	{
		public EnhancedScroller scrollerGridContainer;
		public GridContainerEditDC gridContainerPrefab;
		[Header("Prefab")]
		public GameObject avatarPrefab;

		[SerializeField]
		[Header("The button tween near the player profil")]
		private Animator _avatarAnimator;

		[Header("Custom spacing / padding")]
		[SerializeField]
		private int spacingGridContainer;

		[SerializeField]
		private int paddingLeft;

		[SerializeField]
		private int paddingRight;

		[Header("Animator edit dancer card")]
		[SerializeField]
		private Animator _animatorEditDC;

		private Transform _loading;

		private int _numberItems;
		private int _maxObjectInGrid;

		private List<AvatarDCData> _data = new List<AvatarDCData>();

		private ScrollRect _scrollRect;

		/// <summary>
		/// Set in Start. On first activation OnEnable runs before Start, so OnEnable skips
		/// initialization and leaves it to Start.
		/// </summary>
		bool _hasAlreadyBeenInitialized;

		// Use this for initialization
		void Awake()
		{
			_scrollRect = scrollerGridContainer.GetComponent<ScrollRect>();
		}

		void Start()
		{
			EventTrigger curEvent = scrollerGridContainer.GetComponent<EventTrigger>();
			
			// These listeners are added only once, in Start, unlike the event registrations that
			// repeat on every enable.
			curEvent.AddEventListener(EventTriggerType.BeginDrag, _OnBeginDrag);
			curEvent.AddEventListener(EventTriggerType.EndDrag, _OnEndDrag);
			_hasAlreadyBeenInitialized = true;
			_InitilizeAvatarScroll();
		}

		private void _OnBeginDrag(BaseEventData eventData)
		{
			EditDancerCardPopupView editDancer = UIManager.Instance.GetController<EditDancerCardPopupView>(ControllerViewID.EditDancerCardPopup);
			editDancer.OnScrollBeginDrag();
		}

		private void _OnEndDrag(BaseEventData eventData)
		{
			EditDancerCardPopupView editDancer = UIManager.Instance.GetController<EditDancerCardPopupView>(ControllerViewID.EditDancerCardPopup);
			editDancer.OnScrollEndDrag();
		}

		void OnEnable()
		{
			if (!_hasAlreadyBeenInitialized) {
				//this would throw some errors if we try to initialize things before the Awake method
				return;
			}

			_InitilizeAvatarScroll();
		}

		private void _InitilizeAvatarScroll()
		{
			// Registered on each enable and removed together in OnDisable.
			EventManager.Instance.RegisterEvent(this, EventSignal.DownloadContentStart, _OnAvatarDownload);
			EventManager.Instance.RegisterEvent(this, EventSignal.AvatarDownloadSort, _OnAvatarDownloadSort);

			// The data is rebuilt before ReloadData so the scroller counts cells from the current
			// unlocked list.
			_CalculateHowMuchElementInside(AppCoreDatas.Instance.UnlockedAvatars);

			scrollerGridContainer.Delegate = this;
			scrollerGridContainer.ReloadData();

		}

		void OnDisable()
		{
			EventManager.Instance.UnregisterEvent(this);
		}

		/// <summary>
		/// Clears and refills _data from the given IDs in list order. It sets _maxObjectInGrid from
		/// the scroller width, the row layout group and the avatar prefab width.
		/// </summary>
		private void _CalculateHowMuchElementInside(List<int> listUnlockedAvatar = null)
		{
			_numberItems = listUnlockedAvatar.Count;
			_data.Clear();

			float widthScrollerContent = scrollerGridContainer.GetComponent<RectTransform>().rect.width;
			HorizontalLayoutGroup horizontalLayoutGrid = gridContainerPrefab.GetComponent<HorizontalLayoutGroup>();
			int itemPrefabSize = (int)avatarPrefab.GetComponent<RectTransform>().rect.width;
			_maxObjectInGrid = CalculateElementInGridHorizontal(widthScrollerContent,
				horizontalLayoutGrid, itemPrefabSize
			);

			SongData songData = SongData.Instance;
			List<AvatarDCData> filterAllAvatar = new List<AvatarDCData>();
			int unlockedCpt = 0;
			for (int i = 0; i < listUnlockedAvatar.Count; i++)
			{
				unlockedCpt++;
				AvatarDCData info = new AvatarDCData();
				int AVATARID = listUnlockedAvatar[i];

				info.ID = AVATARID;
				info.callbackClicked = _OnAvatarItemClicked;
				_data.Add(info);
			}
		}

		private void _OnAvatarItemClicked(int avatarID)
		{
			AppCoreDatas.Instance.AvatarID = avatarID;
			
			AudioManagerScript.Instance.Play(SoundIDEnum.KeyboardType, 1f);

			if(_avatarAnimator)
			{
				_avatarAnimator.SetTrigger("Pressed");
			}			
		}

		#region EnhanceScroller
		public int GetNumberOfCells(EnhancedScroller scroller)
		{
			// Rows needed, rounded up: 13 avatars at 4 per row give 4 cells, and the last cell
			// holds one avatar.
			return Mathf.CeilToInt((float)_data.Count / (float)_maxObjectInGrid);
		}

		/// <summary>
		/// Every row uses the avatar prefab's height.
		/// </summary>
		public float GetCellViewSize(EnhancedScroller scroller, int dataIndex)
		{
			return avatarPrefab.GetComponent<RectTransform>().sizeDelta.y;
		}

		public EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex)
		{
			GridContainerEditDC gridContainer = scroller.GetCellView(gridContainerPrefab) as GridContainerEditDC;
			// Row dataIndex starts at dataIndex * _maxObjectInGrid, so with 4 per row, row 3
			// starts at entry 12.
			gridContainer.SetData(ref _data, dataIndex * _maxObjectInGrid, _maxObjectInGrid);
			return gridContainer;
		}
		#endregion // EnhanceScroller

		//------ UPDATE DATA ------

		private void _OnAvatarDownload(object arg)
		{
			DownloadFileData info = arg as DownloadFileData;
			AvatarItem avatarItem = _FindAvatarItem(info.id);
			if (avatarItem != null)
				avatarItem.OnAvatarStartDownloaded();
		}

		/// <summary>
		/// Returns an item only if the ID is in _data and its item sits in the scroll content and
		/// is active. An ID whose row is not in the content yields null, so nothing is notified.
		/// </summary>
		private AvatarItem _FindAvatarItem(string avatarID)
		{
			// The download event carries a string ID, so the int IDs are compared as strings.
			if (_data.Find(e => e.ID.ToString() == avatarID) != null)
			{
				AvatarItem avatarItem = _GetAvatarFromHierarchy(avatarID);
				if (avatarItem != null && avatarItem.gameObject.activeInHierarchy == true)
					return avatarItem;
			}
			return null;
		}

		/// <summary>
		/// Searches two levels: each row in the scroll content, then each direct child of that row.
		/// </summary>
		private AvatarItem _GetAvatarFromHierarchy(string avatarID)
		{
			GridContainerEditDC grid = null;
			AvatarItem avatar = null;
			for (int i = 0; i < _scrollRect.content.childCount; i++)
			{
				Transform child = _scrollRect.content.GetChild(i);
				grid = child.GetComponent<GridContainerEditDC>();
				if (grid != null)
				{
					for (int j = 0; j < grid.transform.childCount; j++)
					{
						Transform child2 = grid.transform.GetChild(j);
						avatar = child2.GetComponent<AvatarItem>();
						if (avatar != null)
							if (avatarID == avatar.IDAvatar.ToString())
								return avatar;
					}
				}
			}
			return null;
		}
		private void _OnAvatarDownloadSort(object arg)
		{
			DownloadManager.Instance.DownloadAvatarsSetSortValues(_data);
			if (_loading != null)
			{
				UIManager.Instance.DesactiveLoadingPrefab(ControllerView.Manager.LoadingPrefabUser.AvatarItem);
				_loading = null;
			}
		}

	}
}

/*
 * Lists every flag texture found in a Resources folder in an EnhancedScroller whose cells are rows
 * of flags, skipping the one named emptyFlag. Each enable reloads the textures and rebuilds the
 * FlagDCData list. Each disable unloads them again, except the texture of the currently chosen
 * flag. Clicking a flag stores its texture name as AppCoreDatas.FlagID and plays feedback. Each
 * row holds _maxObjectInGrid flags, and GetCellView hands each row its slice of the list.
 */
using UnityEngine;
using System.Collections.Generic;
using EnhancedUI.EnhancedScroller;
using UnityEngine.UI;

namespace WelsaRix {
	public class ScrollerEditDCFlag : BaseCalculateGridElement,EnhancedUI.EnhancedScroller.IEnhancedScrollerDelegate
	{
		public EnhancedScroller scrollerGridContainer;
		public GridContainerEditDC gridContainerPrefab;
		[Header("Prefab")]
		public GameObject flagPrefab;

		[SerializeField]
		[Header("The button tween near the player profil")]
		private Animator _flagAnimator;

		[SerializeField]
		[Header("Custom spacing / padding")]
		private int spacingGridContainer;

		[SerializeField]
		private int paddingLeft;

		[SerializeField]
		private int paddingRight;

		[Header("Animator edit dancer card")]
		[SerializeField]
		private Animator _animatorEditDC;

		Texture[] _flagsTextures;

		private int _numberItems;
		private int _maxObjectInGrid;

		List<FlagDCData> _data = new List<FlagDCData>();

		/// <summary>
		/// On first activation OnEnable runs before Start, so the first ReloadData is left to Start
		/// and later enables reload themselves.
		/// </summary>
		bool started = false;

		void Start()
		{
			scrollerGridContainer.Delegate = this;
			scrollerGridContainer.ReloadData();
			started = true;
		}

		void OnEnable()
		{
			AppCoreDatas appCore = AppCoreDatas.Instance;
			string flagFolderPath = appCore.downloadRessourceFolderPathFlags + appCore.downloadPathFlag128;
			_flagsTextures = Resources.LoadAll<Texture>(flagFolderPath);
			_CalculateHowMuchElementInside(_flagsTextures);

			if (started)
			{
				scrollerGridContainer.Delegate = this;
				scrollerGridContainer.ReloadData();
			}
		}

		void OnDisable()
		{
			// The chosen flag's texture stays loaded. Every other loaded texture is unloaded, and
			// UnloadUnusedAssets then frees any asset nothing references.
			Texture curTexture = UIManager.Instance.GetFlagTexture(AppCoreDatas.Instance.FlagID);
			for(int i = 0; i<_flagsTextures.Length; ++i)
			{
				Texture texture = _flagsTextures[i];
				if(texture == curTexture)
					continue;

				Resources.UnloadAsset(texture);
			}
			_flagsTextures = null;
			Resources.UnloadUnusedAssets();
		}

		void _CalculateHowMuchElementInside(Texture[] flagArray = null)
		{
			_numberItems = flagArray.Length;
			_data.Clear();

			float widthScrollerContent = scrollerGridContainer.GetComponent<RectTransform>().rect.width;
			HorizontalLayoutGroup horizontalLayoutGrid = gridContainerPrefab.GetComponent<HorizontalLayoutGroup>();
			float itemPrefabSize = flagPrefab.GetComponent<RectTransform>().rect.width;
			_maxObjectInGrid = CalculateElementInGridHorizontal(widthScrollerContent,
				horizontalLayoutGrid, itemPrefabSize
			);
			SongData songData = SongData.Instance;
			List<FlagDCData> filterAllFlag = new List<FlagDCData>();
			int unlockedCpt = 0;

			// The stored name is the texture name, which becomes FlagID when the flag is clicked.
			for(int i = 0; i < flagArray.Length; i++)
			{
				Texture texture = flagArray[i];
				// remove empty flag

				if (texture.name == "emptyFlag") {
					continue;
				}

				unlockedCpt++;
				FlagDCData info = new FlagDCData();
				info.name = texture.name;
				info.flagTexture = texture;
				info.callbackClicked = _OnFlagItemClicked;
				_data.Add(info);
			}
		}

		private void _OnFlagItemClicked(string flagName)
		{
			AppCoreDatas.Instance.FlagID = flagName;

			AudioManagerScript.Instance.Play(SoundIDEnum.KeyboardType, 1f);

			if(_flagAnimator)
			{
				_flagAnimator.SetTrigger("Pressed");
			}
		}

		public int GetNumberOfCells(EnhancedScroller scroller)
		{
			// Rows rounded up: 50 flags at 6 per row give 9 cells.
			return Mathf.CeilToInt((float)_data.Count / (float)_maxObjectInGrid);
		}

		public float GetCellViewSize(EnhancedScroller scroller, int dataIndex)
		{
			return flagPrefab.GetComponent<RectTransform>().sizeDelta.y;
		}

		public EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex)
		{
			GridContainerEditDC gridContainer = scroller.GetCellView(gridContainerPrefab) as GridContainerEditDC;

			// Row dataIndex starts at dataIndex * _maxObjectInGrid in the list.
			gridContainer.SetData(ref _data, dataIndex * _maxObjectInGrid, _maxObjectInGrid);
			return gridContainer;
		}


	}
}

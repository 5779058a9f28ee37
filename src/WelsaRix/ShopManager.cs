/*
 * Builds the in-game shop from a remote store description and keeps it current as the player's
 * state changes. GetShopDatas fetches the store through WSManager, converts primary trades (bought
 * through IAPManager) and secondary trades (bought through a virtual purchase) into ShopItem
 * objects, and links them into categories. It then applies promotions and VIP-pass filtering, and
 * groups the categories into tabs, caching the result in _shopTabs. Later calls such as
 * ManageVIPPasses, ComputeVIPPassPriceInfos, ManageTabOrder and GetNumberItemFromShopType read and
 * mutate that cached tree. Init must run first, because it sets the singleton and fills the type
 * lookup the conversion uses. A grid pass then rewrites item sizes so each category lays out in
 * rows of three slots.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using uPromise;
using Localization;
using Newtonsoft.Json;

namespace WelsaRix
{

	public class ShopManager : Manager
	{
		/// <summary>
		/// Tab name given to a category when parsing its name yields no tab name.
		/// </summary>
		private const string _TAB_DEFAULT_NAME = "_NoName";


		// ******* DATAS ********

		private static ShopManager s_instance = null;

		/// <summary>
		/// Keyed by primary trade id; since a primary item's id is its trade id, promo processing
		/// uses this map to find the original item a promo trade replaces.
		/// </summary>
		private Dictionary<int, ShopItem> _shopItemByPrimTradeId = new Dictionary<int, ShopItem>();
		/// <summary>
		/// Maps an avatar index to the first ShopItem found containing it; later items with the
		/// same avatar are not registered. _RemoveBoughtAvatars uses it to pull purchased avatars
		/// out of the shop.
		/// </summary>
		private Dictionary<int, ShopItem> _shopItemByAvatarId = new Dictionary<int, ShopItem>();

		private ShopTabs _shopTabs = null;

		/// <summary>
		/// Records each VIP-pass item taken out of a category list, with its list and index, so
		/// _ReAddVIPPass can put it back when the player stops being VIP.
		/// </summary>
		private List<RemovedShopItem> _removedItems = new List<RemovedShopItem>();
		/// <summary>
		/// VIP status at the last time VIP passes were filtered; ManageVIPPasses compares it with
		/// the current status to act only on a change.
		/// </summary>
		private bool _vipState = false;
		/// <summary>
		/// Category that lost the most VIP-pass items; it carries the vipMessage flag so it stays
		/// visible even when emptied.
		/// </summary>
		private ShopCategory _mainVIPCat = null;
		private List<ShopItem> _vipShopItem = new List<ShopItem>();
		/// <summary>
		/// Set by promo processing when a price or quantity promotion is applied during the last
		/// store conversion.
		/// </summary>
		private bool _promos = false;

		/// <summary>
		/// Filled for every primary trade kept by the conversion and, unlike the raw item table,
		/// kept afterwards, because purchases and VIP price logging read product ids from it.
		/// </summary>
		private Dictionary<int, WSManager.HoustonPrimaryTrade> _houstPrimTradesById = new Dictionary<int, WSManager.HoustonPrimaryTrade>();


		// ***** PRIVATE KEYS WORKAROUND *****
		static int s_itemDayId = 6786;
		/// <summary>
		/// Like the day id above, this item id is what _AddNewVIPpassItems fills in when the
		/// store's item list lacks it and what _AddNewVIPpassTradeData points VIP trades at.
		/// </summary>
		static int s_itemMonthId = 6788;


		// ***** PROPERTIES *****

		public Dictionary<int, WSManager.HoustonPrimaryTrade> HoustPrimTradesById { get { return _houstPrimTradesById; } }
		/// <summary>
		/// Null until GetShopDatas has completed once.
		/// </summary>
		public List<ShopTab> ShopTabsList {	get { return _shopTabs != null ? _shopTabs.tabs : null; } }
		public Dictionary<int, ShopItem> AvatarTestID { get { return _shopItemByAvatarId; } }
		public List<ShopItem> VipShopItem { get { return _vipShopItem; } }
		public static ShopManager Instance { get { return s_instance; } }
		public bool Promos { get { return _promos; } }


		// ******* MANAGER FUNCTIONS ********

		public override void Init()
		{
			// A second Init returns here, so the type table is not filled twice; Dictionary.Add
			// would throw on the repeated keys.
			if (s_instance != null)
				return;

			s_instance = this;

			_SetTranslationTools();
		}


		// ******* ITEM'S CUSTOM IMAGES *******

		private Dictionary<string, Texture> _urls2ItemsTex = new Dictionary<string, Texture>();

		/// <summary>
		/// Loads a texture for every image URL registered during conversion that has none yet, and
		/// resolves once all of them have finished. URLs persist across store rebuilds, so textures
		/// already loaded are not fetched again.
		/// </summary>
		public Promise LoadItemCustomImages()
		{
			// Counts loads still pending; each completion decrements it and the one reaching zero
			// resolves defered. The lambdas capture the variable defered itself, so they see the
			// Deferred assigned after the loop.
			int downloadCount = 0;
			Deferred defered = null;

			foreach(var kvp in _urls2ItemsTex)
			{
				if (kvp.Value != null)
					continue;

				downloadCount++;
				string url = kvp.Key;

				_LoadItemImage(url).Then(
					(texture) => {
						_urls2ItemsTex[url] = texture;

						if (--downloadCount == 0)
							defered.Resolve();
					}
				);
			}

			// Nothing to load: a promise that completes after a short delay is returned instead of
			// a Deferred.
			if (downloadCount == 0)
				return PromiseFactory.StartNewDelayed(0.01f);

			defered = new Deferred();
			return defered.Promise;
		}

		/// <summary>
		/// Turns the URL's file name, without directory or extension, into a path under the
		/// Resources folder. For example "a/b/coins.png" gives the name "coins" and the path
		/// "Textures/Shop/coins".
		/// </summary>
		private Promise<Texture> _LoadItemImage(string url)
		{
			// Either separator counts; with no separator the index is -1, so the name starts at
			// character 0.
			int lastSlashIndex = Math.Max(url.LastIndexOf("/"), url.LastIndexOf("\\"));
			int lastDotIndex = url.LastIndexOf(".");

			// No extension, or the only dot sits in a directory part (as in "a.b/file"): no
			// resource load is started.
			if (lastDotIndex == -1 || lastDotIndex < lastSlashIndex)
				return AppCoreManager.Instance.CreatePromise<Texture>().Promise;

			string name = url.Substring(lastSlashIndex + 1, lastDotIndex - lastSlashIndex - 1);
			string path = "Textures/Shop/" + name;

			Deferred<Texture> defered = new Deferred<Texture>();
			StartCoroutine(_LoadItemResource(path, defered));

			return defered.Promise;
		}

		/// <summary>
		/// Polls once per frame until the asynchronous load finishes; the resolved value is null
		/// when nothing exists at the path or the asset is not a Texture.
		/// </summary>
		private IEnumerator _LoadItemResource(string path, Deferred defered)
		{
			ResourceRequest rr = Resources.LoadAsync(path);
			while (!rr.isDone)
				yield return new WaitForEndOfFrame();

			defered.Resolve(rr.asset as Texture);
		}

		/// <summary>
		/// Null when the URL was never registered or its texture has not been loaded yet.
		/// </summary>
		public Texture GetItemCustomImage(ShopItem item)
		{
			Texture tex = null;
			_urls2ItemsTex.TryGetValue(item.imageUrl, out tex);
			return tex;
		}


		// ******* BUY *******

		public Promise<IAPManager.BuyState> BuyShopItem(ShopItem shopItem)
		{
			DownloadManager.Instance.StopDLPrioList = true;

			if(shopItem.primary)
			{
				WSManager.HoustonPrimaryTrade primTrade = GetPrimaryTradeFromShopItem(shopItem);

				// Kept off while the store purchase is in progress, then switched back on in the
				// Finally below.
				ConnectionManager.Instance.DisablePingTimeCheck = true;

				return MasterNetManager.Instance.CheckIAPInit().Then(
					(dummy) => {
						return IAPManager.Instance.BuyProduct(primTrade.@for.product_id);
					}
				)
				.Finally(
					() => {
						ConnectionManager.Instance.DisablePingTimeCheck = false;
						DownloadManager.Instance.StopDLPrioList = false;
					}
				);
			}

			return ConnectionManager.Instance.VirtualPurchase(shopItem.id).Then(
				(bs) => {
					_ConfirmPendingSecTradePurchase(bs.success, bs.virtualPurchase);
				}
			)
			.Finally(
				() => {
					DownloadManager.Instance.StopDLPrioList = false;
				}
			);
		}

		/// <summary>
		/// Adds each avatar index the server reports as unlocked, skipping ones already present so
		/// the list holds no duplicates, then pulls those avatars out of the shop lists.
		/// </summary>
		private void _ConfirmPendingSecTradePurchase(bool success, VirtualPurchase virtualPurchase = null)
		{
			if(success == true && virtualPurchase != null && virtualPurchase.unlockedAvatars != null)
			{
				int count = virtualPurchase.unlockedAvatars.Count;
				
				if (count > 0)
				{
					for (int i = 0; i < count; ++i)
					{
						int avatarIndex = virtualPurchase.unlockedAvatars[i];
						
						if (AppCoreDatas.Instance.UnlockedAvatars.Contains(avatarIndex) == false)
						{
							AppCoreDatas.Instance.UnlockedAvatars.Add(avatarIndex);
						}
					}
					
					_RemoveBoughtAvatars();
				}
			}
		}


		// ******* MAIN SHOP FUNCTIONS *******

		public Promise<ShopTabs> GetShopDatas(Promos promos)
		{
			return _GetShopCategories(promos).Then(
				(cats) => {
					_shopTabs = _ProcessShopCatsToGetShopTabs(cats);
					return _shopTabs;
				}
			);
		}

		private Promise<ShopCategories> _GetShopCategories(Promos promos)
		{
			return WSManager.Instance.GetHoustonStore().Then(
				(store) => {
					return _ConvertHoustonStoreToShopCats(store, promos);
				}
			);
		}

		/// <summary>
		/// Groups categories into tabs by the name part before the first '_', creating tabs in the
		/// order they first appear, with ids 0, 1, 2 and so on. A tab is created even when all of
		/// its categories are out of their date window, so such a tab exists but holds no
		/// categories.
		/// </summary>
		private ShopTabs _ProcessShopCatsToGetShopTabs(ShopCategories shopCats)
		{
			ShopTabs datas = new ShopTabs();
			datas.tabs = new List<ShopTab>();

			int generatedId = 0;
			int shopCatCount = shopCats.categories.Count;

			for(int i=0; i<shopCatCount; i++)
			{
				ShopCategory	shopCat 	= shopCats.categories[i];
				string 			tabName 	= _ParseSetCatInfosFormCatName(shopCat);
				if(tabName == null)
					tabName = _TAB_DEFAULT_NAME;

				// Tab names match only when equal, case included. For example "Coins_Packs_Best"
				// puts category "Packs" with description "Best" into tab "Coins".
				ShopTab shopTab = datas.tabs.Find((t) => {
					return t.name == tabName;
				});

				// We need to create a new tab
				if(shopTab == null)
				{
					shopTab = new ShopTab();
					shopTab.id = generatedId++;
					shopTab.name = tabName;
					datas.tabs.Add(shopTab);
				}

				// We don't take this category in account !
				if(shopCat.validDate == false)
					continue;

				shopTab.categories.Add(shopCat);
			}

			// We compute this functions now because categories are empty later !

			_ManageTabTypeFromMostItemsType(datas);
			_RemoveHiddenItems(datas);
			_ManageEmptyTabsAndCats(datas);
			_OverrideTabOrder(datas);

			return datas;
		}

		/// <summary>
		/// Removes hidden items from the category lists in place.
		/// </summary>
		private void _RemoveHiddenItems(ShopTabs shopTabs)
		{
			int tabCount = shopTabs.tabs.Count;
			for(int i=0, catCount=0; i<tabCount; i++)
			{
				ShopTab shopTab = shopTabs.tabs[i];
				catCount = shopTab.categories.Count;

				for(int j=0; j<catCount; j++)
				{
					ShopCategory shopCat = shopTab.categories[j];

					for(int k=0; k<shopCat.items.Count; k++)
					{
						if(shopCat.items[k].hidden)
						{
							shopCat.items.RemoveAt(k);
							// Steps back so the element that shifted into slot k after RemoveAt is
							// examined next.
							k--;
						}
					}
				}
			}
		}

		/// <summary>
		/// A tab starts hidden unless its main type is Avatar, and becomes visible as soon as one
		/// category is shown. A category is hidden when it has no items and no VIP message. For
		/// example, a Coin tab whose categories are all empty stays hidden, while an Avatar tab
		/// stays visible even with nothing in it.
		/// </summary>
		private void _ManageEmptyTabsAndCats(ShopTabs shopTabs)
		{
			int tabCount = shopTabs.tabs.Count;
			for(int i=0, catCount=0; i<tabCount; i++)
			{
				ShopTab shopTab = shopTabs.tabs[i];

				shopTab.hidden = shopTab.shopTabContainsType != ShopItemType.Avatar;

				catCount = shopTab.categories.Count;

				for(int j=0; j<catCount; j++)
				{
					ShopCategory shopCat = shopTab.categories[j];
					shopCat.hidden = shopCat.items.Count == 0 &&  shopCat.vipMessage == false;

					if(shopCat.hidden == false)
						shopTab.hidden = false;
				}

				// When the shop must not offer coins, Coin and Avatar tabs are hidden whatever
				// they contain.
				if (AppCoreDatas.Instance.NoCoinsInShop)
				{
					if (shopTab.shopTabContainsType == ShopItemType.Coin || shopTab.shopTabContainsType == ShopItemType.Avatar)
					{
						shopTab.hidden = true;
					}
				}
			}
		}

		/// <summary>
		/// Tallies, per tab, how many items carry the avatar, coin and VIP-pass flags. An item with
		/// several flags counts once for each, and one-day VIP items count as VIP passes because
		/// they share that bit.
		/// </summary>
		private void _ManageTabTypeFromMostItemsType(ShopTabs shopTabs)
		{
			int tabCount = shopTabs.tabs.Count;
			for(int i=0, catCount=0; i<tabCount; i++)
			{
				ShopTab shopTab = shopTabs.tabs[i];

				int contAvatar = 0;
				int contCoin = 0;
				int contVIPPass = 0;

				catCount = shopTab.categories.Count;
				for(int j=0; j<catCount; j++)
				{
					ShopCategory shopCat = shopTab.categories[j];
					shopCat.CalculateMainContainedItems(ref contAvatar, ref contCoin, ref contVIPPass);
				}

				shopTab.shopTabContainsType = _GetMaxItemsType(contAvatar, contCoin, contVIPPass);
			}
		}

		/// <summary>
		/// Counts only items whose flags exactly equal the given type, so an item that mixes flags
		/// matches only its combined value. _shopTabs must already be built, and hidden items have
		/// already been removed from the lists.
		/// </summary>
		public int GetNumberItemFromShopType(ShopItemType shopItemType)
		{
			int nbItemFromShopType = 0;
			int tabCount = _shopTabs.tabs.Count;

			for(int i=0, catCount=0; i<tabCount; i++)
			{
				ShopTab shopTab = _shopTabs.tabs[i];

				catCount = shopTab.categories.Count;

				for(int j=0; j<catCount; j++)
				{
					ShopCategory shopCat = shopTab.categories[j];

					nbItemFromShopType += shopCat.CountHowMuchItemFromType(shopItemType);
				}
			}

			return nbItemFromShopType;
		}

		/// <summary>
		/// Reapplies the VIP tab ordering to the cached tabs, for example after the player's VIP
		/// status changed.
		/// </summary>
		public void ManageTabOrder()
		{
			_OverrideTabOrder(_shopTabs);
		}

		/// <summary>
		/// For VIP players, moves the first tab whose main type is Coin to the front; later Coin
		/// tabs stay where they are. For other players the order is left as it is and no earlier
		/// move is undone.
		/// </summary>
		private void _OverrideTabOrder(ShopTabs shopTabs)
		{
			if (AppCoreDatas.Instance.IsPlayerVIP)
			{
				Debug.Log("ShopManager: CAT yes VIP");
				int tabCount = shopTabs.tabs.Count;
				for(int i=0; i<tabCount; i++)
				{
					ShopTab shopTab = shopTabs.tabs[i];

					Debug.Log("ShopManager: CAT " + i + " " + shopTab.name);

					if (shopTab.shopTabContainsType == ShopItemType.Coin)
					{
						if (i != 0)
						{
							shopTabs.tabs.RemoveAt(i);
							shopTabs.tabs.Insert(0, shopTab);
						}

						break;
					}
				}
			}
		}

		/// <summary>
		/// Only a strict maximum wins; any tie gives None. For example, counts of 3 avatars, 3
		/// coins and 0 passes give None, while 4, 3 and 0 give Avatar.
		/// </summary>
		private ShopItemType _GetMaxItemsType(int contAvatar, int contCoin, int contVIPPass)
		{
			if(contAvatar > contCoin && contAvatar > contVIPPass)
				return ShopItemType.Avatar;
			if(contCoin > contAvatar && contCoin > contVIPPass)
				return ShopItemType.Coin;
			if(contVIPPass > contCoin && contVIPPass > contAvatar)
				return ShopItemType.PassVIP;
			return ShopItemType.None;
		}

		/// <summary>
		/// Splits on '_' and mutates the category: part 0 is the tab name, part 1 replaces the
		/// category name, and part 2 becomes the description. Any further parts are ignored, and a
		/// name without '_' is used whole as the tab name, leaving the category name as it was.
		/// </summary>
		private string _ParseSetCatInfosFormCatName(ShopCategory shopCat)
		{
			string[] catNameSplit = shopCat.name.Split(new char[]{'_'});

			if(catNameSplit.Length == 0)
				return null;

			string tabName = catNameSplit[0];

			if(catNameSplit.Length == 1)
				return tabName;

			shopCat.name = catNameSplit[1];

			if(catNameSplit.Length == 2)
				return tabName;

			shopCat.description = catNameSplit[2];

			return tabName;
		}



		// ******* HOUSTON STORE TO LOCAL DATA CONVERSION *******
		// ******************************************************

		#region STORE TO LOCAL

		// CONVERSION DICTIONARIES
		Dictionary<string, ShopItemType> _houstSupItemTypes = new Dictionary<string, ShopItemType>();
		Dictionary<int, WSManager.HoustonItem> _houstItemsById = new Dictionary<int, WSManager.HoustonItem>();

		/// <summary>
		/// Values of an item's "type" param, lowercased, that map to shop item flags; any other
		/// value adds no flag.
		/// </summary>
		private void _SetTranslationTools()
		{
			_houstSupItemTypes.Add("coin", ShopItemType.Coin);
			_houstSupItemTypes.Add("avatar", ShopItemType.Avatar);
			_houstSupItemTypes.Add("day", ShopItemType.OneDayVIP);
			_houstSupItemTypes.Add("month", ShopItemType.PassVIP);
		}

		/// <summary>
		/// Returns null for secondary items and for ids not kept by the last conversion; the lookup
		/// key is the item id, which equals the trade id.
		/// </summary>
		public WSManager.HoustonPrimaryTrade GetPrimaryTradeFromShopItem(ShopItem shopItemByID)
		{
			WSManager.HoustonPrimaryTrade primTrade = null;
			_houstPrimTradesById.TryGetValue(shopItemByID.id, out primTrade);

			return primTrade;
		}

		/// <summary>
		/// Clears all state from the previous build before converting. Items must be created before
		/// categories, which link to them by id. Promotions run next because they swap items inside
		/// category lists, followed by VIP filtering and finally the grid layout. The raw item
		/// table is only needed during conversion, so it is emptied at the end.
		/// </summary>
		private ShopCategories _ConvertHoustonStoreToShopCats(WSManager.HoustonStore store, Promos promos)
		{
			_shopItemByPrimTradeId.Clear();
			_shopItemByAvatarId.Clear();
			_houstPrimTradesById.Clear();
			_removedItems.Clear();
			_mainVIPCat = null;

			Dictionary<int, ShopItem> shopItemsById = new Dictionary<int, ShopItem>();
			_CreateShopItems(store, shopItemsById);

			ShopCategories shopCats = _CreateShopCats(store.category, shopItemsById);

			// Reset first, so a rebuild without targeted promos reports none.
			_promos = false;
			if (promos != null)
			{
				_ProcessShopItemsPromos(store.promos, shopItemsById, promos);
			}
				
			_vipState = AppCoreDatas.Instance.IsPlayerVIP;
			if(_vipState == true)
			{
				_RemoveVIPPassItems(shopCats.categories);
			}

			_SortTradesInCategories(shopCats.categories);
			_houstItemsById.Clear();

			return shopCats;
		}

		/// <summary>
		/// Trade ids must be unique across both stores, since every kept trade is added to the same
		/// dictionary and Dictionary.Add throws on a duplicate key.
		/// </summary>
		private void _CreateShopItems(WSManager.HoustonStore store, Dictionary<int, ShopItem> shopItemsById)
		{
			_ParseHoustonItems(store);

			int count = store.primaryStore.Count;
			for(int i=0; i<count; i++)
			{
				WSManager.HoustonPrimaryTrade primTrade = store.primaryStore[i];

				bool localFilterTrade = false;
				// Primary trades without purchase data or a product id cannot be bought through
				// the store and are skipped.
				if(primTrade.@for == null)
					continue;
				if(string.IsNullOrEmpty(primTrade.@for.product_id) == true && localFilterTrade == false)
					continue;
				
				// Only trades aimed at this OS and the player's tier are kept.
				if((_IsTargetedOS(primTrade) == false || _IsTierMatch(primTrade) == false) && localFilterTrade == false)
					continue;

				ShopItem shopItem = _ConvertHoustonTradeToItems(primTrade);
				shopItemsById.Add(shopItem.id, shopItem);
				_shopItemByPrimTradeId.Add(primTrade.trade_id, shopItem);
				_houstPrimTradesById.Add(primTrade.trade_id, primTrade);
			}

			count = store.secondaryStore.Count;
			for(int i=0; i<count; i++)
			{
				WSManager.HoustonSecondaryTrade secTrade = store.secondaryStore[i];

				// Secondary trades are filtered by OS and tier only.
				if(_IsTargetedOS(secTrade) == false || _IsTierMatch(secTrade) == false)
					continue;

				ShopItem shopItem = _ConvertHoustonTradeToItems(secTrade);
				shopItemsById.Add(shopItem.id, shopItem);
			}
		}

		/// <summary>
		/// Every store category becomes a ShopCategory, including out-of-date ones, which are only
		/// flagged here and dropped when tabs are built.
		/// </summary>
		private ShopCategories _CreateShopCats(List<WSManager.HoustonCategory> categories, Dictionary<int, ShopItem> shopItemsById)
		{
			ShopCategories shopCats = new ShopCategories();

			int catCount = categories.Count;
			for(int i=0; i<catCount; i++)
			{
				WSManager.HoustonCategory cat = categories[i];
				ShopCategory shopCat = _HoustonCatToShopCat(cat);
				shopCats.categories.Add(shopCat);

				// DateTime.Parse throws on a malformed date string.
				DateTime catStartDate = DateTime.Parse(cat.start_date);
				DateTime catEndDate = DateTime.Parse(cat.end_date);

				// The window includes both of its ends.
				shopCat.validDate = AppCoreDatas.Instance.Date >= catStartDate && AppCoreDatas.Instance.Date <= catEndDate;

				if(string.IsNullOrEmpty(cat.trades))
					continue;

				// The trades field holds a JSON array of trade ids, for example "[12,15]". Ids
				// whose trade was filtered out or is unknown are logged and skipped. An item
				// listed in two categories ends up pointing to the later one.
				List<int> catTradesID = JsonConvert.DeserializeObject<List<int>>(cat.trades);
				if(catTradesID == null)
					continue;

				int itemCount = catTradesID.Count;
				for(int j=0; j<itemCount; j++)
				{
					ShopItem item;
					if(shopItemsById.TryGetValue(catTradesID[j], out item))
					{
						shopCat.items.Add(item);
						item.category = shopCat;
					}
					else
					{
						Debug.Log("ShopManager: can't find ShopItem " + catTradesID[j] + " refenced in cat " + shopCat.name);
					}
				}
			}

			// Empties the static pool of layout lines once this build is finished.
			ListLineItems.DeleteItems();
			return shopCats;
		}

		/// <summary>
		/// Item ids must be unique; a duplicate would make Dictionary.Add throw. The VIP items are
		/// added afterwards, and only when the store lacks them.
		/// </summary>
		private void _ParseHoustonItems(WSManager.HoustonStore store)
		{
			_houstItemsById.Clear();

			int count = store.items.Count;
			for(int i=0; i<count; i++)
			{
				WSManager.HoustonItem item = store.items[i];
				_houstItemsById.Add(item.item_id, item);
			}

			_AddNewVIPpassItems();
		}

		/// <summary>
		/// Also registers the item's avatar index, hides avatars the player already owns, and
		/// queues the item's image URL for LoadItemCustomImages.
		/// </summary>
		private ShopItem _ConvertHoustonTradeToItems(WSManager.HoustonBaseTrade trade)
		{
			ShopItem item = _HoustonTradeToShopItem(trade);

			if(item.ContainAvatar)
			{
				if(_shopItemByAvatarId.ContainsKey(item.AvatarIndex) == false)
					_shopItemByAvatarId.Add(item.AvatarIndex, item);

				if(AppCoreDatas.Instance.UnlockedAvatars.IndexOf(item.AvatarIndex) != -1)
					item.hidden = true;
			}

			if(!String.IsNullOrEmpty(item.imageUrl))
			{
				if(_urls2ItemsTex.ContainsKey(item.imageUrl) == false)
					_urls2ItemsTex.Add(item.imageUrl, null);
			}

			return item;
		}

		private ShopCategory _HoustonCatToShopCat(WSManager.HoustonCategory cat)
		{
			return new ShopCategory{
				id = cat.category_id,
				name = cat.category_name
			};
		}

		/// <summary>
		/// The types are computed first because ContainAvatar depends on them. For a primary trade
		/// without get data, _GetShopItemTypes also builds that data, so it has to run before
		/// get.title is read below.
		/// </summary>
		private ShopItem _HoustonTradeToShopItem(WSManager.HoustonBaseTrade trade)
		{
			ShopItem item = new ShopItem();

			item.itemTypes 	= _GetShopItemTypes(trade);

			item.id 		= trade.trade_id;
			trade.SetForData(item);

			// The trade icon is the URL later fed to LoadItemCustomImages.
			item.imageUrl 	= trade.icon;
			item.order 		= trade.weight;
			item.tag 		= _GetTradeTag(trade);

			item.hidden 	= _IsHidden(trade);

			if(item.ContainAvatar)
				item.ParseSetAvatarIndex(trade.@get.title);

			item.size 		= _GetTradeSize(trade);

			return item;
		}

		/// <summary>
		/// Type flags are ORed across every item pack in the trade, and only the first recognised
		/// "type" param of each item counts. When a primary trade has no get data, VIP pass data is
		/// built from its product id first. A trade still without get data gives None.
		/// </summary>
		private ShopItemType _GetShopItemTypes(WSManager.HoustonBaseTrade trade)
		{
			if(trade.@get == null || trade.@get.items == null)
			{
				_AddNewVIPpassTradeData(trade as WSManager.HoustonPrimaryTrade);
				if(trade.@get == null || trade.@get.items == null)
					return ShopItemType.None;
			}

			ShopItemType itemType = ShopItemType.None;

			int tradeCount = trade.@get.items.Count;

			for(int i=0; i<tradeCount; i++)
			{
				WSManager.ItemsPack itemPack = trade.@get.items[i];
				WSManager.HoustonItem item;
				if(_houstItemsById.TryGetValue(itemPack.item_id, out item) && item.@params != null)
				{
					int count = item.@params.Count;
					for(int j=0; j<count; j++)
					{
						WSManager.HoustonParam param = item.@params[j];
						
						// Keys are compared case-insensitively; only params keyed "type" matter.
						if(param.key.ToLower() != "type")
							continue;
						
						ShopItemType shopItemType;
						if(_houstSupItemTypes.TryGetValue(param.value.ToLower(), out shopItemType))
						{
							itemType |= shopItemType;
							break;
						}
					}
				}
				else
				{
					Debug.LogError("ShopManager: can't find the item with id" + itemPack.item_id + " in the trade " + trade.trade_id);
				}
			}

			return itemType;
		}

		/// <summary>
		/// Builds consumable items whose "type" params, "day" and "month", map to OneDayVIP and
		/// PassVIP, so VIP trades patched below resolve to those flags.
		/// </summary>
		private void _AddNewVIPpassItems()
		{
			if(_houstItemsById.ContainsKey(s_itemDayId) == false)
			{
				WSManager.HoustonItem dayItem = new WSManager.HoustonItem
				{
					item_id = s_itemDayId,
					type = "consumable",
					title = "VIP day"
				};

				dayItem.@params = new List<WSManager.HoustonParam>
				{
					new WSManager.HoustonParam
					{
						key = "type",
						value = "day"
					}
				};

				_houstItemsById.Add(dayItem.item_id, dayItem);
			}

			if(_houstItemsById.ContainsKey(s_itemMonthId) == false)
			{
				WSManager.HoustonItem monthItem = new WSManager.HoustonItem
				{
					item_id = s_itemMonthId,
					type = "consumable",
					title = "VIP month"
				};

				monthItem.@params = new List<WSManager.HoustonParam>
				{
					new WSManager.HoustonParam
					{
						key = "type",
						value = "month"
					}
				};

				_houstItemsById.Add(monthItem.item_id, monthItem);
			}
		}

		/// <summary>
		/// Gives a primary trade without get data a single pack chosen from its lowercased product
		/// id: the day item with amount 1, or the month item with amount 1, 3 or 12. It also
		/// renames the icon. The get data is replaced before the switch, so an unrecognised id
		/// still leaves one pack behind, and the error is logged.
		/// </summary>
		private void _AddNewVIPpassTradeData(WSManager.HoustonPrimaryTrade vipTrade)
		{
			if(vipTrade == null)
				return;

			vipTrade.@get = new WSManager.HoustonGet();
			vipTrade.@get.items = new List<WSManager.ItemsPack>();

			// _CreateShopItems has already dropped primary trades without purchase data or product
			// id, so both are present here.
			string productId = vipTrade.@for.product_id.ToLower();
			WSManager.ItemsPack itemToAdd = new WSManager.ItemsPack();
			vipTrade.@get.items.Add(itemToAdd);

			switch(productId)
			{
				case "com.valdemex.justdancenow.t4.24.h":
					itemToAdd.item_id = s_itemDayId;
					itemToAdd.amount = 1;
					break;
				case "com.valdemex.justdancenow.t4.30.d.sub":
					itemToAdd.item_id = s_itemMonthId;
					itemToAdd.amount = 1;
					break;
				case "com.valdemex.justdancenow.t10.3.m.sub":
					itemToAdd.item_id = s_itemMonthId;
					itemToAdd.amount = 3;
					break;
				case "com.valdemex.justdancenow.t25.1.y.sub":
					itemToAdd.item_id = s_itemMonthId;
					itemToAdd.amount = 12;
					break;
				default:
					Debug.LogError("ShopManager: unknow VIP pass productid");
					return;
			}

			if(itemToAdd.item_id == s_itemDayId)
			{
				_ChangeVIPPassIconUrl(vipTrade, "VIPTrial");
			}
			else
			{
				_ChangeVIPPassIconUrl(vipTrade, "VIPPass");
			}

			Debug.Log("ShopManager: VIP pass trade " + productId + "successfully PATCHED !");
		}

		/// <summary>
		/// Replaces the file name between the last '/' and the last '.', keeping the directory and
		/// the extension. For example "a/b/pass_01.png" with "VIPPass" becomes "a/b/VIPPass.png".
		/// Without a slash or a dot, the icon is left unchanged.
		/// </summary>
		private void _ChangeVIPPassIconUrl(WSManager.HoustonPrimaryTrade vipTrade, string fileName)
		{
			string url = vipTrade.icon;

			int slashIndex = url.LastIndexOf('/');
			if(slashIndex == -1)
				return;

			int lastDotIndex = url.LastIndexOf('.');
			if(lastDotIndex == -1)
				return;

			url = url.Remove(slashIndex + 1, lastDotIndex - slashIndex - 1);

			url = url.Insert(slashIndex + 1, fileName);

			vipTrade.icon = url;
		}

		/// <summary>
		/// The lowercased OS argument must be "all" or "android"; a trade without args reads as an
		/// empty string and is therefore rejected.
		/// </summary>
		private bool _IsTargetedOS(WSManager.HoustonBaseTrade trade)
		{
			string targetedOS = _GetArgValue(trade, TradeArgIndex.OsArgIndex);

			return targetedOS == "all"
			|| targetedOS == "android";
		}

		/// <summary>
		/// The tier argument may list several tiers separated by commas, semicolons, dots, colons
		/// or spaces; one entry equal to the player's tier, or "all", is enough. For example "t1,
		/// t2" splits into "t1", "" and "t2". The argument is lowercased but compared against
		/// houstonTier as that value stands.
		/// </summary>
		private bool _IsTierMatch(WSManager.HoustonBaseTrade trade)
		{
			string tierArg 					= _GetArgValue(trade, TradeArgIndex.TierArgIndex);

			string[] tierSplits 			= tierArg.Split(new char[]{',',';','.',':',' '});

			int tierSplitCount = tierSplits.Length;
			for(int i=0; i < tierSplitCount; i++)
			{
				string trimString = tierSplits[i].Trim();

				if(	trimString == AppCoreDatas.Instance.houstonTier ||
					trimString == "all")
					return true;
			}

			return false;
		}

		private bool _IsHidden(WSManager.HoustonBaseTrade trade)
		{
			string hiddenArg 				= _GetArgValue(trade, TradeArgIndex.HiddenArgIndex);

			return hiddenArg == "hidden";
		}

		private ShopTag _GetTradeTag(WSManager.HoustonBaseTrade trade)
		{
			string tagVal = _GetArgValue(trade, TradeArgIndex.TagArgIndex);

			switch(tagVal)
			{
				case "new":
					return ShopTag.New;
				case "hot":
					return ShopTag.Hot;
				case "popular":
					return ShopTag.Popular;
				case "best":
					return ShopTag.Best;
				default:
					break;
			}

			return ShopTag.None;
		}

		/// <summary>
		/// Missing or one-character values give size 1, and so does a non-numeric tail. For example
		/// "c2" gives 2 and "cx" gives 1.
		/// </summary>
		private int _GetTradeSize(WSManager.HoustonBaseTrade trade)
		{
			string strSize 	= _GetArgValue(trade, TradeArgIndex.SizeArgIndex);

			if(String.IsNullOrEmpty(strSize) == true || strSize.Length < 2)
				return 1;

			// First char is a 'c', we have to remove it to convert chars to int
			string numberString = strSize.Substring(1);

			int tradeSize = 1;
			try
			{
				tradeSize = Convert.ToInt32(numberString);
			}
			catch (Exception)
			{
			}

			return tradeSize;
		}

		/// <summary>
		/// The value names the primary trade a promo trade replaces; -1 when it is missing or not a
		/// number, since an empty string makes Convert.ToInt32 throw.
		/// </summary>
		private int _GetPrimTradeId(WSManager.HoustonBaseTrade trade)
		{
			string strPrimId = _GetArgValue(trade, TradeArgIndex.PrimTradeId);

			int primId = -1;
			try
			{
				primId = Convert.ToInt32(strPrimId);
			}
			catch (Exception)
			{
			}

			return primId;
		}

		/// <summary>
		/// When args is present it must hold an entry at every position read, up to PrimTradeId at
		/// index 5; values are lowercased before comparison.
		/// </summary>
		private string _GetArgValue(WSManager.HoustonBaseTrade trade, TradeArgIndex index)
		{
			if(trade.args == null)
				return String.Empty;

			return trade.args[(int)index].ToLower();
		}
		#endregion

		// ******* PROMOS *******

		private void _ProcessShopItemsPromos(List<WSManager.HoustonPromo> promos, Dictionary<int, ShopItem> shopItemsByIds, Promos targetedPromos)
		{
			int promoCount = promos.Count;
			for(int i = 0; i < promoCount; i ++)
			{
				WSManager.HoustonPromo promo = promos[i];

				if(_IsPromoEnabled(promo, targetedPromos) == false)
					continue;

				double rebate = WSManager.ConvertToDouble(promo.rebate) / 100;
				double bonus = WSManager.ConvertToDouble(promo.bonus) / 100;

				int tradeIdCount = promo.trade_ids.Count;
				for (int j = 0; j < tradeIdCount; j++)
				{
					ShopItem shopItem;
					if(shopItemsByIds.TryGetValue(promo.trade_ids[j], out shopItem))
					{
						if(shopItem.primary)
							_ProcessPrimaryShopItemPricePromos(shopItem, promo);

						if(shopItem.primary == false || bonus != 0)
							_ProcessSecondaryShopItemPromos(shopItem, promo, rebate, bonus);
					}
					else
					{
						Debug.Log("ShopManager: processing promo, can't find trade with id: "+ promo.trade_ids[j]);
					}
				}
			}
		}

		/// <summary>
		/// Enabled when today falls inside the inclusive date window and the promo id appears in
		/// the targeted list.
		/// </summary>
		private bool _IsPromoEnabled(WSManager.HoustonPromo promo, Promos targetedPromos)
		{
			DateTime startDate = DateTime.Parse(promo.start_date);
			DateTime endDate = DateTime.Parse(promo.end_date);
			DateTime today = AppCoreDatas.Instance.Date;

			if(today < startDate || today > endDate)
				return false;

			int count = targetedPromos.data.Count;
			for(int i=0; i<count; i++)
			{
				PromosData p = targetedPromos.data[i];
				if(promo.promo_id == p.promo_id)
					return true;
			}

			return false;
		}

		/// <summary>
		/// The promo trade's PrimTradeId argument names the original trade. The original is hidden,
		/// and the promo item takes its slot in the original's category list, or is appended if the
		/// original is no longer listed. originalItem lets ComputePrice report the original price,
		/// and pricePromo is set only when the two prices differ.
		/// </summary>
		private void _ProcessPrimaryShopItemPricePromos(ShopItem promoShopItem, WSManager.HoustonPromo promo)
		{
			WSManager.HoustonPrimaryTrade promoTrade = null;
			_houstPrimTradesById.TryGetValue(promoShopItem.id, out promoTrade);
			int primId = _GetPrimTradeId(promoTrade);

			if(primId == -1)
			{
				Debug.LogError("ShopManager: can't find original trade id linked with trade " + promoTrade.trade_id);
				return;
			}

			WSManager.HoustonPrimaryTrade originalTrade = null;
			_houstPrimTradesById.TryGetValue(primId, out originalTrade);

			if(originalTrade == null)
			{
				Debug.LogError("ShopManager: can't find original trade with id " + primId);
				return;
			}

			ShopItem originalShopItem = null;
			_shopItemByPrimTradeId.TryGetValue(originalTrade.trade_id, out originalShopItem);

			if(originalShopItem == null)
			{
				Debug.LogError("ShopManager: can't find original shop item with id " + primId);
				return;
			}

			_promos = true;

			// Hide the original trad
			originalShopItem.hidden = true;
			List<ShopItem> originalList = originalShopItem.category.items;

			// show the promoted trad
			promoShopItem.hidden = false;
			// The promo item leaves its own category before the index lookup, because when both
			// share a list the removal would shift the original's position.
			if(promoShopItem.category != null)
				promoShopItem.category.items.Remove(promoShopItem);
			int originalIndex = originalList.IndexOf(originalShopItem);
			if(originalIndex != -1)
				originalList[originalIndex] = promoShopItem;
			else
				originalList.Add(promoShopItem);
			promoShopItem.category = originalShopItem.category;

			promoShopItem.originalItem = originalShopItem;

			promoShopItem.pricePromo = promoShopItem.price == originalShopItem.price ? false : true;
		}

		/// <summary>
		/// Sets _promos from this item's rebate and bonus. For example, a price of 100 with a 0.2
		/// rebate gives 80. A quantity of 50 with a 0.25 bonus gives 50 + (int)12.5 = 62, the bonus
		/// part being truncated.
		/// </summary>
		private void _ProcessSecondaryShopItemPromos(ShopItem shopItem,WSManager.HoustonPromo promo, double rebate, double bonus)
		{
			bool rebatePromo = rebate != 0;
			bool bonusPromo = bonus != 0;

			_promos = rebatePromo || bonusPromo;

			if (rebatePromo)
			{
				shopItem.newPrice = shopItem.price - (shopItem.price * rebate);
				shopItem.pricePromo = rebatePromo;
			}

			if(bonusPromo)
			{
				shopItem.newQuantity = (shopItem.quantity + ((int) (shopItem.quantity * bonus)));
				shopItem.quantityPromo = bonusPromo;
			}
		}


		// ******* AVATARS PROCESS *******

		private void _RemoveBoughtAvatars()
		{
			ShopCategory shopCat = null;

			List<int> avatarIndexes = AppCoreDatas.Instance.UnlockedAvatars;

			int count = avatarIndexes.Count;
			for(int i=0; i<count; i++)
			{
				ShopItem itemToSwitch = null;
				if(_shopItemByAvatarId.TryGetValue(avatarIndexes[i], out itemToSwitch))
				{
					if(itemToSwitch.hidden == false)
					{
						itemToSwitch.hidden = true;
						
						itemToSwitch.category.items.Remove(itemToSwitch);

						if(shopCat != null && shopCat != itemToSwitch.category)
							_SortTradesInCatBasedOnSize(shopCat.items);

						shopCat = itemToSwitch.category;
					}
				}
			}

			if(shopCat != null)
				_SortTradesInCatBasedOnSize(shopCat.items);
		}


		// ******* VIP PASS *******

		public void ManageVIPPasses()
		{
			if(_shopTabs == null || AppCoreDatas.Instance.IsPlayerVIP == _vipState)
				return;
			_vipState = AppCoreDatas.Instance.IsPlayerVIP;

			List<ShopCategory> shopCats = new List<ShopCategory>();
			int tabCount = _shopTabs.tabs.Count;
			for(int i=0, catCount=0; i<tabCount; i++)
			{
				ShopTab shopTab = _shopTabs.tabs[i];
				
				catCount = shopTab.categories.Count;
				for(int j=0; j<catCount; j++)
				{
					shopCats.Add(shopTab.categories[j]);
				}
			}

			if(_vipState == true)
			{
				_RemoveVIPPassItems(shopCats);
			}
			else
			{
				_ReAddVIPPass();
			}

			_SortTradesInCategories(shopCats);
			_ManageEmptyTabsAndCats(_shopTabs);
		}

		/// <summary>
		/// Clears the previous removal records before removing. The category losing the most passes
		/// gets the VIP message; on a tie the first one keeps it, because the comparison is strict.
		/// </summary>
		public void _RemoveVIPPassItems(List<ShopCategory> shopCats)
		{
			_removedItems.Clear();
			int highestCount = 0;
			int catCount = shopCats.Count;
			for(int i=0; i<catCount; i++)
			{
				ShopCategory shopCat = shopCats[i];

				int nbrRemoveVIP = _RemoveVIPPassInList(shopCat.items, _removedItems);
				if(nbrRemoveVIP > highestCount)
				{
					_mainVIPCat = shopCat;
					highestCount = nbrRemoveVIP;
				}
			}

			if(_mainVIPCat != null)
				_mainVIPCat.vipMessage = true;
		}

		/// <summary>
		/// One-day VIP items are removed too, because they carry the PassVIP bit; hidden ones stay.
		/// The recorded index is the position in the already-shortened list. For example, in [A,
		/// V1, V2, B] both V1 and V2 are recorded at index 1.
		/// </summary>
		private int _RemoveVIPPassInList(List<ShopItem> items, List<RemovedShopItem> removedItems)
		{
			int nbrRemoveVIP = 0;
			for(int j = 0; j < items.Count; j ++)
			{
				ShopItem item = items[j];

				if(item.ContainPassVIP && !item.hidden)
				{
					removedItems.Add(new RemovedShopItem{ item = item, index = j, list = items });
					nbrRemoveVIP ++;
					items.RemoveAt(j);
					j --;
				}
			}
			return nbrRemoveVIP;
		}

		/// <summary>
		/// Inserts back in reverse removal order, so the recorded indexes line up again. Continuing
		/// the example, V2 goes to index 1 giving [A, V2, B], then V1 goes to index 1 giving [A,
		/// V1, V2, B].
		/// </summary>
		private void _ReAddVIPPass()
		{
			for(int i=_removedItems.Count-1; i>=0; i--)
			{
				RemovedShopItem remItem = _removedItems[i];
				remItem.list.Insert(remItem.index, remItem.item);
			}
			_removedItems.Clear();
			if(_mainVIPCat != null)
				_mainVIPCat.vipMessage = false;
		}

		// ******* PRICE VIP PASS *******

		public void ComputeVIPPassPriceInfos()
		{
			string currency = string.Empty;
			bool currPre = false;
			bool currSpace = false;
			bool comma = false;

			_vipShopItem = _ComputeVIPPassSaving(ref currency, ref currPre, ref currSpace, ref comma);
			_ComputeFormatedIntroPriceMessage(_vipShopItem, currency, currPre, currSpace, comma);
		}

		/// <summary>
		/// Collects the visible multi-period VIP passes, leaving out one-day ones, from visible
		/// categories. The reference is the pass with the smallest non-zero quantity, and savings
		/// are measured against its yearly cost. For example, a reference of 1 at 10 gives 120 a
		/// year; a pass of 12 at 60 gives 5 per unit and 60 a year, so it saves 60.
		/// </summary>
		private List<ShopItem> _ComputeVIPPassSaving(ref string currency, ref bool currPre, ref bool currSpace, ref bool comma)
		{
			Debug.Log("ShopManager: VIPPassSaving> Start");
			List<ShopItem> vipPasses = new List<ShopItem>();

			ShopItem vipPassPriceRef = null;

			int tabCount = _shopTabs.tabs.Count;
			comma = false;
			for(int i=0, catCount=0, itemCount=0; i<tabCount; i++)
			{
				ShopTab shopTab = _shopTabs.tabs[i];

				catCount = shopTab.categories.Count;
				for(int j=0; j<catCount; j++)
				{
					ShopCategory shopCat = shopTab.categories[j];

					if(!shopCat.hidden)
					{
						itemCount = shopCat.items.Count;

						for(int k=0; k<itemCount; k++)
						{
							ShopItem item = shopCat.items[k];
							if(item.hidden || item.ContainPassVIP == false || item.IsOneDayVIP)
								continue;

							vipPasses.Add(item);
							
							if(vipPassPriceRef == null || item.quantity < vipPassPriceRef.quantity)
							{
								if(item.quantity != 0)
									vipPassPriceRef = item;
							}
							
							string currentPrice = item.formatedPrice;
							// One formatted price containing a comma is enough to format every
							// computed price with a comma separator.
							if(!string.IsNullOrEmpty(currentPrice) && comma == false && currentPrice.IndexOf(',') != -1)
							{
								Debug.Log("ShopManager: VIPPassSaving> we found a price with a COMMA separator");
								comma = true;
							}	
						}
					}
				}
			}

			if(vipPassPriceRef == null)
			{
				Debug.LogError("ShopManager: VIPPassSaving> we didn't find a SMALLER vip pass");
				return vipPasses;
			}
			
			double year = _ComputeVIPYearPrice(vipPassPriceRef);
			
			Debug.Log("ShopManager: VIPPassSaving> the most expansive/month VIP pass is " + GetPrimaryTradeFromShopItem(vipPassPriceRef).@for.product_id);
			
			int count = vipPasses.Count;
			for(int i=0; i<count; i++)
			{
				ShopItem item = vipPasses[i];
				
				// Price per unit of quantity; for promo items ComputePrice uses the original
				// item's price.
				item.vipPassPriceMonth = _ComputeVIPMonthPrice(item);
				
				if(vipPassPriceRef != item)
				{
					item.vipPassSaving = year - _ComputeVIPYearPrice(item);
				}
			}

			// The reference pass's formatted store price supplies the currency symbol and its
			// position.
			string template = vipPassPriceRef.formatedPrice.Trim();
			Debug.Log("ShopManager: VIPPassSaving> template is \"" + template + "\"");
			
			_ComputeCurrencyPositionData(template, out currency, out currPre, out currSpace);
			
			int count2 = vipPasses.Count;
			for(int i=0; i<count2; i++)
			{
				ShopItem item = vipPasses[i];
				
				if(vipPassPriceRef != item)
				{
					item.vipPassSavingFormated = _ComputeFormatedPrice(item.vipPassSaving, currency, currPre, currSpace, comma);
				}
				
				item.vipPassPriceMonthFormated = _ComputeFormatedPrice(item.vipPassPriceMonth, currency, currPre, currSpace, comma);
				
				_LogVIPPass(item);
			}
			
			Debug.Log("ShopManager: VIPPassSaving> End");

			return vipPasses;
		}

		/// <summary>
		/// The period count is the number of units times the number of periods; a count of zero or
		/// less is logged and skipped. Free trials use string 3535 with that count, or 3534 for a
		/// single period. Paid intro offers pass the formatted price, plus the count when above 1,
		/// to string 3531 for yearly periods, or otherwise to 3530 or 3529.
		/// </summary>
		private void _ComputeFormatedIntroPriceMessage(List<ShopItem> vipPasses, string currency, bool currPre, bool currSpace, bool comma)
		{
			Localization.LocalizationManager l = Localization.LocalizationManager.Instance;

			foreach(ShopItem vipPass in vipPasses)
			{
				if(vipPass.introPriceDatas == null)
					continue;

				StoreProductDiscount intro = vipPass.introPriceDatas;

				Debug.Log("ShopManager: intro price> formattedPrice " + intro.formattedPrice);
				Debug.Log("ShopManager: intro price> currency_iso " + intro.currency_iso);
				Debug.Log("ShopManager: intro price> price " + intro.price);
				Debug.Log("ShopManager: intro price> paymentMode " + intro.paymentMode);
				Debug.Log("ShopManager: intro price> subscriptionPeriod " + intro.subscriptionPeriod);
				Debug.Log("ShopManager: intro price> numberOfperiods " + intro.numberOfperiods);
				Debug.Log("ShopManager: intro price> numberOfUnits " + intro.numberOfUnits);

				int numberMonth = intro.numberOfUnits * intro.numberOfperiods;

				if (numberMonth <= 0)
				{
					Debug.LogWarning("ShopManager: intro price period length is " + numberMonth);
					continue;
				}

				List<object> keywordsToAdd = new List<object>();

				if (intro.paymentMode.ToLower() == "freetrial")
				{
					if (numberMonth > 1)
					{
						keywordsToAdd.Add(numberMonth.ToString());
						vipPass.introPriceText = l.GetLocalizedString(3535, keywordsToAdd);
					}
					else
					{
						vipPass.introPriceText = l.GetLocalizedString(3534);
					}
				}
				else
				{
					string introPriceFormated = _ComputeFormatedPrice(intro.price, currency, currPre, currSpace, comma);
					Debug.Log("ShopManager: intro price, formated price " + introPriceFormated);

					keywordsToAdd.Add(introPriceFormated);

					if (numberMonth > 1)
					{
						keywordsToAdd.Add(numberMonth.ToString());
					}

					if (intro.subscriptionPeriod.ToLower() == "year")
					{
						vipPass.introPriceText = l.GetLocalizedString(3531, keywordsToAdd);
					}
					else
					{
						if (numberMonth > 1)
						{
							vipPass.introPriceText = l.GetLocalizedString(3530, keywordsToAdd);
						}
						else
						{
							vipPass.introPriceText = l.GetLocalizedString(3529, keywordsToAdd);
						}
					}
				}

				Debug.Log("ShopManager: intro price, formated message " + intro.numberOfUnits);
			}
		}

		/// <summary>
		/// Finds the currency in the template, whether it leads, and whether a separator character
		/// sits between it and the number. For example "9,99 €" gives "€", not leading, with a
		/// space; "$9.99" gives "$", leading, with no space.
		/// </summary>
		private static bool _ComputeCurrencyPositionData(string template, out string currency, out bool pre, out bool space)
		{
			currency = string.Empty;
			pre = false;
			space = false;

			if(_ComputeCurrency(template, ref currency) == false)
				return false;

			int index = template.IndexOf(currency);
			if(index == -1)
				return false;

			pre = index == 0;

			// if there is a space separator next to the currency, we take it in account !
			int indexCheck = pre == true ? currency.Length : index-1 ;
			// Char.IsSeparator also accepts non-breaking spaces, which formatted store prices may
			// contain.
			space = Char.IsSeparator(template[indexCheck]);

			Debug.Log("ShopManager: VIPPassSaving> currency formatting> currPre:" + pre + " spaceIndexCheck:" + indexCheck + " space:" + space);

			return true;
		}

		/// <summary>
		/// The currency is the first run of characters that are neither digits, whitespace, '.' nor
		/// ','. For example "US$ 4.99" gives "US$"; a template holding only digits and separators
		/// gives false.
		/// </summary>
		private static bool _ComputeCurrency(string template, ref string currency)
		{
			int length = template.Length;
			int currStart = 0;
			
			for(;currStart < length; currStart++)
			{
				char c = template[currStart];
				
				if(Char.IsDigit(c) == false && Char.IsWhiteSpace(c) == false &&
					c != '.' && c != ',')
				{
					break;
				}
			}
			
			if(currStart == length)
			{
				Debug.Log("ShopManager: VIPPassSaving> we didn't find any currency in the template");
				return false;
			}

			int currEnd = currStart + 1;
			
			for(;currEnd < length; currEnd++)
			{
				char c = template[currEnd];
				
				if(Char.IsDigit(c) == true || Char.IsWhiteSpace(c) == true ||
					c == '.' || c == ',')
				{
					break;
				}
			}
			
			currency = template.Substring(currStart, currEnd - currStart);
			
			Debug.Log("ShopManager: VIPPassSaving> currency: " + currency);

			return true;
		}
		
		/// <summary>
		/// The "0.00" format uses the current culture's decimal separator, and the comma flag then
		/// forces ','. For example 4.5 with "€", not leading, with space and comma gives "4,50 €".
		/// </summary>
		private static string _ComputeFormatedPrice(double price, string currency, bool currencyIsPre, bool withSpace, bool comma)
		{
			string priceString = price.ToString("0.00");

			if(comma)
				priceString = priceString.Replace('.', ',');

			if(currencyIsPre)
				return currency + (withSpace ? " " : string.Empty) + priceString;
			else
				return priceString + (withSpace ? " " : string.Empty) + currency;
		}
		
		private double _ComputeVIPMonthPrice(ShopItem item)
		{
			return item.ComputePrice() / item.quantity;
		}
		
		private double _ComputeVIPYearPrice(ShopItem item)
		{
			return _ComputeVIPMonthPrice(item) * 12;
		}
		
		private void _LogVIPPass(ShopItem vipPass)
		{
			Debug.Log("ShopManager: VIPPassSaving> productId: " + GetPrimaryTradeFromShopItem(vipPass).@for.product_id);
			Debug.Log("ShopManager: VIPPassSaving> price: " + vipPass.price + " formated: " + vipPass.formatedPrice);
			Debug.Log("ShopManager: VIPPassSaving> price/month: " + vipPass.vipPassPriceMonth + " formated: " + vipPass.vipPassPriceMonthFormated);
			Debug.Log("ShopManager: VIPPassSaving> saving: " + vipPass.vipPassSaving + " formated: " + vipPass.vipPassSavingFormated);
		}

		// **************************** GRID MANAGMENT ****************************

		private void _SortTradesInCategories(List<ShopCategory> shopCats)
		{
			int catCount = shopCats.Count;
			for(int i=0; i<catCount; i++)
			{
				_SortTradesInCatBasedOnSize(shopCats[i].items);
			}
		}

		/// <summary>
		/// Builds rows of three slots: each size-3 and each size-2 item opens its own row, and each
		/// size-1 item fills the first row that is not full. The passes below then rewrite item
		/// sizes to close gaps, and the list is refilled in row order. For example sizes 2,1,1,3
		/// first form the rows 3 | 21 | 1.
		/// </summary>
		private void _SortTradesInCatBasedOnSize(List<ShopItem> shopItems)
		{
			if(shopItems.Count == 0)
				return;

			ListLineItems listItems = new ListLineItems();
			shopItems.ForEach( (it) => { if(it.size == 3) listItems.AddNewline(it); });
			shopItems.ForEach( (it) => { if(it.size == 2) listItems.AddNewline(it); });
			shopItems.ForEach( (it) => { if(it.size == 1) listItems.AddSizeOne(it); });

			listItems.ProcessSetOf1();
			listItems.ProcessHolesSpecial2();
			listItems.ProcessHoles();

			listItems.Manage1LineCase();
			listItems.Manage21Permutations();

			shopItems.Clear();
			listItems.GetItems(shopItems);
			// Returns the rows to the shared pool for the next category.
			listItems.Clear();
		}


		/// <summary>
		/// One grid row of up to three items, filled left to right; a size total of 3 means the row
		/// is full.
		/// </summary>
		private class LineItems
		{
			// ******* DATAS *******
			private const int nbItems = 3;
			public ShopItem[] items = new ShopItem[nbItems];

			// ******* CONSTRUCTORS *******
			public LineItems()
			{
				Clear();
			}
			
			// ******* MANIPS  *******
			public void Add(ShopItem item)
			{
				for(int i=0; i<nbItems; i++)
				{
					if(items[i] == null)
					{
						items[i] = item;
						break;
					}
				}
			}

			/// <summary>
			/// Takes items from the front of the list until three are taken or their sizes add up
			/// to 3. For example, from sizes 2,1,1,2 one row takes 2,1 and the next takes 1,2. The
			/// list must hold enough items, or indexing it throws.
			/// </summary>
			public void Move(List<ShopItem> newItems)
			{
				Clear();

				int totalSizes = 0;
				for(int i=0; i<nbItems; i++)
				{
					ShopItem item = newItems[0];
					newItems.RemoveAt(0);
					items[i] = item;

					totalSizes += item.size;
					if(totalSizes == nbItems)
						break;
				}
			}

			/// <summary>
			/// Stops at the first empty slot, relying on slots being filled left to right.
			/// </summary>
			public void GetItems(List<ShopItem> items)
			{
				for(int i=0; i<nbItems; i++)
				{
					ShopItem item = this.items[i];
					if(item != null)
					{
						items.Add(item);
					}
					else
					{
						return;
					}
				}
			}

			public void Clear()
			{
				for(int i=0; i<nbItems; i++)
				{
					items[i] = null;
				}
			}

			public int Count()
			{
				int count = 0;
				for(int i=0; i<nbItems; i++)
				{
					if(items[i] != null)
						count++;
				}
				return count;
			}

			public int TotalSize()
			{
				int size = 0;
				for(int i=0; i<nbItems; i++)
				{
					ShopItem item = items[i];
					if(item != null)
						size += item.size;
				}
				return size;
			}

			public bool IsFull()
			{
				return TotalSize() == 3;
			}

			// ******* DEBUG *******
			public override string ToString()
			{
				string str = string.Empty;
				for(int i=0; i<nbItems; i++)
				{
					ShopItem item = items[i];
					if(item != null)
						str += item.size;
				}
				return str;
			}
		}

		/// <summary>
		/// The rows of one category plus the passes that resize items to fill gaps. Rows come from
		/// a static pool, and _toolsList is a static scratch list shared by all passes.
		/// </summary>
		private class ListLineItems
		{
			private List<LineItems> lines = new List<LineItems>();

			private static int[] _sizes21			= new int[]{ 2, 1 };
			private static int[] _sizes111			= new int[]{ 1, 1, 1 };
			private static int[] _sizes2112			= new int[]{ 2, 1, 1, 2 };
			private static int[] _sizes21111		= new int[]{ 2, 1, 1, 1, 1 };

			private static Stack<LineItems> s_poolLines = new Stack<LineItems>();

			// ******* CONSTRUCTORS *******
			public ListLineItems()
			{
			}

			// ******* MANIPS  *******


			public void AddNewline(ShopItem item)
			{
				LineItems line = _CreateLine();
				line.Add(item);
				lines.Add(line);
			}

			public void AddSizeOne(ShopItem item)
			{
				int count = lines.Count;
				for(int i=0; i<count; i++)
				{
					LineItems line = lines[i];
					if(line.IsFull() == false)
					{
						line.Add(item);
						return;
					}
				}

				AddNewline(item);
			}

			private void RemoveLast()
			{
				_DeleteLine(lines.Count - 1);
			}

			public void GetItems(List<ShopItem> items)
			{
				int count = lines.Count;
				for(int i=0; i<count; i++)
				{
					lines[i].GetItems(items);
				}
			}

			/// <summary>
			/// Finds the first run of at least two consecutive rows of three size-1 items, with at
			/// least one row after it. It gathers the run's items and the last row's items, makes
			/// the first gathered item size 2 (and the fourth too, unless the last row held two
			/// size-1 items), and redistributes them from the run's first row onward. For example
			/// 111|111|11 becomes 21|111|111.
			/// </summary>
			public void ProcessSetOf1()
			{
				int firstSet = -1;

				int count = lines.Count;
				for(int i=0; i<count; i++)
				{
					LineItems line = lines[i];
					if(line.Count() == 3 && line.TotalSize() == 3)
					{
						firstSet = i;
						break;
					}
				}

				if(firstSet == -1 || firstSet == count-1)
					return;

				int firstSetTmp = firstSet++;
				int nbSet = 1;

				for(; firstSet<count; firstSet++)
				{
					LineItems line = lines[firstSet];
					if(line.Count() == 3 && line.TotalSize() == 3)
					{
						nbSet++;
					}
					else
					{
						break;
					}
				}

				if(nbSet < 2 || firstSet == count)
					return;

				LineItems lastLine = lines[lines.Count-1];
				bool oneSize = lastLine.Count() == 2 && lastLine.TotalSize() == 2;

				for(int i=0; i<nbSet; i++)
				{
					LineItems line = lines[firstSetTmp + i];
					line.GetItems(_toolsList);
					line.Clear();
				}

				lastLine.GetItems(_toolsList);
				lastLine.Clear();

				_toolsList[0].size = 2;
				if(oneSize == false)
				{
					_toolsList[3].size = 2;
				}

				for(int i=0; i<nbSet+1; i++)
				{
					LineItems line = lines[firstSetTmp + i];
					line.Move(_toolsList);
				}
			}

			/// <summary>
			/// Merges a run of at least two consecutive rows that each hold a single size-2 item.
			/// Half the run's rows, rounded down, are kept; sizes cycle 2,1,1,2, and with an odd
			/// run the last three items become size 1. For example, 2 rows give 21, 3 rows give
			/// 111, 4 rows give 21|12 and 5 rows give 21|111.
			/// </summary>
			public bool ProcessHolesSpecial2()
			{
				int firstSet = -1;

				int count = lines.Count;
				for(int i=0; i<count; i++)
				{
					LineItems line = lines[i];
					if(line.Count() == 1 && line.TotalSize() == 2)
					{
						firstSet = i;
						break;
					}
				}

				if(firstSet == -1 || firstSet == count-1)
					return false;

				int firstSetTmp = firstSet++;
				int nbSet = 1;

				for(; firstSet<count; firstSet++)
				{
					LineItems line = lines[firstSet];
					if(line.Count() == 1 && line.TotalSize() == 2)
					{
						nbSet++;
					}
					else
					{
						break;
					}
				}

				if(nbSet < 2)
					return false;

				for(int i=0; i<nbSet; i++)
				{
					LineItems line = lines[firstSetTmp + i];
					line.GetItems(_toolsList);
				}

				int linesToDelete = nbSet/2;

				for(int i=0, curCount=nbSet-linesToDelete; i<curCount; i++)
				{
					lines.RemoveAt(firstSetTmp);
				}

				bool isOdd = nbSet%2 != 0;
				int maxIndex = isOdd ? nbSet-3 : nbSet;

				for(int i=0; i<maxIndex; i++)
				{
					_toolsList[i].size = _sizes2112[i%4];
				}

				if(isOdd)
				{
					for(int i=0; i<3; i++)
					{
						_toolsList[nbSet-1-i].size = 1;
					}
				}

				for(int i=0; i<linesToDelete; i++)
				{
					LineItems line = lines[firstSetTmp + i];
					line.Clear();
					line.Move(_toolsList);
				}

				return true;
			}

			public void ProcessHoles()
			{
				bool loop;
				do
				{
					loop = _ProcessHoles();
				}while(loop == true);
			}

			/// <summary>
			/// Works on the last two rows while either is not full. With 2 or 3 items in total they
			/// merge into one row sized 21 or 111; with 4 or 5 they become 21|12 or 21|111. For
			/// example 3|2|1 first gives 3|21, whose last two rows are full, which ends the loop.
			/// </summary>
			private bool _ProcessHoles()
			{
				if(lines.Count < 2)
					return false;

				LineItems lastLine1 = lines[lines.Count - 2];
				LineItems lastLine2 = lines[lines.Count - 1];

				if(lastLine1.IsFull() == true &&
				   lastLine2.IsFull() == true)
					return false;

				lastLine1.GetItems(_toolsList);
				lastLine2.GetItems(_toolsList);

				int totalCount = lastLine1.Count() + lastLine2.Count();

				switch(totalCount)
				{
					case 2: // Trick 1
					case 3: // Trick 2
						RemoveLast();
						_SetSizes(_toolsList, totalCount == 2 ? _sizes21 : _sizes111);

						lastLine1.Move(_toolsList);

						break;

					case 4: // Trick 3
					case 5: // Trick 4
						_SetSizes(_toolsList, totalCount == 4 ? _sizes2112 : _sizes21111);

						lastLine1.Move(_toolsList);
						lastLine2.Move(_toolsList);

						break;

					default:
						break;
				} 

				return true;
			}

			/// <summary>
			/// A category that fits in one row is stretched across all three slots: one item
			/// becomes size 3, two become 2 and 1, and three become 1 each.
			/// </summary>
			public void Manage1LineCase()
			{
				if(lines.Count != 1)
					return;

				lines[0].GetItems(_toolsList);

				switch(_toolsList.Count)
				{
					case 1:
						_toolsList[0].size = 3;
						break;
					case 2:
						_SetSizes(_toolsList, _sizes21);
						break;
					case 3:
						_SetSizes(_toolsList, _sizes111);
						break;
				}

				_toolsList.Clear();
			}

			/// <summary>
			/// Within the first run of consecutive two-item rows, sizes cycle 2,1,1,2 so that
			/// neighbouring rows alternate between 21 and 12. Only sizes change; the items keep
			/// their places.
			/// </summary>
			public void Manage21Permutations()
			{
				int firstIndex = -1;

				int count = lines.Count;
				for(int i=0; i<count; i++)
				{
					LineItems line = lines[i];

					if(line.Count() == 2)
					{
						firstIndex = i;
						line.GetItems(_toolsList);
						break;
					}
				}

				if(_toolsList.Count == 0)
					return;

				firstIndex++;

				for(; firstIndex<count; firstIndex++)
				{
					LineItems line = lines[firstIndex];
					if(line.Count() == 2)
					{
						line.GetItems(_toolsList);
					}
					else
					{
						break;
					}
				}

				for(int i=0; i<_toolsList.Count; i++)
				{
					_toolsList[i].size = _sizes2112[i%4];
				}

				_toolsList.Clear();
			}


			/// <summary>
			/// The sizes array must be at least as long as the item list.
			/// </summary>
			private void _SetSizes(List<ShopItem> items, int[] sizes)
			{
				for(int i=0; i < items.Count; i++)
				{
					items[i].size = sizes[i];
				}
			}

			// ******* POOL  *******

			LineItems _CreateLine()
			{
				LineItems line;

				if(s_poolLines.Count > 0)
				{
					line = s_poolLines.Pop();
					line.Clear();
				}
				else
				{
					line = new LineItems();
				}

				return line;
			}

			public void Clear()
			{
				int count = lines.Count;
				for(int i=0; i<count; i++)
				{
					s_poolLines.Push(lines[i]);
				}

				lines.Clear();
			}

			/// <summary>
			/// Empties the shared pool of rows.
			/// </summary>
			public static void DeleteItems()
			{
				s_poolLines.Clear();
			}

			private void _DeleteLine(int index)
			{
				LineItems line = lines[index];
				lines.RemoveAt(index);
				s_poolLines.Push(line);
			}

			// ******* DEBUG  *******

			public override string ToString()
			{
				string str = string.Empty;
				if(lines != null)
				{
					for(int i=0; i<lines.Count; i++)
					{
						if(i > 0)
							str += "|";
						str += lines[i].ToString();
					}
				}
				return str;
			}


			private static List<ShopItem> _toolsList = new List<ShopItem>();
		}


		// ******* COMPLEXE TYPES *******
		// DEPENDANCES: LineItems, ListLineItems
		#region SHOP TYPES

		public class ShopTabs
		{
			public List<ShopTab> tabs;
		}

		public class ShopTab
		{
			public int id = 0;
			public string name;
			public int order = 0;
			public string imageUrl;

			public List<ShopCategory> categories = new List<ShopCategory>();
			public bool hidden = false;
			public ShopItemType shopTabContainsType = ShopItemType.None;
			/// <summary>
			/// True as soon as any category holds a primary item.
			/// </summary>
			public bool ContainsPrimaryItems()
			{
				int catCount = categories.Count;
				for(int i=0; i<catCount; i++)
				{
					ShopCategory shopCat = categories[i];
					int itemCount = shopCat.items.Count;
					for(int j=0; j<itemCount; j++)
					{
						ShopItem item = shopCat.items[j];
						if(item.primary)
						{
							return true;
						}
					}
				}

				return false;
			}
		}

		public class ShopCategories
		{
			public List<ShopCategory> categories = new List<ShopCategory>();
		}

		public class ShopCategory
		{
			public int id = 0;
			public string name;
			public string description;
			public int order = 0;
			public int sizeType = 1;
			public string imageUrl;
			public bool validDate = false;
			public bool vipMessage = false;
			public bool hidden = false;

			public List<ShopItem> items = new List<ShopItem>();

			public void CalculateMainContainedItems(ref int countAvatar, ref int countCoin, ref int countVIPPAss)
			{
				int itemCount = items.Count;
				for(int i=0; i<itemCount; i++)
				{
					ShopItem item = items[i];
					
					if(item.ContainAvatar)
						countAvatar ++;
					
					if(item.ContainCoin)
						countCoin ++;
					
					if(item.ContainPassVIP)
						countVIPPAss ++;
				}
			}

			/// <summary>
			/// Exact comparison: an item with combined flags matches only that combined value.
			/// </summary>
			public int CountHowMuchItemFromType(ShopItemType shopItemType)
			{
				int nbItemFromShopType = 0;

				int itemCount = items.Count;
				for(int i=0; i<itemCount; i++)
				{
					ShopItem item = items[i];

					if(item.itemTypes == shopItemType)
						nbItemFromShopType ++;
				}

				return nbItemFromShopType;
			}
		}

		/// <summary>
		/// A removed item, the list it came from, and its index in that list at the time of
		/// removal.
		/// </summary>
		public class RemovedShopItem
		{
			public ShopItem item = null;
			public int		index = 0;
			public List<ShopItem> list = null;
		}

		public class ShopItem : BaseScrollerObject
		{
			public int id = 0;
			public int labelId = 0;
			public string label;
			public string description;

			public double price = 0;
			public double newPrice = 0;

			public string formatedPrice;
			public ShopItem originalItem = null;
			public bool pricePromo = false;

			public int quantity = 0;
			public int newQuantity = 0;
			public bool quantityPromo = false;

			public double vipPassSaving;
			public string vipPassSavingFormated;
			public double vipPassPriceMonth;
			public string vipPassPriceMonthFormated;

			public ShopTag tag = ShopTag.None;
			public bool hidden = false;
			public int order = 0;
			public string imageUrl;

			public ShopCategory category = null;
			public bool primary = false;
			public ShopItemType itemTypes = ShopItemType.None;

			/// <summary>
			/// The flags are bits; because OneDayVIP includes the PassVIP bit, a one-day item also
			/// answers true to ContainPassVIP.
			/// </summary>
			public bool ContainCoin 	{ get { return (itemTypes & ShopItemType.Coin) > 0; } }
			public bool ContainAvatar 	{ get { return (itemTypes & ShopItemType.Avatar) > 0; } }
			public bool ContainPassVIP 	{ get { return (itemTypes & ShopItemType.PassVIP) > 0; } }
			/// <summary>
			/// Exact equality, so an item whose flags add Coin to the one-day flags is not counted
			/// as a one-day item.
			/// </summary>
			public bool IsOneDayVIP		{ get { return itemTypes == ShopItemType.OneDayVIP; } }

			private int _avatarIndex = -1;
			public int AvatarIndex { get { return _avatarIndex; } }

			/// <summary>
			/// Reads the number after the first '_' in the title, for example "avatar_42" gives 42.
			/// A non-numeric tail or a title without '_' leaves the index at -1.
			/// </summary>
			public void ParseSetAvatarIndex(string name)
			{
				if(ContainAvatar == false)
					return;

				int underlineIndex = name.IndexOf('_');

				if(underlineIndex == -1)
					return;

				string strAvatarIndex = name.Substring(underlineIndex + 1, name.Length - underlineIndex - 1);

				try
				{
					_avatarIndex = Convert.ToInt32(strAvatarIndex);
				}
				catch (Exception)
				{
				}
			}

			/// <summary>
			/// Width in grid slots, from 1 to 3; the layout passes rewrite it.
			/// </summary>
			public int size = 1;

			public bool firstInRow = false;
			public bool lastInCat = false;

			/// <summary>
			/// A primary promo item reports the price of the item it replaced, following the chain
			/// through originalItem.
			/// </summary>
			public double ComputePrice()
			{
				if(primary && originalItem != null)
				{
					return originalItem.ComputePrice();
				}
				else
					return price;
			}

			public string ComputeFormatedPrice()
			{
				if (primary)
				{
					if(originalItem != null)
					{
						return originalItem.ComputeFormatedPrice();
					}
					else
					{
						return string.IsNullOrEmpty(formatedPrice) ? price.ToString("0.00") : formatedPrice;
					}
				}
				else
					return price.ToString();
			}

			/// <summary>
			/// For primary items this is the item's own formatted price, which for a promo item is
			/// its promotional price; for other items it is newPrice.
			/// </summary>
			public string ComputeFormatedPromoPrice()
			{
				if (primary)
				{
					return string.IsNullOrEmpty(formatedPrice) ? price.ToString("0.00") : formatedPrice;
				}
				else
					return newPrice.ToString();
			}

			public string ComputeQuantity()
			{
				return quantity.ToString();
			}

			public string ComputeNewQuantity()
			{
				return newQuantity.ToString();
			}

			public StoreProductDiscount introPriceDatas = null;
			public string introPriceText = null;
			public bool IsIntroPrice()
			{
				return !string.IsNullOrEmpty(introPriceText) && IAPManager.Instance.IsIntroPriceEligible;
			}
		}

		/// <summary>
		/// Values are combinable bits. OneDayVIP is 12, which is 8 plus the PassVIP bit 4.
		/// </summary>
		public enum ShopItemType
		{
			None		= 0,
			Coin		= 1,
			Avatar      = 2,
			PassVIP		= 4,
			OneDayVIP	= 12
		}

		public enum ShopTag
		{
			None,
			New,
			Hot,
			Popular,
			Best
		}

		/// <summary>
		/// Positions of each setting inside a trade's args array.
		/// </summary>
		private enum TradeArgIndex
		{
			OsArgIndex = 0,
			TierArgIndex,
			HiddenArgIndex,
			TagArgIndex,
			SizeArgIndex,
			PrimTradeId
		}

		#endregion
	}
}

using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using EnhancedUI.EnhancedScroller;
using WelsaRix;
using Object = UnityEngine.Object;

namespace WelsaRix {
    /// <summary>
    /// Drives an EnhancedScroller whose rows are built from the tab's categories: a leading
    /// separator, then per category either an expiration note or a header followed by its items,
    /// with a separator after every full row of three.
    /// </summary>
    public class ControllerShopTab : MonoBehaviour, IEnhancedScrollerDelegate {
        [Header("Scroller")]
        private EnhancedScroller _scrollerCategory;

        [Header("Prefabs")]
        public EnhancedScrollerCellView headerShopPrefab;
        public EnhancedScrollerCellView gridContainerPrefab;
        
        [Header("Sub prefab")]
        public EnhancedScrollerCellView expirationDatePrefab;
        public EnhancedScrollerCellView appleCompliancePayementPrefab;
        public EnhancedScrollerCellView allAvatarBroughtPrefab;
        
        [Header("Items Separator")]
        public EnhancedScrollerCellView seperatorRowShopPrefab;
        
        private List<BaseScrollerObject> _data = new List<BaseScrollerObject>();
        private ShopManager.ShopTab _shopTab;

        private UnityEngine.UI.ScrollRect _scrollerVerticalCoverflow;
        private RectTransform _scrollRectTransform;
        private Transform _container;
        
        private int currentPlaceItem;
        private float _sizeBannerIntroPrice = 150f;

        private int _indexFluidHeightHeader;
        private int _countFluidHeightHeader;
        private List<float> _fluidHeightHeader = new List<float>();

        private bool _isFirstOfLine = true;
        
        private const int _MAX_ELEMENT_LINE = 3;

        /// <summary>
        /// Expects EnhancedScroller, ScrollRect and RectTransform on this same object; the
        /// ScrollRect must have a content assigned or this throws.
        /// </summary>
        private void Awake() {
            _scrollerCategory = gameObject.GetComponent<EnhancedScroller>();
            _scrollerVerticalCoverflow = gameObject.GetComponent<UnityEngine.UI.ScrollRect>();
            _scrollRectTransform = gameObject.GetComponent<RectTransform>();
            _container = _scrollerVerticalCoverflow.content.transform;
            EventManager.Instance.RegisterEvent(this, EventSignal.AvatarBuyed, _PlayerBoughtAvatar);
        }

        /// <summary>
        /// Rebuilds the whole list at most once per purchase, and only when some category of this
        /// tab holds an avatar; Initialize must have run first or the categories lookup throws.
        /// </summary>
        private void _PlayerBoughtAvatar(object o) {
            var cats = _shopTab.categories;
            for (int i = 0; i < cats.Count; i++) {
                var cat = cats[i];
                for (int j = 0; j < cat.items.Count; j++) {
                    var item = cat.items[j];
                    if (item.ContainAvatar) {
                        _ReloadCategory();
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Must be called before Start, since Start reloads from the tab set here.
        /// </summary>
        public void Initialize(ShopManager.ShopTab shopTab) {
            _shopTab = shopTab;
        }

        private void OnEnable() {
            EventManager.Instance.RegisterEvent(this, EventSignal.ShopElementReady, _OnShopElementReady);
        }

        /// <summary>
        /// Unregisters here so header heights reported while the tab is hidden are ignored.
        /// </summary>
        void OnDisable() {
            // On ferme le shop, mettre comme prochaine image que cela soit une image par défaut, pour économiser de la mémoire
            ResourceManager.Instance.DestroyAllResourcesNoRef(ResourceManager.avatarGroupId);
            EventManager.Instance.UnregisterEvent(this, EventSignal.ShopElementReady);
        }

        /// <summary>
        /// Heights are accepted only while fewer have arrived than headers were counted; the list
        /// is reloaded once, when the last expected height arrives, so extra events after that
        /// change nothing.
        /// </summary>
        private void _OnShopElementReady(object o) {
            if (_countFluidHeightHeader > _fluidHeightHeader.Count) {
                // on ajoute l'information de la hauteur de l'element
                _fluidHeightHeader.Add((float) o);
                if (_countFluidHeightHeader == _fluidHeightHeader.Count) {
                    _ReloadCategory();
                }
            }
        }

        /// <summary>
        /// Drag events are forwarded to the shop view; the ScrollRect object must carry an
        /// EventTrigger.
        /// </summary>
        private void Start() {
            var eventTrigger = _scrollerVerticalCoverflow.GetComponent<EventTrigger>();
            eventTrigger.AddEventListener(EventTriggerType.BeginDrag, _OnBeginDrag);
            eventTrigger.AddEventListener(EventTriggerType.EndDrag, _OnEndDrag);
            _ReloadCategory();
        }

        private void _OnBeginDrag(BaseEventData eventData) {
            var view = UIManager.Instance.GetController<ShopView>(ControllerViewID.ShopView);
            view.OnScrollBeginDrag();
        }

        private void _OnEndDrag(BaseEventData eventData) {
            var view = UIManager.Instance.GetController<ShopView>(ControllerViewID.ShopView);
            view.OnScrollEndDrag();
        }
        
        /// <summary>
        /// Reconstruit la liste des éléments affichés à partir des catégories de l'onglet
        /// </summary>
        private void _ReloadCategory() {
            // Setting the delegate here, not in Awake, makes sure it is in place before each
            // ReloadData.
            _scrollerCategory.Delegate = this;
            List<ShopManager.ShopCategory> shopCategories = _shopTab.categories;
            // instantiate elements
            _data = new List<BaseScrollerObject>();
            
            // Un peu de décor en debut de shop
            SeperatorRowShopData space = new SeperatorRowShopData(){};
            // The same separator instance is reused later; it carries no state, so sharing it is
            // enough.
            _data.Add(space);
            
            int numberItems = 0;
            // Le nombre de fluid height
            _countFluidHeightHeader = 0;
            bool vipMessageInDisplay = false;
            for (int i = 0; i < shopCategories.Count; i++) {
                ShopManager.ShopCategory cat = shopCategories[i];

                if (cat.hidden) {
                    continue;
                }

                // A VIP category shows only the expiration note and none of its items, yet counts
                // as one item so the all-owned notice stays hidden.
                if (cat.vipMessage) {
                    _CreateExpirationDateSub();
                    numberItems++;
                }
                else {
                    _countFluidHeightHeader++;
                    HeaderShopData header = new HeaderShopData() {
                        name = cat.name,
                        subHeaderText = cat.description
                    };
                    // Despite its name, this flag marks that at least one header was added, which
                    // stops a second header being added below.
                    vipMessageInDisplay = true;
                    _data.Add(header);
                    _CreateCategory(cat.items, false);
                    numberItems += cat.items.Count;
                }
            }

            // With nothing to show in an avatar tab, the all-owned notice is added; without any
            // header, the second category's name is used as one, when the tab has a second
            // category.
            if (numberItems == 0 && _shopTab.shopTabContainsType == ShopManager.ShopItemType.Avatar) {
                // on vérifie l'existence du header avant
                if (!vipMessageInDisplay) {
                    ShopManager.ShopCategory cat = shopCategories.Count > 1 ? shopCategories[1] : null;
                    if (cat != null) {
                        HeaderShopData header = new HeaderShopData() {
                            name = cat.name,
                            subHeaderText = string.Empty
                        };
                        _data.Add(header);
                        _data.Add(space);
                    }
                }
                AllAvatarBroughtShopData allBrought = new AllAvatarBroughtShopData();
                _data.Add(allBrought);
            }

            _indexFluidHeightHeader = 0;
            _scrollerCategory.ReloadData();
        }

        private void _CreateExpirationDateSub() {
            // Il faut insérer un message d'information quant a l'expiration du VIP
            var data = new ExpirationDateData();
            var ni = Localization.LocalizationManager.Instance.GetCurrentCulture();
            // Formatted with the user's current culture, so the text differs per language.
            string expirationDateString = AppCoreDatas.Instance.ExpirationDate.ToString(ni);
            data.expirationDate = expirationDateString;
            _data.Add(data);
        }

        private void _CreateAppleCompliancePayementSub() {
            var data = new AppleCompliancePayementData();
            _data.Add(data);
        }

        /// <summary>
        /// isPromo is not read here.
        /// </summary>
        private void _CreateCategory(List<ShopManager.ShopItem> shopItems, bool isPromo) {
            SeperatorRowShopData separatorRow = new SeperatorRowShopData();
            
            // Row state restarts for each category, so a partly filled last row never continues
            // into the next category.
            currentPlaceItem = 0;
            _isFirstOfLine = true;
            // on passe par tout les shopItems de la category
            for (int i = 0; i < shopItems.Count; i++) {
                ShopManager.ShopItem shopItem = shopItems[i];
                shopItem.firstInRow = false;
                if (shopItem.ContainAvatar) {
                    // Avatar items always take one slot, whatever size they carry.
                    shopItem.size = 1;
                }

                currentPlaceItem += shopItem.size;

                if (_isFirstOfLine) {
                    shopItem.firstInRow = true;
                    _isFirstOfLine = false;
                }

                // lastInCat is only ever set to true here, never cleared, so an item that moves
                // from last place keeps the flag.
                if (i == shopItems.Count - 1) {
                    shopItem.lastInCat = true;
                }

                _data.Add(shopItem);

                // A row ends only when the slots add up to exactly three; sizes 2 then 2 make 4
                // and never close, so later items stay out of any new row.
                if (currentPlaceItem == _MAX_ELEMENT_LINE) {
                    _isFirstOfLine = true;
                    _data.Add(separatorRow);
                    currentPlaceItem = 0;
                }
            }
        }

        /// <summary>
        /// Returns the number of cells we will need to display our list
        /// this will be the number of elements in our _data list, which
        /// in this example.
        /// </summary>
        public int GetNumberOfCells(EnhancedScroller scroller) {
            return _data.Count;
        }

        /// <summary>
        /// Returns the cell size of the gameobject we'll be displaying.
        /// This will either be the cellObject's height (for vertically scrolling)
        /// or the cellObject's width (for horizontally scrolling).
        /// </summary>
        public float GetCellViewSize(EnhancedScroller scroller, int dataIndex) {
            // Header heights are read in order through a running index reset at each reload, so
            // this relies on headers being asked for once each in list order; a zero height falls
            // back to the prefab size without moving the index.
            if (_data[dataIndex] is HeaderShopData) {
                if (_fluidHeightHeader.Count == 0) {
                    return headerShopPrefab.GetComponent<RectTransform>().rect.size.y;
                }
                float height = _fluidHeightHeader[_indexFluidHeightHeader];
                if (height == 0) {
                    return headerShopPrefab.GetComponent<RectTransform>().rect.size.y;
                }
                _indexFluidHeightHeader++;
                return height;
            }

            if (_data[dataIndex] is SeperatorRowShopData) {
                return seperatorRowShopPrefab.GetComponent<RectTransform>().rect.size.y;
            }
            
            if (_data[dataIndex] is ExpirationDateData) {
                return expirationDatePrefab.GetComponent<RectTransform>().rect.size.y;
            }
            
            if (_data[dataIndex] is AppleCompliancePayementData) {
                return appleCompliancePayementPrefab.GetComponent<RectTransform>().rect.size.y;
            }
            
            if (_data[dataIndex] is AllAvatarBroughtShopData) {
                return allAvatarBroughtPrefab.GetComponent<RectTransform>().rect.size.y;
            }

            // Anything not matched above must be a ShopItem, or the cast throws.
            ShopManager.ShopItem shopItem = (ShopManager.ShopItem) _data[dataIndex];
            if (!shopItem.firstInRow) {
                // Items after the first in a row are drawn by the first item's grid cell, so they
                // get a 1-unit spacer cell.
                return 1f;
            }

            float supSize = 0;
            
            if (shopItem.IsIntroPrice()) {
                supSize = _sizeBannerIntroPrice;
            }
            // on recupère le premier shop Item 
            return gridContainerPrefab.GetComponent<RectTransform>().rect.size.y + supSize;
        }

        /// <summary>
        /// This will get the cell view and pass in the data for it to configure itself with.
        /// </summary>
        public EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex) {
            BaseObjectCoverflowScroll cell;
            if (_data[dataIndex] is HeaderShopData) {
                cell = scroller.GetCellView(headerShopPrefab) as HeaderShop;
            } else if (_data[dataIndex] is SeperatorRowShopData) {
                cell = scroller.GetCellView(seperatorRowShopPrefab) as SeparatorRowShop;
            }
            else if (_data[dataIndex] is ExpirationDateData) {
                cell = scroller.GetCellView(expirationDatePrefab) as ExpirationDateShop;
            }
            else if (_data[dataIndex] is AppleCompliancePayementData) {
                cell = scroller.GetCellView(appleCompliancePayementPrefab) as AppleCompliancePayementShop;
            }
            else if (_data[dataIndex] is AllAvatarBroughtShopData) {
                cell = scroller.GetCellView(allAvatarBroughtPrefab) as AllAvatarBroughtShop;
            }
            else {
                // Si notre shop Item n'est pas le premier de la ligne on ajotue un spacer
                ShopManager.ShopItem shopItem = (ShopManager.ShopItem) _data[dataIndex];
                // Items after the first in a row take a spacer cell, because the grid cell of the
                // row's first item already draws them.
                if (!shopItem.firstInRow) {
                    cell = scroller.GetCellView(seperatorRowShopPrefab) as SeparatorRowShop;
                    // On initiliaze l'objet
                    cell.SetData(_data[dataIndex]);
                    return cell;
                }
                cell = scroller.GetCellView(gridContainerPrefab) as GridContainerShop;
                (cell as GridContainerShop).SetData(ref _data, dataIndex);
                return cell;
            }

            // on initiliaze l'objet
            cell.SetData(_data[dataIndex]);
            return cell;
        }
    }
}

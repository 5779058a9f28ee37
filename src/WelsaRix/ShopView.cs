/*
 * Runs the shop popup. While loading, it builds one tab button and one hidden content panel for
 * each visible shop tab, then opens the requested tab or the first one. Tab buttons share a
 * ToggleGroup and call back into _ShowTabCallback, which hides every panel and shows the one whose
 * index matches the button. Showing starts a visit timer and counts a store visit; hiding adds the
 * elapsed time, sends the exit event, resets the requested tab and destroys all tabs. While idle,
 * a polling loop frees unreferenced avatar resources after scrolling stops or when too many pile
 * up.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using WelsaRix;
using UnityEngine.Events;
using Localization;
using WebSocketSharp;
using UnityEngine.EventSystems;
namespace WelsaRix
{
    public class ShopView : ControllerView
    {
        #region Private attributes

        /// <summary>
        /// Requested tab type; None means the first visible tab opens. It is reset to None on every
        /// hide, so a request lasts for one showing only.
        /// </summary>
        private ShopManager.ShopItemType _tabToOpen = ShopManager.ShopItemType.None;

        [Header("Tab button")]
        [SerializeField]
        private GameObject _tabsBtnContainer = default(GameObject);
        [SerializeField]
        private TabButton _prefabsTabsBtn = default(TabButton);

        [Header("Tab container")]
        [SerializeField]
        private GameObject _shopTabsContainer = default(GameObject);
        [SerializeField]
        private ControllerShopTab _prefabsShopTabs = default(ControllerShopTab);

        UnityAction _onCustomClose = null;

        /// <summary>
        /// Content panels, kept in the same order as the tab buttons, so a button's index is also
        /// its panel's index in this list.
        /// </summary>
        private List<GameObject> _tabContainer = new List<GameObject>();
        private List<GameObject> _tabBtnContainer = new List<GameObject>();
        private ScalableTimer _timeSpentShop;

        /// <summary>
        /// Set when a scroll drag ends, and cleared when a drag begins or after a cleanup, so the
        /// idle loop's timed cleanup happens only once scrolling has stopped.
        /// </summary>
        bool _destroyNoRef = false;
        float _dragTime = 0f;
        /// <summary>
        /// Name of the animator bool that _ShowTabCallback sets to the toggle's new state.
        /// </summary>
        private const string TOGGLE_ON_TRIGGER = "Activation";

        /// <summary>
        /// Position among visible tabs of the tab chosen by _OpenSpecificTab, passed on to
        /// _ShowTabCallback when tab creation ends.
        /// </summary>
        int _indexTabToOpen = 0;

        #endregion Private attributes

        /// <summary>
        /// The same array is returned for modules to show and modules to hide, so the monetization
        /// view comes and goes with the shop.
        /// </summary>
        private readonly ControllerViewID[] _modules = new ControllerViewID[]
        {
            ControllerViewID.MonetizationView
        };

        private FPSManager.FPSValue _FPSValue = FPSManager.FPSValue.MAX_FPS;

        public ShopManager.ShopItemType TabToOpen
        {
            get { return _tabToOpen; }
            set { _tabToOpen = value; }
        }

        #region Controller view setup

        /// <summary>
        /// Setups _id, _type & caching
        /// </summary>
        protected override void _OnInitialize()
        {
            _id = ControllerViewID.ShopView;
            _type = ControllerView.ViewType.Popup;
            _AddCustomBehavior(ControllerView.CustomBehavior.AnimInCantBeInterrup);
        }

        /// <summary>
        /// Picks the tab named by the deep link, then shows the shop, going through the cover flow
        /// first when it is not the current page.
        /// </summary>
        public override void ShowFromDeeplink(NameValueCollection2 collectionToOpen, UnityAction onUnDisplayView)
        {
            // If a specific tab isset we prepare tab index openned by Deeplink
            if (collectionToOpen != null)
            {
                System.Array tabArray = System.Enum.GetValues(typeof(ShopManager.ShopItemType));
                foreach (ShopManager.ShopItemType tab in tabArray)
                {
                    // Each enum member's name is compared with the "tabToOpen" parameter, ignoring
                    // case. When the parameter is absent or matches nothing, TabToOpen keeps its
                    // current value.
                    string tabEnumName = System.Enum.GetName(typeof(ShopManager.ShopItemType), tab).ToLower();
                    string tabToOpen = collectionToOpen.Get("tabToOpen");
                    if (tabToOpen != null && tabToOpen.Equals(tabEnumName, System.StringComparison.InvariantCultureIgnoreCase))
                    {
                        TabToOpen = tab;
                    }
                }
            }

            // we need to show coverflowview before
            if (UIManager.Instance.CurrentPage != ControllerViewID.CoverFlowView)
            {
                CoverFlowView coverFlow = UIManager.Instance.GetController<CoverFlowView>(ControllerViewID.CoverFlowView);
                // The shop is shown from the cover flow's pre-show task, so the cover flow is in
                // place before the shop opens over it.
                coverFlow.OnPreShowCustomTask = () =>
                {
                    _ShowShopView(onUnDisplayView);
                };
                UIManager.Instance.ShowView(coverFlow);
            }
            else
            {
                _ShowShopView(onUnDisplayView);
            }
        }

        private void _ShowShopView(UnityAction onUnDisplayView)
        {
            // Kept until the next hide, where _OnPreHide calls it once and clears it.
            _onCustomClose = onUnDisplayView;
            UIManager.Instance.ShowShopView();
            DNAManager.Instance.shopViewSource = DNAManager.ShopViewSource.DynamicPopup;
        }

        /// <summary>
        /// Hides itself on back
        /// </summary>
        protected override bool _OnBack(bool fromKey)
        {
            // When the shop was opened from the dancer card editor, back hides the shop and then
            // reopens the dancer card popup followed by the edit popup.
            UIManager uim = UIManager.Instance;
            uim.HideView(this);
            if (DNAManager.Instance.shopViewSource == DNAManager.ShopViewSource.EditDancerCard)
            {
                UIManager.Instance.ShowView(ControllerViewID.DancerCardPopup);
                UIManager.Instance.ShowView(ControllerViewID.EditDancerCardPopup);
            }
            return true;
        }


        public override ControllerViewID[] GetModulesToShow()
        {
            return _modules;
        }

        /// <summary>
        /// Called when coming to foreground or finished loading
        /// </summary>
        /// <param name="contrViewToHide">
        /// The view hiding this view; useful for chaining multiple views or determining how we came to this state
        /// </param>
        protected override void _OnPreShow(ControllerView contrViewToHide)
        {
            var headerView = UIManager.Instance.GetController<HeaderView>(ControllerViewID.HeaderView);
            headerView.ManageButtonsDisplay();
            FPSManager.Instance.SetFPSForCurrentView(_FPSValue);
            // The timer is created on the first showing only and restarted on every showing.
            // _OnPreHide reads it, so a hide must follow a show.
            if (_timeSpentShop == null)
            {
                _timeSpentShop = new ScalableTimer();
            }
            _timeSpentShop.StartTimer();
            
            // DNA
            var trackingInfo = DNAManager.Instance.trackingInfo;
            // The lifetime store visit count goes up by one per showing and is saved at once.
            trackingInfo.totStoreVisitsLTD = trackingInfo.totStoreVisitsLTD + 1;
            DatasManager.Instance.SaveTrackingInfo(trackingInfo);
        }

        protected override void _OnReFocus(ControllerView popupHide)
        {
            FPSManager.Instance.SetFPSForCurrentView(_FPSValue);
        }

        public override ControllerViewID[] GetModulesToHide()
        {
            return _modules;
        }

        /// <summary>
        /// Animates In, only called once
        /// </summary>
        /// <param name="onComplete">Callback for when animating in completes</param>
        protected override IEnumerator _OnAnimateIn(UnityAction onComplete)
        {
            // The In tween is held on its first frame, so the popup sits in its start pose while
            // tabs are still being built. The base animation only starts once loading is done.
            _PlayTweenerFirstFrame(AnimController.In);
            yield return new WaitUntil(() => LoadingDone);
            StartCoroutine(base._OnAnimateIn(onComplete));
        }

        /// <summary>
        /// Called when the view hasn't yet loaded; override to load scenes and other dependencies
        /// </summary>
        /// <param name="onComplete">Callback to end the loading cycle</param>
        protected override IEnumerator _OnLoading(UnityAction onComplete)
        {
            // onComplete runs only after every tab has been created.
            yield return StartCoroutine(_CreateTabs());
            onComplete();
        }

        public void OnScrollBeginDrag()
        {
            _destroyNoRef = false;
        }

        public void OnScrollEndDrag()
        {
            _destroyNoRef = true;
            _dragTime = Time.realtimeSinceStartup;
        }

        /// <summary>
        /// Called when the view is loaded and currently visible
        /// </summary>
        protected override IEnumerator _OnIdle()
        {
            // Destroy all avatar noRef after DragEnd delay
            ResourceManager rm = ResourceManager.Instance;
            while (true)
            {
                // && binds tighter than ||, so cleanup runs either when the last drag ended more
                // than 2 seconds ago, or at any moment when more than 35 unreferenced avatars are
                // counted. Example: a drag ends at 10.0 s; at the check near 12.5 s, 2.5 > 2, so
                // the resources are freed and the flag is cleared. The check repeats every 0.5 s.
                if (_destroyNoRef == true && Time.realtimeSinceStartup - _dragTime > 2f || rm.CountResourcesNoRef(ResourceManager.avatarGroupId) > 35)
                {
                    rm.DestroyAllResourcesNoRef(ResourceManager.avatarGroupId);
                    _destroyNoRef = false;
                }

                yield return new WaitForSeconds(0.5f);
            }
        }

        /// <summary>
        /// Called when releasing resources
        /// </summary>
        protected override void _ReleaseResources()
        {
            // Frees unreferenced avatars that are still around when resources are released.
            ResourceManager.Instance.DestroyAllResourcesNoRef(ResourceManager.avatarGroupId);
        }

        protected override ControllerView.PopupCustomBack _GetCustomBackgroundType()
        {
            return ControllerView.PopupCustomBack.None;
        }

        #endregion Controller view setup

        /// <summary>
        /// Rebuilds the tabs.
        /// </summary>
        public void RebuildTabs()
        {
            StartCoroutine(_RebuildTabs());
        }

        private IEnumerator _RebuildTabs()
        {
            // The loading view covers the popup while tabs are destroyed and rebuilt.
            UIManager.Instance.ShowView(ControllerViewID.LoadingView);
            _DestroyTabs();
            // Object.Destroy is deferred until after the current update loop. Waiting here lets
            // the old children go before new ones are added and counted by _OpenSpecificTab.
            yield return new WaitForEndOfFrame();
            yield return StartCoroutine(_CreateTabs());
            UIManager.Instance.HideView(ControllerViewID.LoadingView);
        }

        private IEnumerator _CreateTabs()
        {
            List<ShopManager.ShopTab> tabs = ShopManager.Instance.ShopTabsList;

            int tabIndex = 0;
            int tabIndexNotHidden = 0;
            // Hidden tabs get neither a button nor a panel, so tabIndexNotHidden numbers only
            // visible tabs: for [hidden A, B, C], B gets 0 and C gets 1. One frame is yielded for
            // each list entry, hidden or not.
            while (tabIndex < tabs.Count)
            {
                ShopManager.ShopTab tab = tabs[tabIndex];
                if (tab.hidden == false)
                {
                    GameObject tabsBtn = _InstantiateTabBtn(tab, tabIndexNotHidden);
                    tabIndexNotHidden++;
                    _InstantiateTabElement(tab);
                }

                tabIndex++;
                yield return new WaitForEndOfFrame();
            }

            // Null when there is no button to select; in that case no panel is shown.
            Animator _animatorFirstElement = _OpenSpecificTab();
            if (_animatorFirstElement != null)
            {
                // Also called directly, because setting isOn raises the toggle's change event only
                // when its value actually changes.
                _ShowTabCallback(_indexTabToOpen, true, _animatorFirstElement);
            }
        }

        protected override void _OnPreHide(ControllerView contrViewToShow)
        {
            var headerView = UIManager.Instance.GetController<HeaderView>(ControllerViewID.HeaderView);
            headerView.ManageButtonsDisplay();

            DNAManager dnaManager = DNAManager.Instance;
            // The elapsed shop time, rounded by the timer, is added to the lifetime total before
            // the exit event is sent.
            dnaManager.trackingInfo.storeTimeSpentLTD += _timeSpentShop.GetRoundTimer();
            dnaManager.SendStoreExit();

            // Clearing the request makes the next showing open the first tab unless TabToOpen is
            // set again.
            _tabToOpen = ShopManager.ShopItemType.None;
            _DestroyTabs();

            // Invoked once and then cleared, so later hides don't repeat the callback.
            if (_onCustomClose != null)
            {
                _onCustomClose();
                _onCustomClose = null;
            }
        }

        #region Tab management

        /// <summary>
        /// Destroys the tabs.
        /// </summary>
        private void _DestroyTabs()
        {
            // Because destruction is deferred, childCount stays the same while these loops walk
            // every child by index.
            for (int i = 0; i < _tabsBtnContainer.transform.childCount; ++i)
            {
                Object.Destroy(_tabsBtnContainer.transform.GetChild(i).gameObject);
            }
            for (int i = 0; i < _shopTabsContainer.transform.childCount; ++i)
            {
                Object.Destroy(_shopTabsContainer.transform.GetChild(i).gameObject);
            }
            // Only the panel list is kept in memory; buttons are reached through the container's
            // children.
            _tabContainer.Clear();
        }

        /// <summary>
        /// Instantiates tab buttons
        /// </summary>
        /// <param name="shopTab">Shop tab</param>
        /// <param name="index">Index</param>
        /// <returns>The instantiated tabs buttons.</returns>
        private GameObject _InstantiateTabBtn(ShopManager.ShopTab shopTab, int index)
        {
            TabButton tabBtn = Object.Instantiate(_prefabsTabsBtn);
            tabBtn.Initialize(shopTab, _ShowTabCallback, index);
            BasicFunc.SetParent(tabBtn.gameObject, _tabsBtnContainer);
            // Sharing the container's ToggleGroup lets only one tab button be on at a time.
            tabBtn._buttonShowTab.group = _tabsBtnContainer.GetComponent<ToggleGroup>();
            return tabBtn.gameObject;
        }

        /// <summary>
        /// Instantiates the tabs elements
        /// </summary>
        /// <param name="shopTab">Shop tab</param>
        private void _InstantiateTabElement(ShopManager.ShopTab shopTab)
        {
            ControllerShopTab controllerShopTab = Object.Instantiate(_prefabsShopTabs);
            controllerShopTab.Initialize(shopTab);
            // Panels start inactive; only _ShowTabCallback turns one on.
            controllerShopTab.gameObject.SetActive(false);
            BasicFunc.SetParent(controllerShopTab.gameObject, _shopTabsContainer);
            _tabContainer.Add(controllerShopTab.gameObject);
        }

        /// <summary>
        /// Opens the specific tab if has one setted.
        /// </summary>
        /// <returns>The toggle open to set Animator.</returns>
        private Animator _OpenSpecificTab()
        {
            List<ShopManager.ShopTab> tabs = ShopManager.Instance.ShopTabsList;
            Transform tabBtnToOpen = null;
            // A tab is wanted to open
            if (_tabToOpen != ShopManager.ShopItemType.None)
            {
                // tabIndex counts only visible tabs, which matches the button order from
                // _CreateTabs. For [hidden A, B, C] and a request for C's type, the loop reaches
                // button 1.
                int tabIndex = 0;
                // We search in the tab list to know which tabButton we have to selected
                for (int i = 0; i < tabs.Count; i++)
                {
                    ShopManager.ShopTab tab = tabs[i];
                    if (tab.hidden == false)
                    {
                        if (tab.shopTabContainsType == _tabToOpen)
                        {
                            // A tab whose button is not there yet gives no tab to open.
                            if (_tabsBtnContainer.transform.childCount <= tabIndex)
                            {
                                return null;
                            }
                            tabBtnToOpen = _tabsBtnContainer.transform.GetChild(tabIndex);
                            _indexTabToOpen = tabIndex;
                            break;
                        }
                        tabIndex++;
                    }
                }
            }
            // Open first tab
            if (tabBtnToOpen == null)
            {
                // With no buttons at all there is nothing to open.
                if (_tabsBtnContainer.transform.childCount == 0)
                {
                    return null;
                }
                tabBtnToOpen = _tabsBtnContainer.transform.GetChild(0);
                _indexTabToOpen = 0;
            }
            // Turning the toggle on can also raise its change event and reach _ShowTabCallback
            // through TabButton's listener.
            tabBtnToOpen.GetComponent<Toggle>().isOn = true;

            return tabBtnToOpen.GetComponent<Animator>();
        }

        /// <summary>
        /// Shows the tab from TabButton callback. Hides other tabs.
        /// </summary>
        /// <param name="indexTab">Index tab.</param>
        /// <param name="isToggleSelected">Whether toggle selected.</param>
        /// <param name="toggleAnimator">Toggle animator.</param>
        private void _ShowTabCallback(int indexTab, bool isToggleSelected, Animator toggleAnimator)
        {
            // Every panel is hidden first, so at most one is active afterwards, and turning a
            // toggle off leaves them all hidden. indexTab must be a valid index into
            // _tabContainer.
            for (int j = 0; j < _tabContainer.Count; j++)
            {
                GameObject tab = _tabContainer[j];
                tab.gameObject.SetActive(false);
            }
            toggleAnimator.SetBool(TOGGLE_ON_TRIGGER, isToggleSelected);
            _tabContainer[indexTab].SetActive(isToggleSelected);
            // The tab sound and tracking happen only when a tab is selected, not when it is
            // deselected.
            if (isToggleSelected == true)
            {
                AudioManagerScript.Instance.Play(SoundIDEnum.UI_Tab_Right, 1f);
                _TrackingDNA(indexTab);
            }
        }

        #endregion Tab management

        private void _TrackingDNA(int indexTab)
        {
            string tabVisited = DNAManager.Instance.tabVisited;
            string tabVisitedPerso = ShopManager.Instance.ShopTabsList[indexTab].name;
            // A name is added only if it is not already a substring of the recorded string.
            // Starting empty, visiting tab T gives " | T", and a second visit adds nothing.
            if (string.IsNullOrEmpty(tabVisited) || !tabVisited.Contains(tabVisitedPerso))
            {
                DNAManager.Instance.tabVisited += " | " + tabVisitedPerso;
            }
        }
    }
}

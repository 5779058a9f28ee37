/*
 * Popup about coin regeneration, shown in one of two layouts chosen by PopupType before it
 * appears. Welcome shows the regenerated amount and an OK button; NotEnough shows buttons leading
 * to the coin or VIP shop tab. While shown, a coroutine refreshes the next-tick and
 * full-regeneration countdown texts every 0.2 seconds. A CoinsRegenerated event closes the popup
 * once the balance reaches the current song price. Hiding stops the coroutine, and closing through
 * OK, quit or a shop button reports a popup action to DNAManager.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using System.Collections;
using Localization;

namespace WelsaRix
{
    public class CoinRegenPopup : ControllerView
    {
        /// <summary>
        /// NONE makes _HandleUI return early and leave the layout as it was.
        /// </summary>
        public enum PPType
        {
            NONE,
            Welcome,
            NotEnough
        }

        #region members
        [Header("UI")]
        public LocalizedText 										_headerText;
        [Header("Welcome")]
        [SerializeField]
        private RectTransform 										_welcomeContainer;
        [SerializeField]
        private Button  											_okButton;
        [SerializeField]
        private LocalizedText                                       _regeneratedCoinValue;

        [Header("Not enough coins")]
        [SerializeField]
        private RectTransform 										_notEnoughtCoinContainer;
        [SerializeField]
        private Button              								_watchAVideoOrBuyCoins;
        [SerializeField]
        private Button 												_visitShop;

        [Header("Both cases")]
        [SerializeField]
        List<LocalizedText>				                            _tickInfos = new List<LocalizedText>();
        [SerializeField]
        List<LocalizedText>				                            _fullInInfos = new List<LocalizedText>();

        [Header("Footer buttons")]
        [SerializeField]
        private Material 											_buyCoinsMaterial;
        [SerializeField]
        private Material 											_watchAVideoMaterial;
        [SerializeField]
        private LocalizedText                                       _watchAVideoGainText;
        [SerializeField]
        private Button 												_quitButton;
        [SerializeField]
        private RawImage 											_watchaVideoOrBuyCoinsImg;

        private LocalizedText										_watchaVideoOrBuyCoinsTxt;

        private Animator                                            _screenAnimator;
        private PPType 												_ppType;


        #endregion

        /// <summary>
        /// Write-only. It must be set before the popup is shown, because _HandleUI reads it during
        /// pre-show.
        /// </summary>
        public PPType PopupType { set { _ppType = value; } }

        protected override void _OnInitialize()
        {
            _id = ControllerViewID.CoinRegenPopup;
            _type = ViewType.Popup;
            _screenAnimator = GetComponent<Animator>();
            _okButton.onClick.AddListener(_CallbackPopupOkQuit);
            _quitButton.onClick.AddListener(_CallbackPopupOkQuit);
            // This button opens the coin tab, while _visitShop opens the VIP pass tab.
            _watchAVideoOrBuyCoins.onClick.AddListener (()=>
            {
                _CallbackDisplayShop (ShopManager.ShopItemType.Coin);
            });

            _visitShop.onClick.AddListener(()=>
			{
				_CallbackDisplayShop (ShopManager.ShopItemType.PassVIP);
			});

            _watchaVideoOrBuyCoinsTxt = _watchAVideoOrBuyCoins.GetComponentInChildren<LocalizedText>();
        }

        /// <summary>
        /// Writes the same text to every full-regeneration label.
        /// </summary>
        void _SetFullIn(string t)
		{
			for (int i = 0; i < _fullInInfos.Count; i++)
			{
				_fullInInfos [i].SetText(t);
			}
		}
        /// <summary>
        /// Runs until StopAllCoroutines in pre-hide. Each pass updates the tick labels and the
        /// full-in labels from RegenManager, then waits 0.2 s.
        /// </summary>
        IEnumerator _CheckUITimer()
        {
            while (true)
            {
                _HandleRegenTick();
				List<object> paramRegenFull = new List<object>();
				paramRegenFull.Add(RegenManager.Instance.GetFullRegenTimeString());
				_SetFullIn(LocalizationManager.Instance.GetLocalizedString(LocalizationManager.REGEN_FULL_IN, paramRegenFull));
                yield return new WaitForSeconds(.2f);
            }
        }

		protected override void _OnPreShow(ControllerView contrViewToHide)
        {
			// Subscribing here lets a regeneration that happens while the popup is open close it
			// once the player can afford the song.
			_RegisterEvent(EventSignal.CoinsRegenerated, _CheckNewBalance);

            _HandleUI();

            StartCoroutine(_CheckUITimer());
        }

		protected override void _OnPreHide(ControllerView contrViewToHide)
        {
            StopAllCoroutines();
        }

        /// <summary>
        /// Sets the header, the visible buttons and the animator state for the current type.
        /// </summary>
        void _HandleUI()
        {
            if(_ppType == PPType.NONE)
            {
                return;
            }
            bool PPTypeWelcome = _ppType == PPType.Welcome;
			bool PPTypeNotEnough = _ppType == PPType.NotEnough;
			// Localized-string ID for the header: one for Welcome, the other for every other type.
			int titleTextID = PPTypeWelcome ? 3425 : 3419;
			_headerText.SetText(LocalizationManager.Instance.GetLocalizedString(titleTextID, null));

			// welcome container handling
			_regeneratedCoinValue.SetText("+" + AppCoreDatas.Instance.regenCoinGained.ToString());

            _okButton.gameObject.SetActive(PPTypeWelcome);
            _watchAVideoOrBuyCoins.gameObject.SetActive (PPTypeNotEnough);
            _visitShop.gameObject.SetActive (PPTypeNotEnough);


            string regenTick = RegenManager.Instance.GetRegenTickFormatted();
            // An empty or null tick string means no tick is pending, which turns the TickOn
            // animator flag off.
            bool regenShouldBeDisplayed = !string.IsNullOrEmpty(regenTick);
            // Animator calls wait until the animator is active and enabled, because pre-show may
            // run before the object is active.
            UIManager.Instance.WaitUntil(
                                        () => { return _screenAnimator.isActiveAndEnabled;},
                                        () =>
                                        {
                                            _screenAnimator.SetTrigger(PPTypeWelcome ? "Gain" : "NotEnough");
                                            _screenAnimator.SetBool("TickOn", regenShouldBeDisplayed);
                                            LayoutRebuilder.ForceRebuildLayoutImmediate (gameObject.GetComponent<RectTransform>());
                                        }
                                        );

            // Overrides the earlier activation: with no coins in the shop, the coin button stays
            // hidden even for NotEnough.
            if (AppCoreDatas.Instance.NoCoinsInShop)
			{
				_watchAVideoOrBuyCoins.gameObject.SetActive (false);
			}
            
        }
        
        void _HandleWalletValues()
        {
            AppCoreDatas data = AppCoreDatas.Instance;
        }

        /// <summary>
        /// Updates TickOn on every call. When a tick string exists, it copies it into every tick
        /// label; with none, the labels keep their last text.
        /// </summary>
        void _HandleRegenTick()
        {
            RegenManager regenMgr = RegenManager.Instance;
            string regenTick = RegenManager.Instance.GetRegenTickFormatted();
            bool regenShouldBeDisplayed = !string.IsNullOrEmpty(regenTick);
            
            UIManager.Instance.WaitUntil(
                () => { return _screenAnimator.isActiveAndEnabled;},
                () =>
                {
                    _screenAnimator.SetBool("TickOn", regenShouldBeDisplayed);
                }
            );

            if(!regenShouldBeDisplayed)
            {
                return;
            }
			        
            for (int i = 0; i < _tickInfos.Count; i++)
            {
				LocalizedText tickText = _tickInfos[i];
                tickText.SetText(regenTick);
            }
        }

        void _CheckNewBalance(System.Object s)
        {
            // Stays open while the balance is below the song price. For example, 40 coins against
            // a price of 50 returns here, while 50 hides the popup.
            if(AppCoreDatas.Instance.Coins < SongData.Instance.Price)
            {
                return;
            }

            UIManager.Instance.HideView(this);
        }

		void _CallbackDisplayShop(ShopManager.ShopItemType tabToOpen)
        {
            // The shop is opened from the hide callback, after this popup has closed. The tab has
            // to be set before ShowShopView is called.
            UIManager.Instance.HideView(this, null, () =>
                                        {
                                            UIManager.Instance.GetController<ShopView>(ControllerViewID.ShopView).TabToOpen = tabToOpen;
                                            UIManager.Instance.ShowShopView();

                                            DNAManager.Instance.shopViewSource = DNAManager.ShopViewSource.CoinRegenPopup;
											
											// Only the coin and VIP tabs send a popup action; any
											// other tab type sends none.
											if (tabToOpen == ShopManager.ShopItemType.Coin)
											{
												DNAManager.Instance.SendPopupAction(_id, DNAManager.PopupActionType.BuyCoins, string.Empty);
											}
											else if (tabToOpen == ShopManager.ShopItemType.PassVIP)
											{
												DNAManager.Instance.SendPopupAction(_id, DNAManager.PopupActionType.GoVIP, string.Empty);
											}
                                        });
        }

        /// <summary>
        /// Shared by the OK and quit buttons.
        /// </summary>
        void _CallbackPopupOkQuit()
        {
            DNAManager.Instance.SendPopupAction(_id, DNAManager.PopupActionType.ClosePopup, string.Empty);
            UIManager.Instance.HideView(this);
        }
    }
}

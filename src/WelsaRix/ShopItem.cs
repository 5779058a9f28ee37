/*
 * Drives one tile of the shop's coverflow scroller: SetData hands it a ShopManager.ShopItem, and
 * _Initialize and OnEnable turn that record into price, quantity, banner, size animator values and
 * an image. Avatar textures are fetched asynchronously under a resource key that OnDisable
 * releases again. Because OnEnable can run before any data has arrived, it waits until _shopItem
 * is set before applying its part. A click plays a sound and opens the shared confirmation popup;
 * a confirmed buy goes through ShopManager once the popup has hidden, and _FinishedBuy sends
 * tracking, shows a result popup and rebuilds the shop tabs for avatar and VIP pass items.
 */
using System;
using System.Collections.Generic;
using static WelsaRix.ControllerView.Manager;
using Localization;
using OnePF;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Utils;
using static WelsaRix.ControllerView;
using JDevelopers;
using static WelsaRix.WSManager;
using AmaroSDK;
using SuperScrollView;
using DG.Tweening;

namespace WelsaRix
{
    /// <summary>
    /// Implement an in-game shop item.
    /// </summary>
    [RequireComponent(typeof(Button))]
    public class ShopItem : BaseObjectCoverflowScroll
    {
        #region UIs

        /// <summary>
        /// Shows the coin quantity for items that are not VIP passes, using the promotional
        /// quantity when quantityPromo is set.
        /// </summary>
        [Header("UI Display")]
        [SerializeField]
        private Text _quantity = null;

        /// <summary>
        /// Price text for primary items that are not VIP passes; _coinPrice and _oldCoinPrice play
        /// the same role for non-primary items.
        /// </summary>
        [Header("Prices")]
        [SerializeField]
        private Text _currencyPrice = null;
        /// <summary>
        /// Written only when pricePromo is set, where it holds the regular price beside the
        /// promotional one; otherwise its text is left as it was.
        /// </summary>
        [SerializeField]
        private Text _oldCurrencyPrice = null;
        [SerializeField]
        private Text _coinPrice = null;
        [SerializeField]
        private Text _oldCoinPrice = null;
        /// <summary>
        /// Shows the per-month price for renewable passes whose quantity is not 1, and the full
        /// formatted price for every other pass.
        /// </summary>
        [SerializeField]
        private Text _passPrice = null;
        /// <summary>
        /// This, _levyText and _savingText are shown only when a renewable pass with a quantity
        /// other than 1 is displayed.
        /// </summary>
        [SerializeField]
        private LocalizedText _perPeriod = null;
        [SerializeField]
        private LocalizedText _levyText = null;
        [SerializeField]
        private LocalizedText _savingText = null;
        /// <summary>
        /// Receives the item's label for VIP passes, in place of a coin quantity.
        /// </summary>
        [SerializeField]
        private LocalizedText _passDurationLabel = null;
        /// <summary>
        /// Recolored only by _HandleTagColor for primary items, together with _currencyPrice.
        /// </summary>
        [SerializeField]
        private Image _backgroundTag = null;

        [Header("Coin prefab instantiation")]
        [SerializeField]
        private GameObject[] _coinPrefabParent = null;
        [SerializeField]
        private GameObject _coinPrefab = null;
        /// <summary>
        /// Switched on or off every frame in Update to match ContainCoin; its parent's layout is
        /// rebuilt once after OnEnable for coin items.
        /// </summary>
        [SerializeField]
        private GameObject _coinPrefabParentPrice = null;

        [Header("Image containers")]
        [SerializeField]
        private RawImage[] _mainImages = null;


        [Header("Animators")]
        [SerializeField]
        private Animator _bannerAnimator = null;
        [SerializeField]
        private LocalizedText _bannerName = null;

        [Header("Color banner background")]
        [SerializeField]
        private Image _colorTagName = null;
        /// <summary>
        /// Pairs each ShopTag with a banner color; if several entries share a tag, the last one in
        /// the list wins.
        /// </summary>
        [SerializeField]
        private List<ColorTagName> _colorTagNameList = null;

        [Header("Introduc price")]
        [SerializeField]
        private GameObject _introducPriceContainer = null;
        /// <summary>
        /// Template for the introductory price badge, instantiated under _introducPriceContainer.
        /// </summary>
        [SerializeField]
        private IntroducPriceItem _introducPricePrefab = null;
        /// <summary>
        /// Badge created the first time an introductory price is shown and reused for every later
        /// one on this tile.
        /// </summary>
        private IntroducPriceItem _introducPriceCreated = null;
        /// <summary>
        /// Looked up in Awake, or lazily in _HandleElementSize if still unset; it receives the
        /// size, LastElement, IsIntroductory and Renewable values.
        /// </summary>
        private Animator _shopItemAnimator = null;

        #endregion

        /// <summary>
        /// Shopitem data.
        /// </summary>
        protected ShopManager.ShopItem _shopItem = null;

        /// <summary>
        /// Null when no main images are configured, in which case the popups receive no texture.
        /// </summary>
        private Texture TexturePopupToDisplay
        {
            get { return _mainImages.Length > 0 ? _mainImages[0].texture : null; }
        }

        /// <summary>
        /// Tag For background color.
        /// </summary>
        [Header("Color etiquette")]
        [SerializeField]
        private Color _colorBackgroundeHardCurrency = Color.grey;
        /// <summary>
        /// Applied to _currencyPrice for primary items, while _colorBackgroundeHardCurrency goes to
        /// _backgroundTag.
        /// </summary>
        [SerializeField]
        private Color _colorTextHardCurrency = Color.white;

        /// <summary>
        /// Fetched in Start; every click rewrites this controller's content and button callback
        /// before showing it.
        /// </summary>
        private ShopPopupConfirmationBuy _shopPopupConfirmationBuy = null;

        /// <summary>
        /// Key returned by the avatar loader; while it is non-null _HandleFillImages makes no new
        /// avatar request, and OnDisable releases the resource under this key.
        /// </summary>
        private string _avatarPath = null;

        /// <summary>
        /// Set in OnEnable for coin items so that the next Update forces one layout rebuild, after
        /// which Update clears it.
        /// </summary>
        private bool _isEnabled = false;

        // Banners animation triggers
        public const string BANNER_TRIGGER_NORMAL        = "ShopNormalOffer";
        /// <summary>
        /// Trigger for an avatar item with no tag and no promotion, as opposed to
        /// BANNER_TRIGGER_NORMAL for other items.
        /// </summary>
        public const string BANNER_TRIGGER_NORMAL_AVATAR = "ShopOfferNormalAvatar";
        /// <summary>
        /// The two promotion triggers below take precedence over every tag trigger in
        /// _HandleBannerAnimation.
        /// </summary>
        public const string BANNER_TRIGGER_SPE_OFFER_PRICE   = "ShopOfferSpeOfferPrice";
        public const string BANNER_TRIGGER_SPE_OFFER_QUANTITY   = "ShopOfferSpeOfferQuantity";

        /// <summary>
        /// Tag triggers, chosen by the switch in _HandleBannerAnimation when neither promotion
        /// applies.
        /// </summary>
        public const string BANNER_TRIGGER_POPULAR       = "ShopOfferPopular";
        public const string BANNER_TRIGGER_NEW           = "ShopOfferNew";
        public const string BANNER_TRIGGER_BEST_VAL      = "ShopOfferBestValue";
        public const string BANNER_TRIGGER_HOT           = "ShopOfferHot";

        /// <summary>
        /// Loading prefab shown while an avatar downloads; it is hidden and cleared when
        /// _HandleFillImages receives a texture.
        /// </summary>
        private Transform _loading = null;
        /// <summary>
        /// Read-only access to the item the tile currently shows; null until SetData has been given
        /// data.
        /// </summary>
        public ShopManager.ShopItem Item
        {
            get { return _shopItem; }
        }

        #region MonoBehaviour functions

        /// <summary>
        /// Awake runs once per instance, so the click listener and the coin instances are added
        /// only once, however often the tile is reused with new data.
        /// </summary>
        private void Awake()
        {
            _InitiliazeButtonItem();
            _InstantiateCoin();

            _shopItemAnimator = GetComponent<Animator>();
        }

        /// <summary>
        /// Shows a loading prefab under this tile; the Texture overload of _HandleFillImages hides
        /// it once an image is delivered.
        /// </summary>
        public void OnAvatarStartDownloaded()
        {
            _loading = UIManager.Instance.ActiveLoadingPrefab(LoadingPrefabUser.AvatarItem, transform);
        }

        void OnEnable()
        {
            // WaitWhile defers this block until _shopItem is non-null, since the tile can be
            // enabled before SetData has given it an item.
            UIManager.Instance.WaitWhile(() => _shopItem == null, () =>
            {
                _HandleElementSize(_shopItem.size);

                _HandleBannerAnimation(_shopItem.tag);

                _HandlePriceElement();

                _HandleIntroPrice();

                // Requests the avatar again, for instance after OnDisable released it; if
                // _avatarPath is still set, _HandleFillImages skips the request.
                if (_shopItem.ContainAvatar)
                {
                    InitiliazeAvatarItem();
                }

                // Only coin items ask Update for a layout rebuild.
                _isEnabled = _shopItem.ContainCoin;
            });
        }

        private void Update()
        {
            // Keeps the coin price element in step with the item every frame.
            _coinPrefabParentPrice.SetActive(_shopItem.ContainCoin);

            if (_isEnabled)
            {
                _isEnabled = false;

                // Rebuilds the parent's layout at once so the price element just switched on is
                // laid out immediately rather than waiting for the next layout pass.
                LayoutRebuilder.ForceRebuildLayoutImmediate(_coinPrefabParentPrice.transform.parent.GetComponent<RectTransform>());
            }
        }

        void OnDisable()
        {
            // Releases the avatar resource requested by _HandleFillImages and clears the key, so
            // the next enable or SetData can request an avatar again.
            if (_avatarPath != null)
            {
                ResourceManager.Instance.DestroyResource(ResourceManager.avatarGroupId, _avatarPath, true);
                _avatarPath = null;
            }
        }

        #endregion

        /// <summary>
        /// A null entry hides the tile and stops; otherwise the tile is shown, initialized from the
        /// item, and given the width sizeAvatar while its height is kept.
        /// </summary>
        public override void SetData(BaseScrollerObject data, float sizeAvatar)
        {
            if (data == null)
            {
                gameObject.SetActive(false);
                return;
            }
            else
            {
                gameObject.SetActive(true);
            }

            // Forgets any previous avatar key so that _HandleFillImages requests this item's
            // avatar instead of skipping it.
            _avatarPath = null;

            // The cast throws if data is not a ShopManager.ShopItem.
            _Initialize((ShopManager.ShopItem)data);

            GetComponent<RectTransform>().sizeDelta = new Vector2(sizeAvatar, GetComponent<RectTransform>().sizeDelta.y);
        }

        /// <summary>
        /// Price, introductory price, quantity, tag color and image are applied here; the size
        /// trigger and banner are applied only in OnEnable, which also applies the price and
        /// introductory price again.
        /// </summary>
        private void _Initialize(ShopManager.ShopItem shopItem)
        {
            _shopItem = shopItem;

            _HandleTagColor(_shopItem.primary);

            _HandlePriceElement();

            _HandleIntroPrice();

            _HandleQuantityElement(_shopItem.ContainPassVIP);

            if (_shopItem.ContainAvatar)
            {
                InitiliazeAvatarItem();
            }
            else
            {
                // Items without an avatar take their image from ShopManager, falling back to the
                // base cover texture.
                _LoadCustomTexture();
            }
        }

        private void _InitiliazeButtonItem()
        {
            // The click sound plays before the purchase flow opens the confirmation popup.
            GetComponent<Button>().onClick.AddListener(() =>
            {
                AudioManagerScript.Instance.Play(SoundIDEnum.Snap, 1);
                _Purchase();
            });
        }

        /// <summary>
        /// Coin Prefab instantiate in the coin prefab container.
        /// </summary>
        private void _InstantiateCoin()
        {
            // One coin instance per configured parent, created from the same prefab.
            for (int i = 0; i < _coinPrefabParent.Length; i++)
            {
                GameObject parent = _coinPrefabParent[i];
                GameObject elemPointCoin = Instantiate(_coinPrefab);

                // Only the x pivot is moved to 0, so the coin lines up from its left edge; the y
                // pivot keeps the prefab's value.
                elemPointCoin.GetComponent<RectTransform>().pivot = new Vector2(0, elemPointCoin.GetComponent<RectTransform>().pivot.y);

				BasicFunc.SetParent(elemPointCoin, parent);
            }
        }

        #region Life cycle functions

        private void Start()
        {
            // Resolved in Start rather than Awake; the click handler uses it, so a click before
            // Start would find it unset.
            _shopPopupConfirmationBuy = UIManager.Instance.GetController<ShopPopupConfirmationBuy>(ControllerViewID.ShopPopupConfirmationBuy);
        }

        #endregion

        #region HandleFill

        /// <summary>
        /// Handle fill image by Avatar name.
        /// </summary>
        /// <param name="avatarName"></param>
        private void _HandleFillImages(string avatarName)
        {
            // Allows a single avatar request per tile: while _avatarPath is set, further calls
            // return at once.
            if (_avatarPath != null)
            {
                return;
            }
            // The Texture overload is passed as the callback, so the loaded avatar ends up in
            // every main image.
            _avatarPath = AvatarPlayerData.Instance.LoadAvatarAsync(avatarName, _HandleFillImages);
        }

        ///<summary>
        ///Handle fill image by Texture.
        /// </summary>
        /// <param name="textureShopItem"></param>
        private void _HandleFillImages(Texture textureShopItem)
        {
            // The same texture is assigned to every main image.
            for (int i = 0; i < _mainImages.Length; i++)
            {
                _mainImages[i].texture = textureShopItem;
            }

            // Only hides a loading prefab that OnAvatarStartDownloaded showed for this tile.
            if (_loading != null)
            {
                UIManager.Instance.DesactiveLoadingPrefab(LoadingPrefabUser.AvatarItem);
                _loading = null;
            }
        }
        #endregion

        #region HandleElement

        /// <summary>
        /// Handle different elements by the size index.
        /// </summary>
        /// <param name="size"></param>
        private void _HandleElementSize(int size)
        {
            // Builds the trigger from the size: size 2 gives "S2", a VIP pass of size 2 gives
            // "S2Pass", and an avatar item gives "S1Avatar" whatever its size, or "S1AvatarPass"
            // if it is also a pass.
            string triggerValue = "S" + size;

            if (_shopItem.ContainAvatar)
            {
                triggerValue = "S1Avatar";
            }
            if(_shopItem.ContainPassVIP)
            {
                triggerValue += "Pass";
            }

            if (_shopItemAnimator == null)
            {
                _shopItemAnimator = GetComponent<Animator>();
            }
            _shopItemAnimator.SetTrigger(triggerValue);
            // Lets the animator treat the last tile of a category differently.
            _shopItemAnimator.SetBool("LastElement", _shopItem.lastInCat);
        }

        private void _HandleTagColor(bool isPrimary)
        {
            // Items that are not primary keep their current colors, as nothing is changed for them
            // here.
            if(isPrimary)
            {
                _backgroundTag.color    = _colorBackgroundeHardCurrency;
                _currencyPrice.color    = _colorTextHardCurrency;
            }
        }

        private void _HandleIntroPrice()
        {
            // Set on every call, so items without an introductory price switch the animator's
            // IsIntroductory back to false.
            _shopItemAnimator.SetBool("IsIntroductory", _shopItem.IsIntroPrice());

            if (!_shopItem.IsIntroPrice())
                return;

            // The intro price badge is made only once per tile; its text is set for each intro
            // offer the tile shows.
            if (_introducPriceCreated == null)
            {
                _introducPriceCreated = Instantiate(_introducPricePrefab);
                _introducPriceCreated.gameObject.SetActive(true);
                BasicFunc.SetParent(_introducPriceCreated.gameObject, _introducPriceContainer);
                _introducPriceCreated.infoPriceText.SetText(_shopItem.introPriceText);
                // The container takes the parent's width, with Abs because sizeDelta can be
                // negative under stretched anchors; its height is fixed at 140.
                float width = Mathf.Abs(transform.parent.GetComponent<RectTransform>().sizeDelta.x);
                _introducPriceContainer.GetComponent<RectTransform>().sizeDelta = new Vector2(width, 140f);
            }
            // Updates the badge text for each item, including a reused badge.
            _introducPriceCreated.infoPriceText.SetText(_shopItem.introPriceText);
        }

        /// <summary>
        /// Handle price element.
        /// </summary>
        private void _HandlePriceElement()
        {
            // Chooses one of three layouts: non-primary items use the coin texts, primary VIP
            // passes use the pass texts, and other primary items use the currency texts; in the
            // coin and currency layouts a price promotion shows the promotional price with the
            // regular one as the old price.
            string priceText = _shopItem.ComputeFormatedPrice();
            string newPriceText = _shopItem.ComputeFormatedPromoPrice();

            if (!_shopItem.primary)
            {
                if (_shopItem.pricePromo)
                {
                    _coinPrice.text = newPriceText;
                    _oldCoinPrice.text = priceText;

                }
                else
                {
                    _coinPrice.text = priceText;
                }
            }
            else if (_shopItem.ContainPassVIP)
            {
                // One-day passes are not renewable; a renewable pass with quantity 1 is still
                // treated as recurrent for the animator but shows the full price, e.g. quantity 3
                // shows the monthly price while quantity 1 shows formatedPrice.
                bool isRecurrentPayment = !_shopItem.IsOneDayVIP;

                bool isRecurrentPaymentDisplayed = isRecurrentPayment && _shopItem.quantity != 1;

                _passPrice.text = isRecurrentPaymentDisplayed ? _shopItem.vipPassPriceMonthFormated : _shopItem.formatedPrice;
                _perPeriod.gameObject.SetActive(isRecurrentPaymentDisplayed);

                _levyText.gameObject.SetActive(isRecurrentPaymentDisplayed);
                _savingText.gameObject.SetActive(isRecurrentPaymentDisplayed);

                // Deferred until the animator exists and is active and enabled, so a tile set up
                // while inactive gets the Renewable value once it is activated.
                UIManager.Instance.WaitUntil(() => _shopItemAnimator != null && _shopItemAnimator.isActiveAndEnabled, () =>
                {
                    _shopItemAnimator.SetBool("Renewable", isRecurrentPayment);
                });

                // One-day passes stop here, with their levy and saving texts already hidden.
                if (!isRecurrentPayment)
                    return;

                // The levy text is filled with, in order, the formatted full price, the quantity
                // and the saving amount.
                List<object> levyTextArgs = new List<object>();
                levyTextArgs.Add(_shopItem.ComputeFormatedPrice());
                levyTextArgs.Add(_shopItem.quantity);
                levyTextArgs.Add(_shopItem.vipPassSaving);
                _levyText.SetLocId(3325, levyTextArgs);

                // With no positive saving the saving text is blanked, so no zero or negative
                // amount is shown.
                if (_shopItem.vipPassSaving > 0)
                {
                    List<object> savingTextArgs = new List<object>();
                    savingTextArgs.Add(_shopItem.vipPassSavingFormated);
                    _savingText.SetLocId(3519, savingTextArgs);
                }
                else
                {
                    _savingText.SetText(string.Empty);
                }
            }
            else if (_shopItem.pricePromo)
            {
                _currencyPrice.text = newPriceText;
                _oldCurrencyPrice.text = priceText;
            }
            else
            {
                _currencyPrice.text = priceText;
            }
        }

        private void _HandleQuantityElement(bool isPassVip)
        {
            // Coin quantities are shown with thousands separators; passes show their duration
            // label instead.
            if (!isPassVip)
            {
                //Modify textinfocoin by shopitem
                if (_shopItem.quantityPromo)
                {
                    _quantity.text = StringProcessor.FormatThousands(_shopItem.ComputeNewQuantity());
                }
                else
                {
                    _quantity.text = StringProcessor.FormatThousands(_shopItem.ComputeQuantity());
                }
            }
            else
            {
                _passDurationLabel.SetText(_shopItem.label);
            }
        }

        /// <summary>
        /// Handle banner element
        /// </summary>
        /// <param name="tagBannerItem"></param>
        private void _HandleBannerAnimation(ShopManager.ShopTag tagBannerItem)
        {
            // A price promotion wins over a quantity promotion, and either one returns before the
            // tag color and tag trigger are applied.
            if (_shopItem.pricePromo)
            {
                _bannerAnimator.ResetTrigger(BANNER_TRIGGER_SPE_OFFER_PRICE);
                _bannerAnimator.SetTrigger(BANNER_TRIGGER_SPE_OFFER_PRICE);
                _bannerName.SetLocId(LocalizationManager.PROMO_BANNER_SPECIAL_OFFER);
                return;
            }
            if (_shopItem.quantityPromo)
            {
                _bannerAnimator.ResetTrigger(BANNER_TRIGGER_SPE_OFFER_QUANTITY);
                _bannerAnimator.SetTrigger(BANNER_TRIGGER_SPE_OFFER_QUANTITY);
                _bannerName.SetLocId(LocalizationManager.PROMO_BANNER_SPECIAL_OFFER);
                return;
            }

            // Every matching entry is applied in order, so the last match wins; with no match the
            // banner color stays as it was.
            for (int i = 0; i < _colorTagNameList.Count; i++)
            {
                ColorTagName colorTagName = _colorTagNameList[i];
                if (tagBannerItem == colorTagName.shopTag)
                {
                    _colorTagName.color = colorTagName.colorElement;
                }
            }


            // Only a tag without a case here reaches default, which sets no trigger and leaves the
            // banner text unchanged; None also leaves the text unchanged.
            switch (tagBannerItem)
            {
                case ShopManager.ShopTag.Best:
                    _bannerAnimator.SetTrigger(BANNER_TRIGGER_BEST_VAL);
                    _bannerName.SetLocId(LocalizationManager.PROMO_BANNER_BEST_VALUE); //BEST VALUE
                    break;
                case ShopManager.ShopTag.Hot:
                    _bannerAnimator.SetTrigger(BANNER_TRIGGER_HOT);
                    _bannerName.SetLocId(LocalizationManager.PROMO_BANNER_HOT); //HOT OFFER
                    break;
                case ShopManager.ShopTag.New:
                    _bannerAnimator.SetTrigger(BANNER_TRIGGER_NEW);
                    _bannerName.SetLocId(LocalizationManager.PROMO_BANNER_NEW); //NEW OFFER
                    break;
                case ShopManager.ShopTag.Popular:
                    _bannerAnimator.SetTrigger(BANNER_TRIGGER_POPULAR);
                    _bannerName.SetLocId(LocalizationManager.PROMO_BANNER_POPULAR); //POPULAR
                    break;
                case ShopManager.ShopTag.None:
                    if (_shopItem.ContainAvatar)
                    {
                        _bannerAnimator.SetTrigger(BANNER_TRIGGER_NORMAL_AVATAR);
                    }
                    else
                    {
                        _bannerAnimator.SetTrigger(BANNER_TRIGGER_NORMAL);
                    }
                    break;
                default:
                    break;
            }
        }

        public void InitiliazeAvatarItem()
        {
            // Avatars are requested by the item's AvatarIndex turned into a string, through the
            // single-request guard in _HandleFillImages.
            _HandleFillImages(_shopItem.AvatarIndex.ToString());
        }


        #endregion


        #region Purchase

        private void _Purchase()
        {
            // Counts the selection and appends the item id to the tracked list, separated by " |
            // ", before any popup is shown.
            DNAManager.Instance.nbItemSelected ++;
            DNAManager.Instance.itemSelected += " | " + _shopItem.id;

            // Create localized string (generic string + price)
            List<object> itemTypes = new List<object>();
            // The confirmation text shows the promotional price when pricePromo is set, otherwise
            // the regular price.
            itemTypes.Add(_shopItem.pricePromo ? _shopItem.ComputeFormatedPromoPrice() : _shopItem.ComputeFormatedPrice());
            string localizedString = LocalizationManager.Instance.GetLocalizedString(LocalizationManager.PP_BUY_THIS_ITEM, itemTypes);

            if (_shopItem.ContainAvatar)
            {
                // For avatars the localized coin word is put before the question mark: "Buy for
                // 500?" has '0' before '?', so it becomes "Buy for 500 <coin>?", while "Buy for
                // 500 ?" keeps its space and becomes "Buy for 500 <coin> ?"; Replace acts on every
                // '?' in the text.
                if (localizedString.Contains("?"))
                {
                    string spaceString = string.Empty;
                    int index = localizedString.IndexOf("?");
                    string precedentCharacter = localizedString.Substring(index - 1, 1);
                    bool isWhiteSpace = char.IsWhiteSpace(precedentCharacter[0]);

                    spaceString = isWhiteSpace ? " " : string.Empty;

                    string textLocalisation = string.Empty;
                    textLocalisation = LocalizationManager.Instance.GetLocalizedString(LocalizationManager.PP_COIN) + spaceString + "?";

                    if (isWhiteSpace)
                    {
                        localizedString = localizedString.Replace("?", textLocalisation);
                    }
                    else
                    {
                        localizedString = localizedString.Replace("?", " " + textLocalisation);
                    }
                }

                // Avatar confirmations show only the message and image, with both extra text
                // fields empty.
                _shopPopupConfirmationBuy.SetPopup(localizedString, string.Empty, string.Empty, TexturePopupToDisplay, _shopItem);
            }
            else if (_shopItem.ContainPassVIP)
            {
                string passVipLabel = LocalizationManager.Instance.GetLocalizedString(LocalizationManager.PP_DESCRIPTION_VIP_PASS);
                _shopPopupConfirmationBuy.SetPopup(localizedString, passVipLabel, _shopItem.label, TexturePopupToDisplay, _shopItem);
            }
            else
            {
                // The quantity shown is the promotional one when quantityPromo is set.
                string quantity = _shopItem.quantityPromo ? _shopItem.newQuantity.ToString() : _shopItem.quantity.ToString();

                _shopPopupConfirmationBuy.SetPopup(localizedString, _shopItem.label, quantity, TexturePopupToDisplay, _shopItem);
            }

            // Runs when the player answers: the popup is hidden first and, only on a yes, the
            // loading view and purchase start after the popup's out-animation time plus one
            // millisecond.
            _shopPopupConfirmationBuy.SetButtonsCallback((bool buyOk) =>
            {
                UIManager uim = UIManager.Instance;

                uim.HideView(_shopPopupConfirmationBuy, null, () =>
                {
                    if (buyOk)
                    {
                        float hideTimeAnim = UIManager.Instance.GetPopupCommunViewOutAnimTime();

                        uim.DelayTimeCall(hideTimeAnim + 0.001f, () =>
                        {
                            uim.ShowView(ControllerViewID.LoadingView);

                            // Read before the purchase starts and handed to _FinishedBuy, which
                            // passes it on to the payment tracking.
                            bool isIntroPrice = _shopItem.IsIntroPrice();

                            // Both a completed and a failed promise end in _FinishedBuy; a failure
                            // passes no purchase object.
                            ShopManager.Instance.BuyShopItem(_shopItem)
                                .Then((bs) => { _FinishedBuy(bs.success, bs.purchase, isIntroPrice); })
                                .Fail(() => { _FinishedBuy(false, null, isIntroPrice); });
                        });
                    }
                });

                // The answer sound plays at once, without waiting for the popup to hide.
                AudioManagerScript.Instance.Play(buyOk ? SoundIDEnum.Popup_Affirmation : SoundIDEnum.Popup_Negation, 1.0f);
            });

            UIManager.Instance.ShowView(_shopPopupConfirmationBuy);
        }

        void _FinishedBuy(bool success, OnePF.Purchase purchase, bool isIntroPrice)
        {
            // Starts as the confirmation popup and is replaced by the meta popup for every outcome
            // except a successful VIP pass; it is shown once the loading view has hidden.
            ControllerView displayedPopup = _shopPopupConfirmationBuy;
            Texture textureImgPP = null;

            if (success)
            {
                int quantityPromoCoin = 0;

                if(_shopItem.ContainAvatar)
                {
                    // HANDLE BUY AVATAR
                    AvatarPlayerData.Instance.LoadAvatarAsync(_shopItem.AvatarIndex.ToString(), (data) => { textureImgPP = data; });

                    // DNA New tracking buy coin

                    quantityPromoCoin = (int)-_shopItem.price;
                    string label = _shopItem.itemTypes + " index : " + _shopItem.AvatarIndex;

                    DNAManager.Instance.SendStoreCoinsChange(quantityPromoCoin, DNAManager.StoreCoinsAction.AvatarPurchase, label);
                    DNAManager.Instance.SendItemUnlock(AppCoreDatas.Instance.AvatarID.ToString(), "Avatar", "Coins");
                }
                else if(_shopItem.ContainCoin)
                {
                    textureImgPP = TexturePopupToDisplay;

                    // The base quantity is reported, not the promotional one.
                    quantityPromoCoin = _shopItem.quantity;

                    string labelItem = string.Empty;
                    WSManager.HoustonPrimaryTrade housTrade = ShopManager.Instance.GetPrimaryTradeFromShopItem(_shopItem);

                    labelItem = "Coin_Purchase" + " ID : " + housTrade.trade_id + " name : " + _shopItem.label;

                    DNAManager.Instance.SendStoreCoinsChange(quantityPromoCoin, DNAManager.StoreCoinsAction.CoinPurchase, labelItem);
                }

                // Payment tracking runs only for primary items and reads purchase.OrderId from the
                // purchase object.
                if (_shopItem.primary)
                {
                    _SendTrackingPayementInfo(purchase.OrderId, isIntroPrice);
                }

                AudioManagerScript.Instance.Play(SoundIDEnum.Shop_Purchase_Complete, 1.0f);

                string localizedStringSuccessBuy = LocalizationManager.Instance.GetLocalizedString(LocalizationManager.PP_PURCHASE_COMPLETE);

                if(_shopItem.ContainPassVIP)
                {
                    string passVipLabel = LocalizationManager.Instance.GetLocalizedString(LocalizationManager.PP_DESCRIPTION_VIP_PASS);
                    _shopPopupConfirmationBuy.SetPopup(localizedStringSuccessBuy, passVipLabel, _shopItem.label, TexturePopupToDisplay, _shopItem);
                    displayedPopup = _shopPopupConfirmationBuy;
                    // The callback is set to null so that the buy flow set in _Purchase is not
                    // attached to this success message.
                    _shopPopupConfirmationBuy.SetButtonsCallback(null);

                    // Marks the player as VIP and lets ShopManager reorder the tabs.
                    AppCoreDatas.Instance.IsPlayerVIP = true;
                    ShopManager.Instance.ManageTabOrder();
                }
                else
                {
                    MetaPopup metaPopup = UIManager.Instance.GetController<MetaPopup>(ControllerViewID.MetaPopup);
                    displayedPopup = metaPopup;
                    metaPopup.SetTextureImage = textureImgPP;
                    // Closing the success popup leads, for avatars, to a second popup offering to
                    // equip the new avatar; other items just hide it.
                    metaPopup.SetOneButtonPopup(localizedStringSuccessBuy, () =>
                    {
                        if (_shopItem.ContainAvatar)
                        {
                            List<int> idPopUpLoc = new List<int>();

                            string localisedStringTwoChoice = LocalizationManager.Instance.GetLocalizedString(LocalizationManager.PP_EQUIP_AVATAR);
                            idPopUpLoc.Add(2688);
                            idPopUpLoc.Add(2689);

                            metaPopup.SetTextureImage = textureImgPP;

                            metaPopup.SetTwoButtonsPopup(localisedStringTwoChoice
                                    , () =>
                                    {
                                        UIManager.Instance.HideView(ControllerViewID.MetaPopup);
                                    }
                                     , () =>
                                     {
                                         UIManager.Instance.HideView(ControllerViewID.MetaPopup);

                                         // CHANGE AVATAR NOW
                                         AppCoreDatas.Instance.AvatarID = _shopItem.AvatarIndex;
                                         ConnectionManager.Instance.SendUpdateDancercardObject(DNAManager.PlayerDCAction.EditDancerCard);
                                     }
                                     , idPopUpLoc);


                        }
                        else
                        {
                            UIManager.Instance.HideView(ControllerViewID.MetaPopup);
                        }

                    }, string.Empty, MetaPopup.MetaPopUpSkin.NONE);
                }
            }
            else
            {
                AudioManagerScript.Instance.Play(SoundIDEnum.Shop_Purchase_Error, 1.0f);

                MetaPopup metaPopup = UIManager.Instance.GetController<MetaPopup>(ControllerViewID.MetaPopup);
                displayedPopup = metaPopup;

                string localizedStringErrorBuy = string.Empty;

                // An avatar failure without a purchase object is shown as not enough coins; every
                // other failure shows a generic error.
                if (_shopItem.ContainAvatar && purchase == null)
                {
                    localizedStringErrorBuy = LocalizationManager.Instance.GetLocalizedString(LocalizationManager.PP_NOT_ENOUGHT_COIN);
                }
                else
                {
                    localizedStringErrorBuy = LocalizationManager.Instance.GetLocalizedString(LocalizationManager.PP_ERROR_OCCURED);
                }

                metaPopup.SetErrorPopup(localizedStringErrorBuy, null, string.Empty);
            }

            // The result popup and tab rebuild wait until the loading view is hidden; avatar and
            // VIP pass items reopen on their own tab whether or not the purchase succeeded.
            UIManager.Instance.HideView(ControllerViewID.LoadingView, null, () =>
            {
                UIManager.Instance.ShowView(displayedPopup);
                ShopView shopView = UIManager.Instance.GetController<ShopView>(ControllerViewID.ShopView);
                if (_shopItem.ContainAvatar)
                {
                    shopView.TabToOpen = ShopManager.ShopItemType.Avatar;
                    shopView.RebuildTabs();
                }
                else if(_shopItem.ContainPassVIP)
                {
                    shopView.TabToOpen = ShopManager.ShopItemType.PassVIP;
                    shopView.RebuildTabs();
                }
            });
        }

        /// <summary>
        /// Send Tracking for DNA profile.
        /// </summary>
        private void _SendTrackingPayementInfo(string firstPartyID, bool isIntroPrice)
        {

            // Builds the promotions string and sends the purchase to DNAManager, using the product
            // id of the matching primary trade.
            HoustonPrimaryTrade housTrade;

            // If the trade is missing, this logs and skips the tracking.
            if (!ShopManager.Instance.HoustPrimTradesById.TryGetValue(_shopItem.id, out housTrade))
            {
                // Without a matching trade nothing is sent.
                Debug.LogError("ShopItem DNA Tracking: can't find primary trade corresponding to shop item id " + _shopItem.id);
                return;
            }

            string promotions = string.Empty;
            // Inclure promotion
            if (_shopItem.pricePromo)
            {
                // With price 10 and newPrice 7, and a quantity of 100 raised to 150, the string
                // becomes "Price=3|Quantity=50".
                double priceDisplayStrike = _shopItem.price - _shopItem.newPrice;

                promotions += "Price=" + priceDisplayStrike;
            }

            if (_shopItem.quantityPromo)
            {
                // The separator is added only when both promotions are present.
                if(_shopItem.pricePromo)
                   promotions += "|";

                double quantityPromo = _shopItem.newQuantity - _shopItem.quantity;

                promotions += "Quantity=" + quantityPromo;
            }

            // The product id reported comes from the trade's for entry, not from the shop item's
            // id.
            string shopItemId = housTrade.@for.product_id;

            DNAManager.Instance.SendPlayerIAP(_shopItem, shopItemId, promotions, firstPartyID, isIntroPrice);
        }

        #endregion



        // Try load in resources and server.
        private Texture _LoadCustomTexture()
        {
			var tex = ShopManager.Instance.GetItemCustomImage(_shopItem);
            // A texture from ShopManager is shown and returned; otherwise the base cover is shown,
            // a message is logged and null is returned.
            if(tex != null)
            {
                _HandleFillImages(tex);
                return tex;
            }

            _HandleFillImages(UIManager.Instance.TexSongCoverBase);
            Debug.Log(gameObject.name + " : Texture not loaded in the shop for item :" + _shopItem.label);
            return null;
        }


        /// <summary>
        /// Serializable so that the tag and color pairs can be edited in _colorTagNameList in the
        /// Inspector.
        /// </summary>
        [Serializable]
        public struct ColorTagName
        {
            public ShopManager.ShopTag shopTag;
            public Color colorElement;
        }
    }
}

/*
 * Confirmation popup shown for a shop item. On initialization it places two coin icons and creates
 * No and Yes buttons in one container. SetPopup fills the texts and image and chooses between the
 * avatar, VIP-pass and default layouts. SetButtonsCallback wires either a Yes/No pair that reports
 * the choice, or a single Ok button that closes the popup. Before each show the button labels and
 * animations are refreshed from the button types; on hide both buttons lose their listeners, and
 * any intro-price label is destroyed.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace WelsaRix
{
    public class ShopPopupConfirmationBuy : ControllerView
    {
        [SerializeField]
        [Header("Container")]
        RectTransform _containerRect = null;

        [SerializeField]
        [Header("Title")]
        Localization.LocalizedText _titleText = null;

        [Header("Body container")]
        [SerializeField]
        RectTransform _descriptionContainer = null;

        [Header("Description container")]
        [SerializeField]
        Localization.LocalizedText _itemNameTxt = null;

        [SerializeField]
        Localization.LocalizedText _descriptionTxt = null;

        [SerializeField]
        RawImage _itemBoughtImg = null;

        [SerializeField]
        Localization.LocalizedText _VIPPassDurationText = null;

        [SerializeField]
        [Header("Container button instantiated")]
        GameObject _containerButton = null;

        [Header("Coin prefab instantiation")]
        [SerializeField]
        GameObject _coinPrefabParentTitle = null;

        [SerializeField]
        GameObject _coinPrefabParentBottom = null;

        [SerializeField]
        GameObject _coinPrefab = null;

        [SerializeField]
        RectTransform _rightCont;

        [Header("Introduc price")]
        [SerializeField]
        GameObject _containerIntroducPrice = null;

        [SerializeField] IntroducPriceItem _introducPricePrefab = null;

        GenericButton _buttonTemplateYes = null;

        GenericButton _buttonTemplateNo = null;

        /// <summary>
        /// Created by SetPopup only for a VIP pass with an intro price, and destroyed on hide.
        /// </summary>
        IntroducPriceItem _introducPriceObject;


        protected override void _OnInitialize()
        {
            _id = ControllerViewID.ShopPopupConfirmationBuy;
            _type = ViewType.Popup;

            _InstantiateCoin();

            //Buttons
            _buttonTemplateNo = UIManager.Instance.InstantiateButton(_containerButton, GenericButton.ButtonPopupType.No);

            _buttonTemplateYes = UIManager.Instance.InstantiateButton(_containerButton, GenericButton.ButtonPopupType.Yes);
        }

        void _InstantiateCoin()
        {
            GameObject chipObj = Instantiate(_coinPrefab);
            chipObj.SetParent(_coinPrefabParentTitle);

            GameObject chipObjOther = Instantiate(_coinPrefab);
            chipObjOther.SetParent(_coinPrefabParentBottom);
        }

        protected override void _OnPreShow(ControllerView contrViewToHide)
        {
            _HandleButtonSetUp();
        }

        void _HandleButtonSetUp()
        {
            // Labels are read from buttonPopupType, so a type changed by SetButtonsCallback before
            // the popup shows is reflected here.
            _buttonTemplateNo.buttonTxt.SetText(UIManager.Instance.SetButtonTextFromType(_buttonTemplateNo.buttonPopupType));
            UIManager.Instance.PlayButtonAnimation(_buttonTemplateNo.buttonPopupType.ToString(), _buttonTemplateNo.buttonAnimator);

            _buttonTemplateYes.buttonTxt.SetText(UIManager.Instance.SetButtonTextFromType(_buttonTemplateYes.buttonPopupType));
            UIManager.Instance.PlayButtonAnimation(_buttonTemplateYes.buttonPopupType.ToString(), _buttonTemplateYes.buttonAnimator);

            // The layout is rebuilt at once so the popup's size matches the new labels in the same
            // frame.
            LayoutRebuilder.ForceRebuildLayoutImmediate(GetComponent<RectTransform>());
        }

        /// <summary>
        /// Three layouts exist: an avatar item shows the title coin and hides the description, a
        /// VIP pass shows its duration and any intro price, and any other item shows an "x" count
        /// with the bottom coin.
        /// </summary>
        public void SetPopup(string titleText, string itemNameText, string descriptionText, Texture itemBoughtTexture, ShopManager.ShopItem shopItem)
        {
            _titleText.SetText(titleText);
            _itemNameTxt.SetText(itemNameText);
            _descriptionTxt.SetText(descriptionText);

            // The right-hand container is hidden only for avatar items.
            _rightCont.gameObject.SetActive(!shopItem.ContainAvatar);
            _itemNameTxt.gameObject.SetActive(!string.IsNullOrEmpty(itemNameText));
            _descriptionTxt.gameObject.SetActive(!string.IsNullOrEmpty(descriptionText));

            // The title coin starts hidden each time; only the avatar branch turns it back on.
            _coinPrefabParentTitle.gameObject.SetActive(false);
            
            
            if (shopItem.ContainAvatar)
            {
                _descriptionContainer.gameObject.SetActive(false);
                _coinPrefabParentTitle.gameObject.SetActive(true);
                _VIPPassDurationText.gameObject.SetActive(false);
            }
            else if (shopItem.ContainPassVIP)
            {
                _descriptionContainer.gameObject.SetActive(true);

                _coinPrefabParentBottom.gameObject.SetActive(false);

                _VIPPassDurationText.gameObject.SetActive(true);
                _VIPPassDurationText.SetText(shopItem.label);

                _HandleIntroducPrice(shopItem);
            }
            else
            {
                // Other items get their description prefixed with "x". For example, "500" becomes
                // "x500".
                _descriptionTxt.SetText("x" + descriptionText);

                _descriptionContainer.gameObject.SetActive(true);
                _coinPrefabParentBottom.gameObject.SetActive(true);

                _VIPPassDurationText.gameObject.SetActive(false);
            }

            // The image is sized to the texture's own width and height in pixels.
            _itemBoughtImg.rectTransform.sizeDelta = new Vector2(itemBoughtTexture.width, itemBoughtTexture.height);
            _itemBoughtImg.texture = itemBoughtTexture;

        }

        /// <summary>
        /// Shows the intro-price container only when the item has an intro price, and then adds a
        /// new label with that price text.
        /// </summary>
        void _HandleIntroducPrice(ShopManager.ShopItem shopItem)
        {
            _containerIntroducPrice.gameObject.SetActive(shopItem.IsIntroPrice());
            if (!shopItem.IsIntroPrice()) return;

            _introducPriceObject = Instantiate(_introducPricePrefab);
            _introducPriceObject.gameObject.SetActive(true);
            _introducPriceObject.gameObject.SetParent(_containerIntroducPrice);

            _introducPriceObject.infoPriceText.SetText(shopItem.introPriceText);

            // The label is kept out of the container's layout and anchored at its centre.
            _introducPriceObject.gameObject.AddComponent<LayoutElement>().ignoreLayout = true;

            RectTransform rectIntroduc = _introducPriceObject.GetComponent<RectTransform>();

            rectIntroduc.anchorMin = new Vector2(0.5f, 0.5f);
            rectIntroduc.anchorMax = new Vector2(0.5f, 0.5f);

            // The label's width is set only once the popup is active in the hierarchy: it copies
            // the container width, with a fixed height of 140.
            UIManager.Instance.WaitUntil(() => gameObject.activeInHierarchy,
                delegate { rectIntroduc.sizeDelta = new Vector2(_containerRect.sizeDelta.x,140); } );
        }


        /// <summary>
        /// Set closure callback, Buy or not If user OK click buy and callback = true
        /// </summary>
        public void SetButtonsCallback(UnityAction<bool> responseClick = null)
        {
            UIManager uim = UIManager.Instance;

            // All buttons are hidden first, then the chosen mode turns its own buttons back on.
            for (int childCpt = 0; childCpt < _containerButton.transform.childCount; childCpt++)
            {
                _containerButton.transform.GetChild(childCpt).gameObject.SetActive(false);
            }

            if (responseClick != null)
            {
               // With a callback, No reports false and Yes reports true, and every button in the
               // container is shown.
               _buttonTemplateNo.buttonPopupType = GenericButton.ButtonPopupType.No;
               uim.AddDelayedButtonClickAction(_buttonTemplateNo.button, () =>
                {
                    responseClick.Invoke(false);
                });

               uim.AddDelayedButtonClickAction(_buttonTemplateYes.button, () =>
               {
                   responseClick.Invoke(true);
               });

                for (int childCpt = 0; childCpt < _containerButton.transform.childCount; childCpt++)
                {
                    _containerButton.transform.GetChild(childCpt).gameObject.SetActive(true);
                }
            }
            else
            {
                // Without a callback, only the first button shows; it becomes Ok and just hides
                // the popup.
                _containerButton.transform.GetChild(0).gameObject.SetActive(true);
                _buttonTemplateNo.buttonPopupType = GenericButton.ButtonPopupType.Ok;
                uim.AddDelayedButtonClickAction(_buttonTemplateNo.button, () =>
                 {
                     uim.HideView(ControllerViewID.ShopPopupConfirmationBuy);
                 });
            }
        }

        protected override void _OnPreHide(ControllerView contrViewToShow)
        {
            // Both buttons' listeners are cleared before the next setup adds new ones.
            _buttonTemplateYes.button.onClick.RemoveAllListeners();
            _buttonTemplateNo.button.onClick.RemoveAllListeners();

            if (_introducPriceObject != null)
            {
                Destroy(_introducPriceObject.gameObject);
            }
        }

        protected override bool _CustomShowSound()
        {
            return true;
        }

        protected override bool _CustomHideSound()
        {
            return true;
        }
    }
}

/*
 * Shows a server-driven in-game message popup with an image from DynamicPopUpManager's download
 * cache, a localized text and an optional deep-link button. Data must be assigned before the view
 * is shown, because _OnPreShow reads its id, deepLink, text and name. _OnPreShow takes the cached
 * texture and sets _loadingOk, and _OnIdle hides the view if no texture was found. Closing frees
 * the texture and asks the manager for the next popup. The deep-link path hides the view first and
 * then hands the link to DeepLinkManager, and DNAManager receives analytics events along the way.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Localization;

namespace WelsaRix
{
    public class DynamicPopUp : ControllerView
    {
        [Header("UI")]
        [SerializeField]
        private Button _closeButton = null;
        [SerializeField]
        private RawImage _popUpImage = null;
        [SerializeField]
        private LocalizedText _dynamicPopupText = null;
        [SerializeField]
        private Button _weblinkOpen = null;

        private IngameMessageData _data = null;
        private bool _loadingOk = false;
        /// <summary>
        /// Set by _DisplayDeepLink so that _OnPreHide skips the ClosePopup event, and cleared at
        /// the start of every show.
        /// </summary>
        private bool _isDeepLinkClicked = false;

        public IngameMessageData Data
        {
            get { return _data; }
            set { _data = value; }
        }

        //===================================================
        /// <summary>
        /// Called only once, at initialization for each controller views
        /// </summary>
        protected override void _OnInitialize()
        {
            _id = ControllerViewID.DynamicPopup;
            _type = ViewType.Popup;

            // UI
            _closeButton.onClick.AddListener(() =>
            {
                // The cache entry is removed before the texture is destroyed, so the manager never
                // hands out a destroyed texture. UnloadUnusedAssets then releases memory that is
                // no longer referenced.
                if(_popUpImage.texture != null)
                {
                    DynamicPopUpManager.Instance.imagesDownloaded.Remove(Data.id);
                    Destroy(_popUpImage.texture);
                    Resources.UnloadUnusedAssets();
                }

                AudioManagerScript.Instance.Play(SoundIDEnum.SnapBack, 1.0f);
                UIManager.Instance.HideView(this);
                // Runs after hiding, so the manager can bring up the next pending popup.
                DynamicPopUpManager.Instance.CheckDynPopupToDisplay();
            });           
        }

        protected override void _OnPreShow(ControllerView contrViewToHide)
        {
            AudioManagerScript.Instance.Play(SoundIDEnum.SwishSmall, 1.0f);
            _isDeepLinkClicked = false;
            Dictionary<string, Texture> imagesDownloaded = DynamicPopUpManager.Instance.imagesDownloaded;
            // Only an image already in the cache is used. Without one, _loadingOk is left as it
            // was, and _OnIdle may close the view.
            if(imagesDownloaded.ContainsKey(Data.id))
            {
                _popUpImage.texture = imagesDownloaded[Data.id];
                _loadingOk = true;
                DynamicPopUpManager.Instance.SaveViewedDynPopup(_data.id);
            }
            // Clearing first stops listeners from piling up, since this runs on every show. With
            // no deep link the button does nothing.
            _weblinkOpen.onClick.RemoveAllListeners();
            if (!string.IsNullOrEmpty(Data.deepLink))
            {               
                _weblinkOpen.onClick.AddListener(() =>
                { 
                    _DisplayDeepLink(Data.deepLink);
                });
            }
            _dynamicPopupText.SetText(Data.text);
            DNAManager.Instance.SendPopupAction(Data.name, DNAManager.PopupActionType.OpenPopup, string.Empty);
        }

        protected override IEnumerator _OnIdle()
        {
            if (!_loadingOk)
            {
                //some error in loading, cancel
                UIManager.Instance.HideView(this);
            }

            yield break;
        }

        protected override void _OnPreHide(ControllerView contrViewToShow)
        {
            AudioManagerScript.Instance.Play(SoundIDEnum.SwishSmall, 1.0f);

            if (_loadingOk)
            {
                DynamicPopUpManager.Instance.SaveViewedDynPopup(_data.id);
            }

            if (!_isDeepLinkClicked)
            {
                DNAManager.Instance.SendPopupAction(_data.name, DNAManager.PopupActionType.ClosePopup, string.Empty);
            }
            
        }
               
        private void _DisplayDeepLink(string linkToParse)
        {
            // Set before hiding, because _OnPreHide runs as part of hiding and reads this flag.
            _isDeepLinkClicked = true;
            // The link is handled only in the hide-complete callback. The first delegate reports
            // whether PopUpsCommonView is not showing, and the second sends ClickDeeplink with the
            // view the link opened.
            UIManager.Instance.HideView(this, null, ()=>
            {
                DeepLinkManager.Instance.HandleDeepLink(linkToParse,
                   ()=> 
                   {
                       return !UIManager.Instance.GetController<PopUpsCommonView>(ControllerViewID.PopUpsCommonView).IsShowed;
                   },
                   (ControllerViewID viewToShow)=>
                   {
                       DNAManager.Instance.SendPopupAction(this.Data.name, DNAManager.PopupActionType.ClickDeeplink, viewToShow.ToString());
                   });
            });
        }
    }
}

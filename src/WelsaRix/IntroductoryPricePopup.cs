/*
 * Popup advertising the VIP pass, limited to once a week. Each show stores the current time, in
 * seconds since the Unix epoch, in the player save, and CanShowIntroductoryPricePP compares
 * against that value. The shop button hides the popup first and only then opens ShopView on the
 * PassVIP tab, after tagging the shop visit source for analytics.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Localization;
using WelsaRix;
using Metrics;

namespace WelsaRix
{
    public class IntroductoryPricePopup : ControllerView
    {
        public const int minsUntilNextShowDefault = 10080;
        private int _minsUntilNextShow = minsUntilNextShowDefault; //7*24*60

        [Header("Buttons")]
        [SerializeField]
        private Button _closeBtn = null;
        [SerializeField]
        private Button _shopButton = null;
        [SerializeField]
        private RawImage _image = null;
        [SerializeField]
        private LocalizedText _title = null;
        [SerializeField]
        private LocalizedText _text = null;

        protected override void _OnInitialize()
        {
            _id = ControllerViewID.IntroductoryPricePopup;
            _type = ViewType.Popup;

            _closeBtn.onClick.AddListener(() =>
            {
                AudioManagerScript.Instance.Play(SoundIDEnum.SnapBack, 1.0f);
                UIManager.Instance.HideView(this);
            });
            _shopButton.onClick.AddListener(() =>
            {
                DNAManager.Instance.shopViewSource = DNAManager.ShopViewSource.IntroductoryPricePopup;
                // The shop opens in the hide-complete callback, so the popup is gone before the
                // shop view shows.
                UIManager.Instance.HideView(this, null, () => {
                    ShopView shopView = UIManager.Instance.GetController<ShopView>(ControllerViewID.ShopView);
                    shopView.TabToOpen = ShopManager.ShopItemType.PassVIP;
                    UIManager.Instance.ShowShopView();
                });
            });
        }

        protected override void _OnPreShow(ControllerView contrViewToHide)
        {
            AudioManagerScript.Instance.Play(SoundIDEnum.SwishSmall, 1.0f);
            AudioManagerScript.Instance.Play(SoundIDEnum.Vibrate, 1.0f);

            // Saved when the popup is shown, not when it closes, so the one-week wait counts from
            // when it was last seen.
            DatasManager.Instance.playerSaveJson.timeSpanDaysSeenPopupIntroPricePP = SecondsFromBaseTime();
            DatasManager.Instance.SavePlayerInfo();
        }

        protected override void _OnPreHide(ControllerView contrViewToShow)
        {
            AudioManagerScript.Instance.Play(SoundIDEnum.SwishSmall, 1.0f);
        }

        static UnityAction awk;
        public bool CanShowIntroductoryPricePP()
        {
            double timeSpanDaysSeenPopupIntroPricePP = DatasManager.Instance.playerSaveJson.timeSpanDaysSeenPopupIntroPricePP;
            // -1 marks a popup that has never been shown, which allows it at once.
            if (timeSpanDaysSeenPopupIntroPricePP == -1)
            {
                return true;
            }

            // Elapsed time is truncated to whole minutes and must strictly exceed the limit. For
            // example, 604,860 s gives 10,081 minutes and passes, while exactly 604,800 s gives
            // 10,080 and fails.
            double currentTimeSpan = SecondsFromBaseTime() - timeSpanDaysSeenPopupIntroPricePP;
            int numOfMins = (int)(currentTimeSpan / 60.0);
            return (numOfMins > _minsUntilNextShow);
        }

        private double SecondsFromBaseTime()
        {
            // Time comes from AppCoreDatas' date rather than directly from the system clock, and
            // is counted in seconds since the Unix epoch.
            System.DateTime baseTime = new System.DateTime(1970, 1, 1, 0, 0, 0, 0);
            return (AppCoreDatas.Instance.Date - baseTime).TotalSeconds;
        }
    }
}

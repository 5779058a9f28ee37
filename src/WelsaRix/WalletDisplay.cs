/*
 * Shows wallet figures in LocalizedText children found in Awake, inactive ones included, in
 * hierarchy order: the first gets the coin count each time the object is enabled, the third the
 * regeneration cap every frame, and the second and third are shown only while AppCoreDatas reports
 * IsOfferedDisplayed. At least three such children are required.
 */
using UnityEngine;
using UnityEngine.UI;
using Localization;

namespace WelsaRix
{
    public class WalletDisplay : MonoBehaviour
    {
        //-----------------------------------------------------

        private LocalizedText[] _el;

        //-----------------------------------------------------

        private void Awake()
        {
            _el = GetComponentsInChildren<LocalizedText>(true);
        }

        private void OnEnable()
        {
            AppCoreDatas appCoreData = AppCoreDatas.Instance;

            _el[0].SetText(Utils.StringProcessor.FormatThousands(appCoreData.Coins.ToString()));
        }

        private void Update()
        {
            AppCoreDatas appCoreData = AppCoreDatas.Instance;

            _el[2].SetText(Utils.StringProcessor.FormatThousands(appCoreData.CoinRegenValue.regenCoinsCap.ToString()));

            _CapDisplay(appCoreData.IsOfferedDisplayed());
        }

        //-----------------------------------------------------

        private void _CapDisplay(bool display)
        {
            _el[1].gameObject.SetActive(display);
            _el[2].gameObject.SetActive(display);
        }
        //-----------------------------------------------------
    }
}

/*
 * Shows the largest group the player has danced in, beside a player label chosen from the count
 * and the current language. Russian picks a form from constant strings, while Italian and the
 * other languages pick between two localization ids. The label is set before the number is
 * written.
 */
using Localization;
using NowUtils;
using UnityEngine;
using UnityEngine.UI;

namespace WelsaRix
{
    public class BiggestGroupDancerCard : DancerCard
    {
        const string _russianZeroPlayer = "игроков";
        const string _russianOnePlayer = "игрок";
        const string _russianTwoToFourPlayer = "игрока";
        const string _russianFiveOrMorePlayer = "игроков";

        [SerializeField]
        private Text _biggestGroup;

        [SerializeField]
        private LocalizedText _playerLabel;

        public override void DancerCardLoadDatas()
        {
            int bigGroup = AppCoreDatas.Instance.BiggestGroupDancedIn;
            LocalizationManager loc = LocalizationManager.Instance;

            string locLabel = string.Empty;

            // Language names are compared in lower case, so "Russian" and "RUSSIAN" both match.
            if(loc.CurrentLangage.ToLower() == "russian")
            {
                locLabel = _RussianLoc(bigGroup);
            }
            else if(loc.CurrentLangage.ToLower() == "italian")
            {
                int itaLoc;

                // Italian differs from the default branch only at zero: 0 uses id 2935 here but
                // 2934 below, and exactly 1 uses 2934 in both branches.
                if (bigGroup == 0 || bigGroup > 1) itaLoc = 2935;
                else itaLoc = 2934;

                locLabel = loc.GetLocalizedString(itaLoc);
            }
            else
            {
                // For example 1 gives id 2934, while 3 gives 2935.
                int locId = bigGroup > 1 ? 2935 : 2934;
                locLabel = loc.GetLocalizedString(locId);
            }

            _playerLabel.SetText(locLabel);
            _biggestGroup.text = Utils.StringProcessor.FormatThousands(bigGroup.ToString());
        }

        private string _RussianLoc(int numberPlayer)
        {
            if (numberPlayer == 0) return _russianZeroPlayer;
            if (numberPlayer == 1) return _russianOnePlayer;
            // Counts 2 to 4 get their own form; e.g. 3 returns the third constant.
            if (numberPlayer >= 2 && numberPlayer <= 4) return _russianTwoToFourPlayer;

            // Counts of 5 or more, and negative counts, fall back to the same form as zero.
            return _russianZeroPlayer;
        }
    }
}

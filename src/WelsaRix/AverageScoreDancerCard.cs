/*
 * Shows the player's average score and total dance count, each formatted with thousands grouping
 * and refreshed whenever the card is enabled.
 */
using WelsaRix;
using NowUtils;
using UnityEngine;
using UnityEngine.UI;

namespace WelsaRix
{
    public class AverageScoreDancerCard : DancerCard
    {

        [SerializeField]
        private Text _averageScore;

        [SerializeField]
        private Text _totalDances;

        public override void DancerCardLoadDatas()
        {

            _averageScore.text = Utils.StringProcessor.FormatThousands(AppCoreDatas.Instance.AverageScore.ToString());
            _totalDances.text = Utils.StringProcessor.FormatThousands(AppCoreDatas.Instance.TotalDances.ToString());
        }

    }
}

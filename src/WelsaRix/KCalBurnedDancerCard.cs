/*
 * Shows the player's dance streak and calories burned, formatted with thousands grouping; it also
 * logs the calorie value to the Unity console on each enable.
 */
using WelsaRix;
using NowUtils;
using UnityEngine;
using UnityEngine.UI;

namespace WelsaRix
{
    public class kCalBurnedDancerCard : DancerCard
    {

        [SerializeField]
        private Text _danceStreak;

        [SerializeField]
        private Text _kCalBurned;

        public override void DancerCardLoadDatas()
        {
            Debug.Log("Setting In danceCard"+AppCoreDatas.Instance.KCalBurned);
            _danceStreak.text = Utils.StringProcessor.FormatThousands(AppCoreDatas.Instance.DanceStreak.ToString());
            _kCalBurned.text = Utils.StringProcessor.FormatThousands(AppCoreDatas.Instance.KCalBurned.ToString());
        }

    }
}

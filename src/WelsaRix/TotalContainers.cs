/*
 * Two progress cards, each showing a slider plus "earned / possible" text. One compares songs
 * played with the number of songs in the sorted catalog; the other compares stars earned with
 * catalog size times maxStars. Both refresh whenever they are enabled.
 */
using WelsaRix;
using NowUtils;
using UnityEngine;
using UnityEngine.UI;



namespace WelsaRix
{
    public class SongsTotalContainer : DancerCard
    {
        [SerializeField]
        private Slider _sliderScore;

        [SerializeField]
        private Text _textScore;

        public override void DancerCardLoadDatas()
        {

            float totalPossSongs = SongData.Instance.SortedSongInfo.Count;
            // The divisor is a float, so the division is fractional; e.g. 12 played out of 48
            // songs sets the slider to 0.25.
            _sliderScore.value = 1f * (AppCoreDatas.Instance.TotalSongPlayed / totalPossSongs);
            _textScore.text = Utils.StringProcessor.FormatThousands(AppCoreDatas.Instance.TotalSongPlayed.ToString()) + " / " + Utils.StringProcessor.FormatThousands(totalPossSongs.ToString());
        }

    }

    public class StarsTotalContainer : DancerCard
    {
        [SerializeField]
        private Slider _sliderStars;

        [SerializeField]
        private Text _textStars;

        public override void DancerCardLoadDatas()
        {

            float totalPossSongs = SongData.Instance.SortedSongInfo.Count;
            float maxStars = AppCoreDatas.Instance.maxStars;

            // Possible stars are songs times maxStars; e.g. 30 stars with 20 songs and maxStars 3
            // gives 30 / 60 = 0.5 and the text "30 / 60".
            _sliderStars.value = 1f * (AppCoreDatas.Instance.TotalStars / (totalPossSongs * maxStars));
            _textStars.text = Utils.StringProcessor.FormatThousands(AppCoreDatas.Instance.TotalStars.ToString()) + " / " + Utils.StringProcessor.FormatThousands((totalPossSongs * maxStars).ToString());
        }

    }
}

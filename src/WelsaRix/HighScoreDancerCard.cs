/*
 * Shows the player's best score along with that song's title, artist, cover and star rating. The
 * song is looked up by the title saved with the high score. If the lookup fails, or the title or
 * artist is empty, the card hides itself and fills nothing. A layout rebuild is scheduled one
 * frame after the fields are filled.
 */
using WelsaRix;
using Localization;
using NowUtils;
using UnityEngine;
using UnityEngine.UI;

namespace WelsaRix
{
    public class HighScoreDancerCard : DancerCard
    {
        [SerializeField]
        private Text _score;

        [SerializeField]
        private Animator _starsController;

        [SerializeField]
        private RawImage _artistCover;

        [SerializeField]
        private LocalizedText _artistName;

        [SerializeField]
        private LocalizedText _songTitle;

        public override void DancerCardLoadDatas()
        {
            AppCoreDatas.HighScore data = AppCoreDatas.Instance.highScore;
            string songName = data.songTitle;
            SongInfo song = SongData.Instance.GetSong(songName);

            // Any missing piece hides the card. The early return also skips the layout rebuild
            // below, because a hidden card needs none.
            if (song == null || string.IsNullOrEmpty(songName) || string.IsNullOrEmpty(song.name) || string.IsNullOrEmpty(song.artist))
            {
                gameObject.SetActive(false);
                return;
            }
            else
            {
                // Set activation
                gameObject.SetActive(true);

                // Score
                _score.text = Utils.StringProcessor.FormatScore(data.highestScore);

                // Title
                _songTitle.SetText(song.name);

                // Artist
                _artistName.SetText(song.artist);

                // Cover
                ResourceManager.Instance.LoadTextureAsync(ResourceManager.coversGroupId, SongData.Instance.GetSongThumbFileName(songName), _artistCover);

                // Stars
                _starsController.SetInteger("StarsNumber", GameRule.GetStarByScore(data.highestScore));
            }

            // Fix Layout problem (Content size fitters and Vertical layout group)
            UIManager.Instance.DelayFrameCall(delegate
            {
                LayoutRebuilder.MarkLayoutForRebuild(GetComponent<RectTransform>());
            }, 1);
        }
    }
}

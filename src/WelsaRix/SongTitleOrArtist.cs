/*
 * Each time it is enabled, looks up the song for GameManager's CurrentSongID in SongData and
 * writes either its name or its artist, chosen by the songTitle flag, into the linked
 * LocalizedText.
 */
using UnityEngine;
using UnityEngine.UI;
using Localization;

namespace WelsaRix
{
    //---------------------------------------------------------------------

    public abstract class SongTitleOrArtist : MonoBehaviour
    {
        [Header("Knowing if we want the song artist or title")]
        [SerializeField] private bool songTitle;
        [SerializeField] LocalizedText _songTitleOrArtistText = null;

        //---------------------------------------------------------------------

        private void OnEnable()
        {
            SongInfo songInfo = SongData.Instance.GetSong(GameManager.Instance.CurrentSongID);

            // A missing song or an empty chosen field leaves the text as it already was.
            if(songInfo == null)
                return;

            string name = string.Empty;

            if(songTitle)
                name = songInfo.name;
            else
                name = songInfo.artist;

            if(string.IsNullOrEmpty(name))
                return;

            _songTitleOrArtistText.SetText(name);
        }

        //---------------------------------------------------------------------
    }
}

/*
 * A data object that carries a category and a song ID, set through the two-argument constructor or
 * assigned after the empty one.
 */
using UnityEngine;
using UnityEngine.UI;
using WelsaRix;
using UnityEngine.EventSystems;

namespace WelsaRix
{
    public class SongClickedData : DataObject
    {
        public string category;
        public string songID;

        public SongClickedData()
        {
        }

        public SongClickedData(string category, string songID)
        {
            this.category = category;
            this.songID = songID;
        }
    }
}

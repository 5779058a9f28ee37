/*
 * One row cell of an EnhancedScroller grid, showing either avatar or flag items. Each SetData
 * overload fills slot i with data[startingIndex + i] and creates items from the prefab only when
 * the row holds fewer than it needs.
 */
using System.Collections.Generic;
using UnityEngine;

namespace WelsaRix
{
    public class GridContainerEditDC : EnhancedUI.EnhancedScroller.EnhancedScrollerCellView
    {
        // AVATAR
        [SerializeField] private AvatarItem _avatarItemPrefab = null;
        [Header("Avatar")]
        [SerializeField] private List<AvatarItem>   _listDCAvatar = new List<AvatarItem>();

        // FLAG
        [SerializeField] private FlagItem _flagItemPrefab = null;
        [Header("Flag")]
        [SerializeField] private List<FlagItem>     _listDCFlag = new List<FlagItem>();

        public void SetData(ref List<AvatarDCData> data, int startingIndex, int maxObjectInGrid)
        {
            // Create new objects
            for (int i = 0; i < maxObjectInGrid; i++)
            {
                // This is the same as i >= Count, and since slots are filled in order, the new
                // item lands exactly at index i.
                if (i > this._listDCAvatar.Count - 1 || this._listDCAvatar.Count == 0)
                {
                    AvatarItem obj = Instantiate(_avatarItemPrefab) as AvatarItem;
                    BasicFunc.SetParent(obj.gameObject, gameObject);

                    this._listDCAvatar.Add(obj);
                }
                
                // Initialize object with data
                this._listDCAvatar[i].Initialize(startingIndex + i < data.Count ? data[startingIndex + i] : null);
            }
        }

        public void SetData(ref List<FlagDCData> data, int startingIndex, int maxObjectInGrid)
        {
            // Create new objects
            for (int i = 0; i < maxObjectInGrid; i++)
            {
                if (i > this._listDCFlag.Count - 1 || this._listDCFlag.Count == 0)
                {
                    FlagItem obj = Instantiate(_flagItemPrefab) as FlagItem;
                    BasicFunc.SetParent(obj.gameObject, gameObject);

                    this._listDCFlag.Add(obj);
                }
                // Initialize object with data
                this._listDCFlag[i].Initialize(startingIndex + i < data.Count ? data[startingIndex + i] : null);
            }
        }
    }
}

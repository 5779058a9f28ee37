using System.Collections.Generic;
using EnhancedUI.EnhancedScroller;
using WelsaRix;
using UnityEngine;

public class GridContainer : EnhancedScrollerCellView
{
    [SerializeField]
    private ChooseSongItem _chooseSongItemPrefab = default;
    private List<ChooseSongItem> _prefabToSpawn = new List<ChooseSongItem>();
    
    // This sets the data of each cell view.
    public void SetData( ref List<ChooseSongItemData> data, int startingIndex, int maxObjectInGrid)
    {
        for ( int i = 0; i < maxObjectInGrid; ++i )
        {
            // While the data doesn't exist, we create the object. If we're working with a grid, then we need to split the data
            if ( i > _prefabToSpawn.Count - 1 || _prefabToSpawn.Count == 0 )
            {
                ChooseSongItem item = Instantiate<ChooseSongItem>( _chooseSongItemPrefab );
                item.gameObject.SetParent( gameObject );
                _prefabToSpawn.Add( item );
            }    
            
            // Set data to element of the grid
            _prefabToSpawn[i].SetDataSearch( startingIndex + i < data.Count ? data[startingIndex + i] : null );
        }
    }

}

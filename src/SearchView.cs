/*
 * Declares plain data holders for scroller rows: coverflow rows, category headers and footers,
 * song items, shop rows, and avatar and flag entries. Most of them derive from the empty
 * BaseScrollerObject, so one list can hold mixed row kinds. It also declares cell views that
 * receive one of these objects through SetData. The header and footer cells cast the stored object
 * to their own data type. While their data is marked favorite and the favorites list is empty,
 * they hide by adding a CanvasGroup at alpha 0, and they remove that group once the condition
 * ends.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

using LM = Localization.LocalizationManager;
using WelsaRix;
using Localization;

public class GridData
{
    public ChooseSongItem prefabToSpawn;
    public System.Collections.Generic.List<string> songCategory = new System.Collections.Generic.List<string>();
    public System.Collections.Generic.List<string> songName = new System.Collections.Generic.List<string>();
}

public class BaseObjectCoverflowScroll : EnhancedUI.EnhancedScroller.EnhancedScrollerCellView
{
    protected BaseScrollerObject _data;

    /// <summary>
    /// Only stores the object; overriding cells call this first so _data is set before they cast
    /// it.
    /// </summary>
    public virtual void SetData(BaseScrollerObject data)
    {
        _data = data;
    }
    /// <summary>
    /// Does nothing here; the list reference and starting index are only used by cells that
    /// override it.
    /// </summary>
    public virtual void SetData(ref System.Collections.Generic.List<BaseScrollerObject> data, int startingIndex) { }
    /// <summary>
    /// The size argument is ignored at this level; only the data is stored.
    /// </summary>
    public virtual void SetData(BaseScrollerObject data, float sizeElement)
    {
        _data = data;
    }
}

public class BaseScrollerObject
{
}

public class ScrollerDataRowCoverflow : BaseScrollerObject
{
    public string id;
    public int dataIndex;
    public System.Collections.Generic.List<ChooseSongItemData> dataElement;
    public HeaderCategoryDataCoverflow headerLinked;
    public FooterCategoryDataCoverflow footerLinked;
    public bool isFavorite = false;
}

public class HeaderCategoryDataCoverflow : BaseScrollerObject
{
    public string headerCategoryName;
    public bool isFavorite = false;
}

public class FooterCategoryDataCoverflow : BaseScrollerObject
{
    public string footerCategoryName;
    public bool isFavorite = false;
}

public class ChooseSongItemData : BaseScrollerObject
{
    public string categoryID;
    public string songID;
    public ScrollerItemController scrollerItemController;
}

public class HeaderShopData : BaseScrollerObject
{
    public string name;
    public string subHeaderText;
}

public class SeperatorRowShopData : BaseScrollerObject
{
}

public class ExpirationDateData : BaseScrollerObject
{
    public string expirationDate;
}

public class AppleCompliancePayementData : BaseScrollerObject
{
}

public class AllAvatarBroughtShopData : BaseScrollerObject
{
}

public class GridContainerDCData
{
    public GameObject prefabToSpawn;
    public int spacing;
    public int paddingLeft;
    public int paddingRight;
    public int maxItem;
    public System.Collections.Generic.List<FlagDCData> flagDCData = new System.Collections.Generic.List<FlagDCData>();
    public System.Collections.Generic.List<AvatarDCData> avatarDCData = new System.Collections.Generic.List<AvatarDCData>();
}

public class AvatarDCData : BaseScrollerObject
{
    public int ID;
    public UnityEngine.Events.UnityAction<int> callbackClicked;
}

public class FlagDCData : BaseScrollerObject
{
    public string name;
    public Texture flagTexture;
    public UnityAction<string> callbackClicked;
}

public class FooterCategory : BaseObjectCoverflowScroll
{
    private FooterCategoryDataCoverflow _footerCategoryData;
    
    public override void SetData(BaseScrollerObject data)
    {
        base.SetData(data);
        // The explicit cast throws if a cell of this type is given any other row kind. It must run
        // before _HandleFavoriteAlpha, which reads this field.
        _footerCategoryData = (FooterCategoryDataCoverflow)data;
        _HandleFavoriteAlpha();
    }

    /// <summary>
    /// Re-checks visibility without new data, because the favorites list can empty or fill while
    /// this cell stays on screen.
    /// </summary>
    public override void RefreshCellView()
    {
        _HandleFavoriteAlpha();
    }

    /// <summary>
    /// With isFavorite true and an empty favorites list, a CanvasGroup is added if needed and set
    /// to alpha 0. Otherwise alpha goes back to 1 before Destroy. Unity only removes the component
    /// after the current frame, so the reset keeps the cell visible in the meantime. If there is no
    /// group, there is nothing to undo.
    /// </summary>
    private void _HandleFavoriteAlpha()
    {
        CanvasGroup canvasGroup = GetComponent<CanvasGroup>();
        if (_footerCategoryData.isFavorite && SongData.Instance.IsFavoriteEmpty())
        {
            if (canvasGroup == null)
            {
                canvasGroup = gameObject.AddComponent<CanvasGroup>();
            }
            canvasGroup.alpha = 0f;
        }
        else
        {
            if (canvasGroup == null)
            {
                return;
            }

            canvasGroup.alpha = 1f;
            Destroy(canvasGroup);
        }
    }
}

public class HeaderCategory : BaseObjectCoverflowScroll
{

    private HeaderCategoryDataCoverflow _headerCategoryData;
    public LocalizedText categoryName;

    public override void SetData(BaseScrollerObject data)
    {
        base.SetData(data);
        _headerCategoryData = (HeaderCategoryDataCoverflow)data;

        // The label is set only here; RefreshCellView changes visibility but never the text.
        categoryName.SetText(_headerCategoryData.headerCategoryName);
        _HandleFavoriteAlpha();
    }

    public override void RefreshCellView()
    {
        _HandleFavoriteAlpha();
    }

    private void _HandleFavoriteAlpha()
    {
        CanvasGroup canvasGroup = GetComponent<CanvasGroup>();
        if (_headerCategoryData.isFavorite && SongData.Instance.IsFavoriteEmpty())
        {
            if (canvasGroup == null)
            {
                canvasGroup = gameObject.AddComponent<CanvasGroup>();
            }
            canvasGroup.alpha = 0f;
        }
        else
        {
            if (canvasGroup == null)
            {
                return;
            }

            canvasGroup.alpha = 1f;
            Destroy(canvasGroup);
        }
    }
}

public class ItemStartEndScroll : BaseObjectCoverflowScroll
{
    /// <summary>
    /// Ignores the data and skips base.SetData, so _data stays null for these start and end cells.
    /// </summary>
    public override void SetData(BaseScrollerObject data) { }
}

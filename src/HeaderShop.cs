using WelsaRix;
using UnityEngine;
using UnityEngine.UI;
using EnhancedUI.EnhancedScroller;
using Object = UnityEngine.Object;

/// <summary>
/// Sert au header de shop, elttre de séparer en blocs disctincts
/// </summary>
public class HeaderShop : BaseObjectCoverflowScroll {

    public Text categoryName;
    public Text subHeaderName;
    
    private HeaderShopData _headerShopData;

    private RectTransform _rect;

    /// <summary>
    /// Extra height added to the measured header size when reporting it to the shop tab.
    /// </summary>
    [SerializeField] private float _magicSeperator = 50;
    
    public void Awake() {
        _rect = GetComponent<RectTransform>();
    }

    public override void SetData(BaseScrollerObject data) {
        base.SetData(data);
        _headerShopData = (HeaderShopData) data;
        categoryName.text = _headerShopData.name;
        subHeaderName.text = _headerShopData.subHeaderText;
        // Waits one frame so layout has resized the header before its height is measured; the shop
        // tab then reloads with these heights.
        UIManager.Instance.DelayFrameCall(()=> {
            // Attention il y a uint update nécessaire ici pour avoir la taille voulue
            float size = _GetHeight();
            EventManager.Instance.SendEvent(EventSignal.ShopElementReady, size);
        },1);
    }
    
    private float _GetHeight() {
        return _rect.sizeDelta.y + _magicSeperator;
    }
}

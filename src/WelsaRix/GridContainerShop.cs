/*
 * Lays out one shop row that holds up to three ShopItem views. The scroller passes SetData the
 * whole data list and the index of the row's first item, and the container fills child views for
 * the items that fit, creating new ones or reusing old ones. While enabled, it also listens for
 * avatar download events. It reports the avatars its children show so downloads can be sorted, and
 * it flags or refreshes the child whose avatar index matches the id of an avatar being downloaded
 * or just downloaded.
 */
using System.Collections.Generic;
using EnhancedUI.EnhancedScroller;
using WelsaRix;
using UnityEngine;
using UnityEngine.UI;

namespace WelsaRix {
    /// <summary>
    /// Data for a grid row: the shop items it covers, a promo flag and an item size.
    /// </summary>
    public class GridContainerDataShop : BaseScrollerObject {
        public ShopItem prefabToSpawn;
        public List<ShopManager.ShopItem> shopCoinItem = new List<ShopManager.ShopItem>();
        public bool isPromo;
        public float sizeItem;
    }
}

/// <summary>
/// Classe qui héberge une bordure contenant plusieurs shopitem disctincts
/// Utilisation
/// 1 stockage des ShopItem qui vont etre initialisé dans cette classe
/// 2 Dans son parent, il faut ajouter un componant layout group ( vertical ou horizontal, mais conseiller plutot horizontal )
/// </summary>
[RequireComponent(typeof(LayoutElement))]
public class GridContainerShop : BaseObjectCoverflowScroll {
    // Exemple d'un avatar
    [SerializeField] private ShopItem _shopItem;

    [Header("Child shop item")]
    private List<ShopItem> _shopItemArray = new List<ShopItem>();

    private int _currentPlaceItem;
    private int elementActivate = 0;
    private const int _MAX_ELEMENT_PER_LINE = 3;
    private HorizontalLayoutGroup _horizontalLayoutGroup;

    /// <summary>
    /// Handlers are registered on enable and removed on disable, so a row only reacts to download
    /// events while it is enabled.
    /// </summary>
    private void OnEnable() {
        EventManager.Instance.RegisterEvent(this, EventSignal.DownloadContentStart, _OnAvatarDownload);
        EventManager.Instance.RegisterEvent(this, EventSignal.AvatarDownloadSort, _OnAvatarDownloadSort);
        EventManager.Instance.RegisterEvent(this, EventSignal.AvatarDownloaded, _OnAvatarDownloaded);
    }
    
    private void OnDisable() {
        EventManager.Instance.UnregisterEvent(this);
    }

    /// <summary>
    /// Looks at no more than three entries, starting at startingIndex. Each existing slot is first
    /// cleared with null data, so a reused child shows nothing unless it is filled again. Each item
    /// adds its size to a running width, and it is shown only while that width stays at or below
    /// three. Example: sizes 1, 2, 1 give widths 1, 3, 4, so only the first two items are shown.
    /// Child views are created only when a slot index has no child yet, and they are kept for later
    /// calls.
    /// </summary>
    public override void SetData(ref List<BaseScrollerObject> data, int startingIndex) {
        _horizontalLayoutGroup = GetComponent<HorizontalLayoutGroup>();

        // Usable width is the row width minus left and right padding. Abs is applied because
        // sizeDelta is negative when stretched anchors make the rect smaller than its parent.
        float sizeForItem = Mathf.Abs(GetComponent<RectTransform>().sizeDelta.x) - (_horizontalLayoutGroup.padding.left + _horizontalLayoutGroup.padding.right);
            
        for (int i = 0; i < _MAX_ELEMENT_PER_LINE; i++) {
            if (i < _shopItemArray.Count && _shopItemArray.Count != 0) {
                _shopItemArray[i].SetData(null, 0f);
            }

            if (startingIndex + i < data.Count) {
                BaseScrollerObject currentData = data[startingIndex + i];
                if (currentData is ShopManager.ShopItem shopItem) {
                    // ugly method attention...
                    _currentPlaceItem += shopItem.size;
                
                    if (_currentPlaceItem <= _MAX_ELEMENT_PER_LINE) {
                        if (i > _shopItemArray.Count - 1 || _shopItemArray.Count == 0) {
                            // on déclenche l'instantiation seulement une fois
                            var containerChild = Instantiate(_shopItem);
                            BasicFunc.SetParent(containerChild.gameObject, this.gameObject);
                            _shopItemArray.Add(containerChild);
                        }

                        // On calcule la size plus grace a l'espace restant
                        int nbItem = _MAX_ELEMENT_PER_LINE;

                        if (shopItem.ContainAvatar) {
                            nbItem = _MAX_ELEMENT_PER_LINE;
                        }
                        // Example: a usable width of 900 with a spacing of 10 gives 900/3 - 10*2 =
                        // 280 per slot.
                        float sizeForItemReal = (sizeForItem / (nbItem)) - _horizontalLayoutGroup.spacing * (nbItem - 1);
                        _shopItemArray[i].SetData(currentData, sizeForItemReal);
                    }
                } else {
                    // A header or separator ends the row, so what follows it stays in its own row.
                    _currentPlaceItem = _MAX_ELEMENT_PER_LINE + 1;
                }
            }
        }

        // Reset here so the next SetData call, which may be for a different row, starts counting
        // from zero.
        _currentPlaceItem = 0;
    }
    
    /// <summary>
    /// Collects the avatar indices of children that currently hold avatar items and passes them to
    /// the download manager. Nothing is sent when no child shows an avatar.
    /// </summary>
    private void _OnAvatarDownloadSort(object arg) {
        List<int> ids = null;
        for (int i = 0; i < _shopItemArray.Count; i++) {
            ShopManager.ShopItem item = _shopItemArray[i].Item;
            if (item != null && item.ContainAvatar) {
                if (ids == null) {
                    ids = new List<int>();
                }
                ids.Add(item.AvatarIndex);
            }
        }

        if (ids != null) {
            DownloadManager.Instance.DownloadAvatarsSetSortValues(ids);
        }
    }

    /// <summary>
    /// Compares the string form of each child's AvatarIndex with the downloaded id and
    /// re-initializes only the first match. Arguments that are not strings are ignored.
    /// </summary>
    private void _OnAvatarDownloaded(object arg) {
        string avatarId = arg as string;
        if (avatarId == null) {
            return;
        }
        for (int i = 0; i < _shopItemArray.Count; i++) {
            ShopItem shopItem = _shopItemArray[i];
            ShopManager.ShopItem item = shopItem.Item;
            if (item != null && item.ContainAvatar) {
                if (item.AvatarIndex.ToString() == avatarId) {
                    shopItem.InitiliazeAvatarItem();
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Ignored while the row is inactive in the hierarchy. Otherwise it flags the child that shows
    /// the avatar whose download has just started.
    /// </summary>
    private void _OnAvatarDownload(object arg) {
        if (!this.gameObject.activeInHierarchy) {
            return;
        }
        DownloadFileData fileData = arg as DownloadFileData;
        ShopItem shopItem = _FindShopAvatarItem(fileData.id);
        if (shopItem != null) {
            shopItem.OnAvatarStartDownloaded();
        }
    }

    /// <summary>
    /// Walks the transform's actual children rather than _shopItemArray and skips children without
    /// a ShopItem component. Returns null when no avatar index matches.
    /// </summary>
    private ShopItem _FindShopAvatarItem(string avatarID) {
        for (int i = 0; i < transform.childCount; i++) {
            Transform child = transform.GetChild(i);
            if (child == null) {
                continue;
            }
            ShopItem shopItem = child.GetComponent<ShopItem>();
            if (shopItem == null) {
                continue;
            }
            if (shopItem.Item != null && shopItem.Item.ContainAvatar) {
                if (shopItem.Item.AvatarIndex.ToString() == avatarID) {
                    return shopItem;
                }
            }
        }
        return null;
    }

    private void _ChangeSizeItem(int itemNumber) {
    }
}

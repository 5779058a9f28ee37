/*
 * Turns on the bottom menu and the header each time the shop object is enabled. A UI event can
 * close the shop by deactivating its object.
 */
using UnityEngine;

public class ShopHandler : MonoBehaviour
{
    #region Serialized attributes

    [SerializeField]
    GameObject _bottomMenu = default(GameObject);

    [SerializeField]
    GameObject _headerMenu = default(GameObject);

    #endregion

    #region Engine methods
    private void OnEnable()
    {
        _bottomMenu.SetActive(true);
        _headerMenu.SetActive(true);
    }
    #endregion

    #region Events methods
    public void QuitShop()
    {
        this.gameObject.SetActive(false);
    }    
    #endregion
}

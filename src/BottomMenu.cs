/*
 * Switches which page the bottom menu shows (the shop, the cover flow or the song search page) by
 * calling SetActive on objects assigned in the inspector.
 */
using UnityEngine;
using UnityEngine.UI;

public class BottomMenu : MonoBehaviour
{
    [SerializeField] private GameObject _shop;
    [SerializeField] private GameObject _songSearchPage;
    [SerializeField] private GameObject _coverFlow;
    [SerializeField] private GameObject promoShop;

    private void OnEnable()
    {
      
    }

    public void GoToShop()
    {
        if(!_shop.activeSelf)
        {
            _shop.SetActive(true);
            HigthlightBtn(_shop);
          
        }
    }

    public void GoToCoverFlow()
    {
        // Acts only while the shop is open, then swaps it for the cover flow, so calling it with
        // the shop closed does nothing.
        if(_shop.activeSelf)
        {
            _coverFlow.SetActive(true);
            _shop.SetActive(false);
            HigthlightBtn(_coverFlow);
        }
    }

    private void HigthlightBtn(GameObject btnFocused)
    {

     
    }

    public void Search()
    {
        _songSearchPage.SetActive(true);
        // Hides the object this component sits on, so the menu itself disappears while the search
        // page is up.
        gameObject.SetActive(false);
    }

}

/*
 * Header buttons that open the dancer card and the shop, plus a back button that closes the search
 * page and shows the bottom menu again.
 */
using UnityEngine;
using UnityEngine.UI;

public class HeaderMenu : MonoBehaviour
{
    [SerializeField] private GameObject _bottomMenu;
    [SerializeField] private Button _backBtn;
    [SerializeField] private GameObject _dancerCardProfile;
    [SerializeField] private GameObject _shopObject;
    [SerializeField] private GameObject _searchPage;


	void Start ()
    {
        // Wired in code rather than in the inspector, so the back button runs CloseSearchpage once
        // Start has run.
        _backBtn.onClick.AddListener(() => { CloseSearchpage(); });
    }	

    public void OpenDancerCard()
    {
        _dancerCardProfile.SetActive(true);
    }

    public void OpenShop()
    {
        _shopObject.SetActive(true);
    }

    public void CloseSearchpage()
    {
        _searchPage.SetActive(false);
        _bottomMenu.SetActive(true);
    }

}

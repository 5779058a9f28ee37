using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Carries no behaviour.
/// </summary>
public class ShopTabsHandler : MonoBehaviour
{
    #region Engine methods
    // Start is called before the first frame update
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        
    }
    #endregion
}

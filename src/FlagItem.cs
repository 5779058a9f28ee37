/*
 * Scroller cell that shows one flag texture and, when its button is clicked, passes that flag's
 * name to the callback supplied with its data. Initialize copies the texture, name and callback
 * from the data object, or hides the cell when given no data. The click listener is attached once
 * in Start and reads the fields at click time, so a cell reused for another flag reports the
 * newest name.
 */
using WelsaRix;
using UnityEngine;
using EnhancedUI.EnhancedScroller;
using NowUtils;
using UnityEngine.UI;
using UnityEngine.Events;

[RequireComponent(typeof(Button))]
public class FlagItem : EnhancedScrollerCellView
{
    // ==================================================
    // Serialized variables
    // ==================================================
    [SerializeField]
    private RawImage _flagImage;

    private Button _flagOnClick;
    private string _flagName; 
    UnityAction<string> _callbackClick;


    // ==================================================
    // Standard MonoBehaviour Functions
    // ==================================================
    void Start()
    {
        _flagOnClick = GetComponent<Button>();
        _flagOnClick.onClick.AddListener(() =>
        {
            // Reads _flagName and _callbackClick at click time, so it always uses whatever the
            // most recent Initialize stored.
            _callbackClick(_flagName);
        });
    }

    // ==================================================
    // Public functions
    // ==================================================
    public void Initialize(FlagDCData flagDCData)
    {
        // A null entry hides the cell; the previous texture, name and callback stay in place until
        // the next non-null Initialize.
        gameObject.SetActive(flagDCData != null);


        if (flagDCData != null)
        {
            _flagImage.texture = flagDCData.flagTexture;
            _flagName = flagDCData.name;
            _callbackClick = flagDCData.callbackClicked;
        }

    }

}

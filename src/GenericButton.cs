/*
 * Plain data record grouping a UI button with its click callback, popup role, localized label text
 * and animator.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Localization;

public class GenericButton
{
    public enum ButtonPopupType
    {
        NONE,
        Ok,
        Cancel,
        Yes,
        No,
        Shop,
        QuitRoom
    }
    public Button button;
    public UnityAction callbackClicked;
    public ButtonPopupType buttonPopupType;
    public LocalizedText buttonTxt;
    public string textLocalized;
    public Animator buttonAnimator;
}

/*
 * Holds the localized text that shows an introductory price offer.
 */
using Localization;
using UnityEngine;

public class IntroducPriceItem : MonoBehaviour
{
    public LocalizedText infoPriceText = null;
}

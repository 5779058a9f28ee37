/*
 * Each LateUpdate, in edit mode as well as play mode, copies the top and bottom colours of the
 * ColorToolManager entry matching gradiantColorType into this component's serialized fields.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ColorCreation : MonoBehaviour
{
    //-----------------------------------------------------

    public GradiantColorType gradiantColorType;
    [SerializeField] private Color32 _colorTop;
    [SerializeField] private Color32 _colorBottom;

    //-----------------------------------------------------

    private void LateUpdate()
    {
        ColorObject color = ColorToolManager.Instance.RetrieveColor(gradiantColorType);
        if (color == null)
            return;
        _colorTop = color.topColor;
        _colorBottom = color.bottomColor;
    }

    //-----------------------------------------------------
}

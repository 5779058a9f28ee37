/*
 * Sizes its RectTransform to the root canvas with width and height swapped, so a 1080×1920 canvas
 * gives 1920×1080. It acts as a layout self controller, runs in edit mode too, and looks up the
 * canvas again before each layout pass.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
[RequireComponent(typeof(RectTransform))]
public class UIRotationFitter : MonoBehaviour, ILayoutSelfController
{
    private RectTransform _canvasTransform = null;

    #region Initialization

    private void Awake()
    {
        _GetCanvasTransform();
    }
    #endregion Initialization

    #region ILayoutSelfController implementation

    public void SetLayoutHorizontal()
    {
        _GetCanvasTransform();
        var rectTransform = (this.transform as RectTransform);

        rectTransform.sizeDelta = new Vector2(_canvasTransform.sizeDelta.y, _canvasTransform.sizeDelta.x);
    }

    public void SetLayoutVertical()
    {
        _GetCanvasTransform();
        var rectTransform = (this.transform as RectTransform);

        rectTransform.sizeDelta = new Vector2(_canvasTransform.sizeDelta.y, _canvasTransform.sizeDelta.x);
    }

    /// <summary>
    /// Takes the canvas among its parents whose transform has no parent of its own. If there is
    /// none, the canvas found last time stays in use.
    /// </summary>
    private void _GetCanvasTransform()
    {
        var canvances = GetComponentsInParent<Canvas>();

        for (int index = 0; index < canvances.Length; index++)
        {
            if (canvances[index].transform.parent == null)
            {
                _canvasTransform = canvances[index].gameObject.transform as RectTransform;
            }
        }
    }
    #endregion ILayoutSelfController implementation
}

using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Keeps the rotated fullscreen container at the swapped size of this rect, and stretches the video
/// container into the top and bottom spacers.
/// </summary>
public class ContainerFullScreenVideo : MonoBehaviour
{
    [Header("Textures raw images")]
    [SerializeField]
    // Texture raw
    public RawImage textureFullScreenVideo = default(RawImage);

    [Header("Video full screen alpha")]
    [SerializeField]
    // Element to simulate "alpha cover" fullscreen
    public CanvasGroup loadCoverAlpha = default(CanvasGroup);

    [Header("Rotation full screen elem")]
    [SerializeField]
    // Rotate all the full screen container
    public RectTransform fullScreenRotate = default(RectTransform);

    [SerializeField]
    public Button fullscreenBtnOnTexture = default(Button);

    [Header("Rect container video")]
    [SerializeField]
    public RectTransform _containerFullScreenVideo = default(RectTransform);


    RectTransform _containerRect;

    private void Awake()
    {
        // Save container video rect
        _containerRect = GetComponent<RectTransform>();

    }

    // Update is called once per frame
    void Update()
    {
        // Update rect value for the rotation to fit width/height
        _SetBackgroundSize();
        if (_containerRect == null && _containerRect.rect.width == 0 && _containerRect.rect.height == 0)
        {
            return;
        }
        // Width and height are swapped so that content turned by 90 degrees fills this rect.
        // Example: a rect of 1080 by 1920 gives 1920 by 1080.
        fullScreenRotate.sizeDelta = new Vector2(_containerRect.rect.height, _containerRect.rect.width);
    }
    private void _SetBackgroundSize()
    {
        WelsaRix.UIManager uiManager = WelsaRix.UIManager.Instance;
        // Offsets are applied only once both spacer heights are positive.
        if (uiManager.TopSpacerH <= 0 || uiManager.BottomSpacerH <= 0)
        {
            return;
        }

        _containerFullScreenVideo.offsetMax = new Vector2(0, uiManager.TopSpacerH);
        // A negative bottom offset pushes the container down into the bottom spacer.
        _containerFullScreenVideo.offsetMin = new Vector2(0, -uiManager.BottomSpacerH);
    }
}

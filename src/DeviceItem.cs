/*
 * Shows one selectable device tile. Its creator sets locId and deviceTexture right after
 * instantiating it, and Start then applies them to the label and image.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Localization;
public class DeviceItem : MonoBehaviour
{
	[Header("Setup")]
    [SerializeField] private LocalizedText _deviceNameText;
    [SerializeField] private RawImage _image;

	[Header("Buttons")]
    [SerializeField] public Button deviceButton;

	[HideInInspector] public int locId;
	[HideInInspector] public Texture deviceTexture;

	private void Start()
	{
		 _deviceNameText.SetLocId(locId);
		 _image.texture = deviceTexture;
	}

}

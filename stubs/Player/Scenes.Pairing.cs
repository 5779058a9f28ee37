// Scene data of the pairing part (what the editor would have saved): the onboarding popup's steps
// animator, its QR code step, its keypad and its texts, the room view in the header, and the
// message popup's picture frame.
using System.Collections.Generic;
using Localization;
using UnityEngine;
using UnityEngine.UI;
using WelsaRix;

namespace PlayerHost
{
    public static partial class Scenes
    {
        static partial void PairingData(GameObject core, GameObject canvas, List<Component> components)
        {
            OnBoardingView onBoarding = canvas.GetComponentInChildren<OnBoardingView>(true);
            // The steps are driven by the animator whose controller is named "States": the result
            // hides the QR code step (its reader stops) and the QR code step shows it again.
            onBoarding.GetComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController
            {
                name = "States",
                states = new[] { State("ShowResult", null, new[] { "_qrCodeStep" }), State("ShowQRCode", new[] { "_qrCodeStep" }, null) },
            };

            QRCodeStep qrCodeStep = Child(onBoarding.gameObject, "_qrCodeStep").AddComponent<QRCodeStep>();
            SceneData.Set(onBoarding, "_qrCodeStep", qrCodeStep);
            components.Add(qrCodeStep);

            // The back button and the room number sit in the containers that are hidden while joining.
            GameObject backContainer = Child(onBoarding.gameObject, "_backButtonContainer");
            SceneData.Set(onBoarding, "_backButtonContainer", backContainer.transform);
            SceneData.Set(onBoarding, "_backButton", Child(backContainer, "_backButton").AddComponent<Button>());
            GameObject roomNumberContainer = Child(onBoarding.gameObject, "_roomNumberContainer");
            SceneData.Set(onBoarding, "_roomNumberContainer", roomNumberContainer.transform);
            SceneData.Set(onBoarding, "_roomNumberText", Child(roomNumberContainer, "_roomNumberText").AddComponent<Text>());

            // The keypad types into the room number text that the join reads; its validation is
            // the join button.
            Text roomInput = Child(onBoarding.gameObject, "_joinedRoomInput").AddComponent<Text>();
            SceneData.Set(onBoarding, "_joinedRoomInput", roomInput);
            Button joinRoom = Child(onBoarding.gameObject, "_joinRoomButton").AddComponent<Button>();
            SceneData.Set(onBoarding, "_joinRoomButton", joinRoom);
            GameObject keyPadObject = Child(onBoarding.gameObject, "KeyPad");
            KeyPad keyPad = keyPadObject.AddComponent<KeyPad>();
            Button[] digits = new Button[10];
            for (int i = 0; i < digits.Length; i++) { digits[i] = Child(keyPadObject, i.ToString()).AddComponent<Button>(); }
            SceneData.Set(keyPad, "_numberBtn", digits);
            SceneData.Set(keyPad, "_backBtn", Child(keyPadObject, "Back").AddComponent<Button>());
            SceneData.Set(keyPad, "_text", roomInput);
            SceneData.Set(keyPad, "_validationBtn", joinRoom);

            // The room view of the header: the room number, join (onboard) and leave (unboard);
            // the views that show it switch it on.
            HeaderView header = canvas.GetComponentInChildren<HeaderView>(true);
            GameObject roomViewObject = Child(header.gameObject, "_roomView");
            roomViewObject.AddComponent<Animator>();
            RoomView roomView = roomViewObject.AddComponent<RoomView>();
            roomViewObject.SetActive(false);
            SceneData.Set(header, "_roomView", roomView);
            components.Add(roomView);

            // The message popup (the leave confirmation) shows its picture in a frame of its own:
            // the frame is hidden when there is no picture.
            MetaPopup meta = canvas.GetComponentInChildren<MetaPopup>(true);
            SceneData.Set(meta, "_bodyImg", Child(Child(meta.gameObject, "BodyImage"), "_bodyImg").AddComponent<RawImage>());
        }
    }
}

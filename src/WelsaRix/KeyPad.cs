/*
 * On-screen numeric keypad that types digits into a Text field, capped at six characters, with a
 * backspace button and key sounds.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace WelsaRix
{
    public class KeyPad : MonoBehaviour
    {
        [SerializeField]
        private Button[] _numberBtn = null;
        [SerializeField]
        private Button _backBtn = null;
        [SerializeField]
        private Text _text = null;
        [SerializeField]
        private Button _validationBtn = null;

        private Dictionary<Button, string> buttonNumber = new Dictionary<Button, string>();

        #region MonoBehaviour
        private void Start()
        {
            for (int i = 0; i < _numberBtn.Length; i++)
            {
                Button btn = _numberBtn[i];
                
                // Each button's digit is its index in _numberBtn, so the array must be ordered by
                // digit in the Inspector.
                buttonNumber[btn] = i.ToString();
                
                BasicFunc.AddButtonEvent(btn, keyboard => { _CheckLengthInput(keyboard); });
            }
            
            _backBtn.onClick.AddListener(() => { _BackBtnValidation(); });
        }
       
        #endregion

        #region Events
        private void _CheckLengthInput(Button keyboardBtn)
        {
            // At six characters further presses add nothing, and the limit sound plays instead.
            if (_text.text.Length < 6)
            {
                _text.text += buttonNumber[keyboardBtn];

                AudioManagerScript.Instance.Play(SoundIDEnum.KeyboardType, 1.0f);
            }
            else
            {
                AudioManagerScript.Instance.Play(SoundIDEnum.KeyboardLimit, 1.0f);
            }
        }

        private void _BackBtnValidation()
        {
            // Empty text is left unchanged, but the delete sound plays either way.
            if (_text.text != string.Empty)
            {
                _text.text = _text.text.Substring(0, _text.text.Length - 1);
            }
            
            AudioManagerScript.Instance.Play(SoundIDEnum.KeyboardDel, 1.0f);
        }

        private void _CheckValidation() { _validationBtn.interactable = _text.text.Length >= 0; }
        #endregion
    }
}

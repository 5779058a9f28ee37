/*
 * Plays the keyboard pairing sound through the shared audio manager when SoundToPlay is called.
 */
using UnityEngine;

namespace WelsaRix
{
    public class SoundTypeSFX : MonoBehaviour
    {
        public void SoundToPlay()
        {
            AudioManagerScript.Instance.Play(SoundIDEnum.MechaKeyboardPairing);
        }
    }
}

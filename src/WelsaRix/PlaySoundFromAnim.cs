/*
 * Plays a sound by ID through the shared AudioManagerScript, passing a fixed 1.0 as the second
 * argument.
 */
using UnityEngine;

namespace WelsaRix
{
    public class PlaySoundFromAnim : MonoBehaviour
    {

        public void PlaySound ( SoundIDEnum soundID )
        {
            AudioManagerScript.Instance.Play ( soundID, 1.0f );
        }

    }
}

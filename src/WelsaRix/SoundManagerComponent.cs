/*
 * On Start, warns when its GameObject has fewer than two AudioSource components; RequireComponent
 * guarantees at least one.
 */
using UnityEngine;

namespace WelsaRix
{
    [RequireComponent(typeof(AudioSource))]
    public class SoundManagerComponent : MonoBehaviour
    {

        // Use this for initialization
        void Start()
        {
            AudioSource[] sources = GetComponents<AudioSource>();

            if (sources.Length < 2)
                Debug.LogWarning("AudioSource is not enough!!");

            if (sources.Length >= 1)
            {
            }
            if (sources.Length >= 2)
            {
            }
        }
    }
}

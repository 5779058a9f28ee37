using System.Collections;
using UnityEngine;

namespace WelsaRix
{
    /// <summary>
    /// Base of the app's managers. AppCoreManager creates them, calls Init once, then Run, LateRun
    /// and FixedRun each frame, and passes on pause, quit and delete.
    /// </summary>
    public class Manager : MonoBehaviour
    {
        public virtual void Init()
        {
        }

        public virtual void Start()
        {
        }

        public virtual void Run()
        {
        }

        public virtual void LateRun()
        {
        }

        public virtual void FixedRun()
        {
        }

        public virtual void OnDelete()
        {
        }

        public virtual void OnAppPause(bool pauseStatus)
        {
        }

        public virtual void OnAppQuit()
        {
        }

        public Coroutine ReturnStartCoroutine(IEnumerator routine)
        {
            return StartCoroutine(routine);
        }
    }
}

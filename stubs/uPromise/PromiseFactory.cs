// Stand-in for the uPromise library's PromiseFactory (the members the scripts call): a promise
// resolved after a delay, or a typed deferred handed to an action after a delay, timed by a hidden
// "~PromiseFactory" object on the engine stand-in's frames.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace uPromise
{
    public static class PromiseFactory
    {
        private class Timer : MonoBehaviour
        {
            public readonly List<KeyValuePair<Deferred, float>> Pending = new List<KeyValuePair<Deferred, float>>();

            private void Update()
            {
                foreach (KeyValuePair<Deferred, float> p in Pending.Where(p => p.Value <= Time.time).ToArray())
                {
                    Pending.Remove(p);
                    p.Key.Resolve();
                }
            }
        }

        private static Timer s_timer;

        public static Promise StartNewDelayed(float seconds)
        {
            if (s_timer == null || !EngineLoop.Roots().Contains(s_timer.gameObject))
            {
                GameObject go = new GameObject("~PromiseFactory");
                Object.DontDestroyOnLoad(go);
                s_timer = go.AddComponent<Timer>();
            }
            Deferred deferred = new Deferred();
            s_timer.Pending.Add(new KeyValuePair<Deferred, float>(deferred, Time.time + seconds));
            return deferred.Promise;
        }

        /// <summary>A typed deferred handed to the action once the delay has passed; the action settles it.</summary>
        public static Promise<T> StartNewDeferred<T>(System.Action<Deferred<T>> action, float seconds)
        {
            Deferred<T> deferred = new Deferred<T>();
            StartNewDelayed(seconds).Done(() => action(deferred));
            return deferred.Promise;
        }
    }
}

// Stand-in for the uPromise library's PromiseFactory (the member the scripts call): a promise
// resolved after a delay, timed by a hidden "~PromiseFactory" object on the engine stand-in's
// frames.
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
    }
}

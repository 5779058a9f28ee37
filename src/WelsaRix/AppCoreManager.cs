/*
 * Unity's frame and lifecycle callbacks are passed to every manager in the order the managers were
 * created. A promise deadline is kept in a list and checked once per Update, after every manager's
 * Run. Resolving or rejecting a promise through this class first drops its deadline, so a settled
 * promise cannot be rejected later by the timeout check. Promises created outside these methods,
 * or settled directly on the Deferred, keep any deadline they were given.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using uPromise;

namespace WelsaRix
{
    /// <summary>
    /// Creates the managers on its own object in a fixed order (EventManager first: other managers
    /// register events while they are built), calls Init on each as it is created, then drives them
    /// every frame. It also hands out the app's promises, each with an optional timeout after which
    /// it is rejected.
    /// </summary>
    public class AppCoreManager : MonoBehaviour
    {
        /// <summary>
        /// One pending deadline. endTime is measured on Time.realtimeSinceStartup, so time scale
        /// does not stretch or shrink it; id is only used in the timeout warning.
        /// </summary>
        private class PromiseTimeout
        {
            public Deferred deferred;
            public string id;
            public float endTime;
        }

        private static AppCoreManager s_instance;

        /// <summary>
        /// Init runs on each manager as soon as it is added, before the types below it exist. A
        /// manager may therefore rely in Init only on the types listed above it.
        /// </summary>
        private static readonly Type[] s_managerTypes =
        {
            typeof(EventManager),
            typeof(ErrorManager),
            typeof(DatasManager),
            typeof(ResourceManager),
            typeof(DownloadManager),
            typeof(DownloadContentManager),
            typeof(JDCZlibWrapper),
            typeof(ConnectionManager),
            typeof(MasterNetManager),
            typeof(FirstPartyManager),
            typeof(DNAManager),
            typeof(WSManager),
            typeof(SongData),
            typeof(AvatarPlayerData),
            typeof(LastDancePlayerData),
            typeof(ShopManager),
            typeof(IAPManager),
            typeof(RegenManager),
            typeof(NotificationManager),
            typeof(DeepLinkManager),
            typeof(DynamicPopUpManager),
            typeof(FPSManager),
            typeof(JDCScoringManager),
            typeof(GameManager),
        };

        private readonly List<Manager> _managers = new List<Manager>();
        private readonly List<PromiseTimeout> _timeouts = new List<PromiseTimeout>();

        public static AppCoreManager Instance
        {
            get { return s_instance; }
        }

        private void Awake()
        {
            // A second copy destroys its object before adding any managers, so only one set of
            // managers is ever built.
            if (s_instance != null && s_instance != this)
            {
                Destroy(gameObject);
                return;
            }
            s_instance = this;
            for (int i = 0; i < s_managerTypes.Length; ++i)
            {
                // Each listed type must derive from Manager, or this cast throws.
                Manager manager = (Manager)gameObject.AddComponent(s_managerTypes[i]);
                manager.Init();
                _managers.Add(manager);
            }
        }

        private void Update()
        {
            for (int i = 0; i < _managers.Count; ++i)
            {
                _managers[i].Run();
            }
            // Deadlines are checked after every Run, so a promise that a manager settles during
            // Run this frame is no longer timed out.
            _CheckPromiseTimeouts();
        }

        private void LateUpdate()
        {
            for (int i = 0; i < _managers.Count; ++i)
            {
                _managers[i].LateRun();
            }
        }

        private void FixedUpdate()
        {
            for (int i = 0; i < _managers.Count; ++i)
            {
                _managers[i].FixedRun();
            }
        }

        private void OnApplicationPause(bool pauseStatus)
        {
            for (int i = 0; i < _managers.Count; ++i)
            {
                _managers[i].OnAppPause(pauseStatus);
            }
        }

        private void OnApplicationQuit()
        {
            for (int i = 0; i < _managers.Count; ++i)
            {
                _managers[i].OnAppQuit();
            }
        }

        private void OnDestroy()
        {
            // A copy destroyed in Awake also reaches here; this check leaves the live instance's
            // managers and s_instance untouched.
            if (s_instance != this)
            {
                return;
            }
            for (int i = 0; i < _managers.Count; ++i)
            {
                _managers[i].OnDelete();
            }
            s_instance = null;
        }

        #region Promises
        /// <summary>
        /// A timeout of 0 or less means the promise waits for ever.
        /// </summary>
        public Deferred CreatePromise(float timeout, string id)
        {
            Deferred deferred = new Deferred();
            // A timeout of 0 or less adds no deadline, so nothing in this class ever rejects the
            // promise on its own.
            _AddTimeout(deferred, timeout, id);
            return deferred;
        }

        public Deferred<T> CreatePromise<T>(float timeout = 0f, string id = null)
        {
            Deferred<T> deferred = new Deferred<T>();
            _AddTimeout(deferred, timeout, id);
            return deferred;
        }

        /// <summary>
        /// A promise already settled: resolved with the default value, or rejected.
        /// </summary>
        public Deferred<T> CreatePromise<T>(bool resolved)
        {
            Deferred<T> deferred = new Deferred<T>();
            if (resolved)
            {
                // default(T) is null for reference types and 0 for numbers, so the caller gets no
                // real value.
                deferred.Resolve(default(T));
            }
            else
            {
                deferred.Reject();
            }
            return deferred;
        }

        public void ResolvePromise(Deferred deferred, string id, UnityAction beforeResolve = null)
        {
            // Removing the deadline before resolving stops a later Update from rejecting a promise
            // that is already resolved.
            RemovePromiseTimeout(deferred);
            if (beforeResolve != null)
            {
                beforeResolve();
            }
            deferred.Resolve();
        }

        public void ResolvePromise<T>(Deferred deferred, T param, string id, UnityAction beforeResolve = null)
        {
            RemovePromiseTimeout(deferred);
            if (beforeResolve != null)
            {
                beforeResolve();
            }
            deferred.Resolve(param);
        }

        public void RejectPromise(Deferred deferred, object error = null)
        {
            RemovePromiseTimeout(deferred);
            deferred.Reject(error);
        }

        public void RemovePromiseTimeout(Deferred deferred)
        {
            // Removes every deadline for this promise; with none listed, nothing happens.
            _timeouts.RemoveAll(t => t.deferred == deferred);
        }

        private void _AddTimeout(Deferred deferred, float timeout, string id)
        {
            if (timeout > 0f)
            {
                // For example, at realtime 12.5 with a timeout of 5, endTime is 17.5, and the
                // first Update at or after 17.5 rejects the promise.
                _timeouts.Add(new PromiseTimeout { deferred = deferred, id = id, endTime = Time.realtimeSinceStartup + timeout });
            }
        }

        private void _CheckPromiseTimeouts()
        {
            float now = Time.realtimeSinceStartup;
            // Expired entries are copied to an array first, because the loop changes _timeouts and
            // a rejection callback may create new promises.
            PromiseTimeout[] expired = _timeouts.FindAll(t => t.endTime <= now).ToArray();
            for (int i = 0; i < expired.Length; ++i)
            {
                _timeouts.Remove(expired[i]);
                Debug.LogWarning("AppCoreManager: promise " + expired[i].id + " timed out");
                // The promise is rejected with no error object; the id appears only in the warning
                // above.
                expired[i].deferred.Reject();
            }
        }
        #endregion
    }
}

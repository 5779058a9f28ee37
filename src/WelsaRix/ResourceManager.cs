/*
 * Loads, caches and frees Unity assets by path with reference counts, and recycles GameObject
 * instances through per-prefab pools. Each ResourceGroup holds a path-to-asset table and one
 * ResourcePool per prefab. Counts in the table rise on every load or cache hit and fall on every
 * DestroyResource. Callers of ResourceManager hold ResourceGroupID handles. Each call resolves its
 * handle by having the ID write its group into _internalGroup, then reading it back. Overloads
 * without an ID use the global group made in Init, and _spawnedObjectsToPool maps each spawned
 * instance to its pool.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.Events;


namespace WelsaRix
{
    /// <summary>
    /// A reference-counted asset table for one group, plus the pools of prefabs spawned through it.
    /// With strict set, destroying an unknown path logs an error; otherwise it is ignored.
    /// </summary>
    public class ResourceGroup
    {
        public class ResourceInfos
        {
            public Object obj;
            public ResourceType type;
            public int refCount;
        }
        /// <summary>
        /// Chooses how an asset is freed. Resource assets from Resources.Load go through
        /// Resources.UnloadAsset, and Object assets such as downloaded textures through
        /// Object.Destroy. The code tests these values as bits.
        /// </summary>
        public enum ResourceType
        {
            Resource    = 0x1,
            Object      = 0x2
        }

        public string name;

        private bool _strict;
        private Dictionary<string, ResourceInfos> _resources = new Dictionary<string, ResourceInfos>();
        /// <summary>
        /// Keyed by prefab; each pool holds the instances made from that prefab.
        /// </summary>
        protected Dictionary<Object, ResourcePool> _objectPools = new Dictionary<Object, ResourcePool>();

        public ResourceGroup(string name, bool strict)
        {
            this.name = name;
            _strict = strict;
        }


        public int ResourcesCount
        {
            get { return _resources.Count; }
        }

        /// <summary>
        /// Sums over every prefab pool of the group.
        /// </summary>
        public int SpawnedCount
        {
            get
            {
                int count = 0;
                foreach (KeyValuePair<Object, ResourcePool> kv in _objectPools)
                {
                    count += kv.Value.SpawnedCount;
                }
                return count;
            }
        }

        public int UnspawnedCount
        {
            get
            {
                int count = 0;
                foreach (KeyValuePair<Object, ResourcePool> kv in _objectPools)
                {
                    count += kv.Value.UnspawnedCount;
                }
                return count;
            }
        }

        public ResourceGroupID CreateGroupID()
        {
            return new ResourceGroupID(){ Group=this };
        }


        /// <summary>
        /// A hit counts as a new reference, so each successful call must be matched by a
        /// DestroyResource before the entry can be freed.
        /// </summary>
        public Object GetCachedObject(string path)
        {
            ResourceInfos resInfos;
            if (_resources.TryGetValue(path, out resInfos))
            {
                resInfos.refCount ++;
                return resInfos.obj;
            }
            return null;
        }

        /// <summary>
        /// When path is already present, the passed obj is not stored; the cached object is
        /// returned with its count raised, so callers must use the return value.
        /// </summary>
        public Object AddResource(Object obj, ResourceGroup.ResourceType type, string path)
        {
            ResourceInfos resInfos;
            if (!_resources.TryGetValue(path, out resInfos))
            {
                resInfos = new ResourceInfos();
                resInfos.obj = obj;
                resInfos.type = type;
                _resources.Add(path, resInfos);
            }
            resInfos.refCount ++;
            return resInfos.obj;
        }

        /// <summary>
        /// With deffered set, an entry reaching zero stays in the table for
        /// DestroyAllResourcesNoRef to free later. Freeing an Object-type asset also asks the
        /// manager for a delayed Resources.UnloadUnusedAssets.
        /// </summary>
        public void DestroyResource(string path, bool deffered)
        {
            ResourceInfos resInfos;
            if (_resources.TryGetValue(path, out resInfos))
            {
                resInfos.refCount--;
                if (resInfos.refCount == 0 && !deffered)
                {
                    _resources.Remove(path);
                    if ((resInfos.type & ResourceType.Resource) > 0)
                    {
                        Resources.UnloadAsset(resInfos.obj);
                    }
                    else
                    {
                        Object.Destroy(resInfos.obj);
                        ResourceManager.Instance.DeferedUnloadUnusedAssets();
                    }
                }
            }
            else if (_strict)
            {
                Debug.LogError("ResourceManager: Can't destroy the object at path" + path);
            }
        }

        /// <summary>
        /// Counts entries at zero references, which only deferred destroys leave behind.
        /// </summary>
        public int CountResourcesNoRef()
        {
            int count = 0;
            foreach (KeyValuePair<string, ResourceInfos> kv in _resources)
            {
                ResourceInfos resInfos = kv.Value;
                if (resInfos.refCount == 0)
                {
                    count++;
                }
            }
            return count;
        }

        // if value is -1 path doesn't exist
        public int GetRefCount(string path)
        {
            ResourceInfos resInfos;
            if (_resources.TryGetValue(path, out resInfos))
            {
                return resInfos.refCount;
            }
            return -1;
        }


        // return the number of destroyed objects
        public int DestroyAllResourcesNoRef()
        {
            // Keys are gathered during the loop and removed after it, because the dictionary
            // cannot change while it is enumerated.
            List<string> pathList = null;
            bool unload = false;
            int count = 0;
            foreach (KeyValuePair<string, ResourceInfos> kv in _resources)
            {
                ResourceInfos resInfos = kv.Value;
                if (resInfos.refCount == 0)
                {
                    if ((resInfos.type & ResourceType.Resource) > 0)
                    {
                        Resources.UnloadAsset(resInfos.obj);
                    }
                    else
                    {
                        Object.Destroy(resInfos.obj);
                        unload = true;
                    }
                    if (pathList == null)
                        pathList = new List<string>();
                    pathList.Add(kv.Key);
                    count++;
                }
            }
            if (pathList != null)
            {
                for (int i = 0; i < pathList.Count; ++i)
                {
                    _resources.Remove(pathList[i]);
                }
                // Resources.UnloadUnusedAssets runs only when an Object-type asset was destroyed,
                // and it runs at once rather than deferred.
                if (unload)
                    Resources.UnloadUnusedAssets();
            }
            return count;
        }

        /// <summary>
        /// Frees every entry whatever its count and destroys every pooled instance, spawned or not.
        /// spawnedObjectsToPool is passed so the pools can drop their spawned instances from the
        /// manager's map.
        /// </summary>
        public void DestroyAllResources(Dictionary<GameObject, ResourcePool> spawnedObjectsToPool)
        {
            foreach (KeyValuePair<string, ResourceInfos> kv in _resources)
            {
                ResourceInfos resInfos = kv.Value;
                if (resInfos.type == ResourceType.Resource)
                {
                    Resources.UnloadAsset(resInfos.obj);
                }
                else
                {
                    Object.Destroy(resInfos.obj);
                }
            }
            _resources.Clear();
            foreach (KeyValuePair<Object, ResourcePool> kv in _objectPools)
            {
                kv.Value.Clear(spawnedObjectsToPool);
            }
            _objectPools.Clear();
            Resources.UnloadUnusedAssets();
        }

        /// <summary>
        /// Returns the prefab's pool, creating it on first use. Creation scans every MonoBehaviour
        /// in the prefab, inactive children included, for public parameterless void OnSpawned and
        /// OnUnspawned methods. The flags found decide whether Spawn and Unspawn broadcast those
        /// messages.
        /// </summary>
        public ResourcePool GetPool(GameObject gameObject)
        {
            ResourcePool pool;
            if (!_objectPools.TryGetValue(gameObject, out pool))
            {
                ResourcePool.Flags flags = 0;

                MonoBehaviour[] components = gameObject.GetComponentsInChildren<MonoBehaviour>(true);
                for (int i = 0, count = components.Length; i < count; ++i)
                {
                    System.Type type = components[i].GetType();

                    System.Reflection.MethodInfo methInfo = type.GetMethod(ResourcePool.s_onSpawnedMethName);
                    if (methInfo != null && methInfo.ReturnType == typeof(void) && methInfo.GetParameters().Length == 0)
                    {
                        flags |= ResourcePool.Flags.callOnSpawn;
                    }

                    methInfo = type.GetMethod(ResourcePool.s_onUnspawnedMethName);
                    if (methInfo != null && methInfo.ReturnType == typeof(void) && methInfo.GetParameters().Length == 0)
                    {
                        flags |= ResourcePool.Flags.callOnUnspawn;
                    }
                    // The scan stops once both methods have been found, on the same component or
                    // on different ones.
                    if ((flags & ResourcePool.Flags.callOnSpawn) > 0 && (flags & ResourcePool.Flags.callOnUnspawn) > 0)
                    {
                        break;
                    }
                }

                pool = new ResourcePool(flags);
                _objectPools.Add(gameObject, pool);
            }
            return pool;
        }
    }


    /// <summary>
    /// A handle to one group. The group is set through Group and cannot be read back directly;
    /// GetGroup writes it into a ResourceManager instead. After ClearReference, the handle names no
    /// group and Name throws.
    /// </summary>
    public class ResourceGroupID
    {
        private ResourceGroup _group;

        public ResourceGroupID()
        {
        }

        public string Name
        {
            get { return _group.name;}
        }

        public ResourceGroup Group
        {
            set
            {
                // Once a group is set, later assignments are ignored.
                if (_group == null)
                    _group = value;
            }
        }

        public void GetGroup(ResourceManager rm)
        {
            rm.InternalGroup = _group;
        }

        public void ClearReference()
        {
            _group = null;
        }
    }


    public class ResourceManager : Manager
    {
        protected static ResourceManager s_instance;
        private const string fileRoot = "file:///";

        public static ResourceGroupID coversGroupId;
        public static ResourceGroupID bigCoversGroupId;
        public static ResourceGroupID avatarGroupId;

        private ResourceGroupID _globalGroupID;
        /// <summary>
        /// Each group is keyed by itself, so this dictionary acts as the set of groups that
        /// DestroyAllGroups frees.
        /// </summary>
        private Dictionary<ResourceGroup, ResourceGroup> _groups = new Dictionary<ResourceGroup, ResourceGroup>();

        protected ResourceGroup _internalGroup = null;
        private Dictionary<GameObject, ResourcePool> _spawnedObjectsToPool = new Dictionary<GameObject, ResourcePool>();

        private bool _defUnloadUnusedAsset = false;

        public ResourceManager()
        {
        }

        public static ResourceManager Instance
        {
            get { return s_instance; }
        }

        /// <summary>
        /// Only the first Init registers the instance and creates the groups.
        /// </summary>
        public override void Init()
        {
            if (s_instance != null)
                return;
            s_instance = this;
            _globalGroupID = CreateGroup("_global");

            coversGroupId = CreateGroup("covers", false);
            bigCoversGroupId = CreateGroup("bigCovers", false);
            avatarGroupId = CreateGroup("avatars", false);

            // Clearing right after creating the global group and the three static groups keeps
            // those four out of DestroyAllGroups; they stay reachable through their IDs.
            _groups.Clear();
        }

        public ResourceGroup InternalGroup
        {
            set { _internalGroup = value; }
        }

        /// <summary>
        /// strict defaults to true, so destroying an unknown path in a new group is logged.
        /// </summary>
        public ResourceGroupID CreateGroup(string name = null, bool strict = true)
        {
            ResourceGroup group = new ResourceGroup(name, strict);
            _groups.Add(group, group);
            return group.CreateGroupID();
        }

        public int ResourcesCount(ResourceGroupID groupID)
        {
            ResourceGroup group = _GetGroup(groupID);
            return group.ResourcesCount;
        }

        public int ResourcesCount()
        {
            ResourceGroup group = _GetGroup(_globalGroupID);
            return group.ResourcesCount;
        }

        public int CountResourcesNoRef(ResourceGroupID groupID)
        {
            ResourceGroup group = _GetGroup(groupID);
            return group.CountResourcesNoRef();
        }
        public int CountResourcesNoRef()
        {
            ResourceGroup group = _GetGroup(_globalGroupID);
            return group.CountResourcesNoRef();
        }

        public int GetRefCount(ResourceGroupID groupID, string path)
        {
            ResourceGroup group = _GetGroup(groupID);
            return group.GetRefCount(path);
        }

        public int GetRefCount(string path)
        {
            ResourceGroup group = _GetGroup(_globalGroupID);
            return group.GetRefCount(path);
        }

        public void DestroyAllResourcesNoRef(ResourceGroupID groupID)
        {
            ResourceGroup group = _GetGroup(groupID);
            int destroyedObj = group.DestroyAllResourcesNoRef();
            Debug.Log("ResourceManager: destroy no ref " + destroyedObj);
        }

        public void DestroyAllResourcesNoRef()
        {
            ResourceGroup group = _GetGroup(_globalGroupID);
            int destroyedObj = group.DestroyAllResourcesNoRef();
            Debug.Log("ResourceManager: destroy no ref " + destroyedObj);
        }

        /// <summary>
        /// Frees the group's contents but keeps its ID usable.
        /// </summary>
        public void ClearGroup(ResourceGroupID groupID)
        {
            ResourceGroup group = _GetGroup(groupID);
            group.DestroyAllResources(_spawnedObjectsToPool);
        }

        public void ClearGlobalGroup()
        {
            ResourceGroup group = _GetGroup(_globalGroupID);
            group.DestroyAllResources(_spawnedObjectsToPool);
        }

        /// <summary>
        /// After this the ID names no group, and later calls with it get a null group.
        /// </summary>
        public void DestroyGroup(ResourceGroupID groupID)
        {
            ResourceGroup group = _GetGroup(groupID);
            group.DestroyAllResources(_spawnedObjectsToPool);
            _groups.Remove(group);
            groupID.ClearReference();
        }

        /// <summary>
        /// Each group's DestroyAllResources drops its spawned instances from _spawnedObjectsToPool.
        /// Entries left afterwards come from pools of groups outside _groups, such as the Init
        /// groups.
        /// </summary>
        public void DestroyAllGroups()
        {
            foreach (var groupKV in _groups)
            {
                ResourceGroup group = groupKV.Value;
                group.DestroyAllResources(_spawnedObjectsToPool);
            }
            if (_spawnedObjectsToPool.Count != 0)
            {
                Debug.LogError("_SpawnedObjectsToPool should be empty");
            }
            _groups.Clear();
        }

        /// <summary>
        /// A cache hit raises the count and returns without loading. With type null, the untyped
        /// Resources.Load is used. A path that fails to load logs an error, returns null and caches
        /// nothing.
        /// </summary>
        public Object LoadResource(ResourceGroupID groupID, string path, System.Type type = null)
        {
            ResourceGroup group = _GetGroup(groupID);

            Object obj = group.GetCachedObject(path);
            if (obj != null)
            {
                return obj;
            }

            if (type == null)
            {
                obj = Resources.Load(path);
            }
            else
            {
                obj = Resources.Load(path, type);
            }

            if (obj == null)
            {
                Debug.LogError("Resource " + path + " not found");
                return null;
            }

            return group.AddResource(obj, ResourceGroup.ResourceType.Resource, path);
        }

        public Object LoadResource(string path, System.Type type = null)
        {
            return LoadResource(_globalGroupID, path, type);
        }

        /// <summary>
        /// On a cache hit the callback runs before this method returns; otherwise it runs when the
        /// coroutine ends. The callback sets img's texture and clamps its wrap mode.
        /// </summary>
        public void LoadTextureAsync(ResourceGroupID groupID, string path, RawImage img)
        {
            ResourceGroup group = _GetGroup(groupID);

            UnityAction<Texture2D> onComplete = delegate(Texture2D texture)
            {
                img.texture = texture;
                texture.wrapMode = TextureWrapMode.Clamp;
            };

            if (_GetCachedObject(group, path, onComplete))
                return;

            StartCoroutine(_LoadTextureAsync(group, path, onComplete));
        }

        public void LoadTextureAsync(string path, RawImage img)
        {
            LoadTextureAsync(_globalGroupID, path, img);
        }

        public void LoadTextureAsync(ResourceGroupID groupID, string path, UnityAction<Texture2D> onComplete)
        {
            ResourceGroup group = _GetGroup(groupID);

            if (_GetCachedObject(group, path, onComplete))
                return;

            StartCoroutine(_LoadTextureAsync(group, path, onComplete));
        }

        public void LoadTextureAsync(string path, UnityAction<Texture2D> onComplete)
        {
            LoadTextureAsync(_globalGroupID, path, onComplete);
        }

        /// <summary>
        /// The cached object at path must be a Texture2D, or the cast throws. A hit raises the
        /// count like any other lookup.
        /// </summary>
        private bool _GetCachedObject(ResourceGroup group, string path, UnityAction<Texture2D> onComplete)
        {
            Object obj = group.GetCachedObject(path);
            if (obj != null)
            {
                onComplete((Texture2D)obj);
                return true;
            }
            return false;
        }

        private System.Collections.IEnumerator _LoadTextureAsync(ResourceGroup group, string path,
                                                                 UnityAction<Texture2D> onComplete)
        {
            var file = fileRoot + AppCoreDatas.Instance.downloadContentPath + path;
            WWW www = new WWW(file);
			yield return www;
			// On an error the callback is never called and nothing is cached.
			if (!string.IsNullOrEmpty(www.error))
            {
	            Debug.LogError("RecourceManager: " + path + " " + www.error);
                yield break;
            }

            // Stored as Object type, so freeing it uses Object.Destroy rather than
            // Resources.UnloadAsset.
            Texture2D texture = (Texture2D)group.AddResource(www.texture, ResourceGroup.ResourceType.Object, path);
            onComplete(texture);
		}

        public GameObject InstantiateObject(ResourceGroupID groupID, Object obj)
        {
            return InstantiateObject(groupID, obj, Vector3.zero, Quaternion.identity);
        }

        /// <summary>
        /// The instance is not recorded in the group or in any pool, so clearing the group does not
        /// destroy it.
        /// </summary>
        public GameObject InstantiateObject(ResourceGroupID groupID, Object obj, Vector3 pos, Quaternion rot)
        {
            ResourceGroup group = _GetGroup(groupID);
            GameObject inst = (Object.Instantiate(obj, pos, rot) as GameObject);
            return inst;
        }

        public GameObject InstantiateObject(Object obj)
        {
            return InstantiateObject(obj, Vector3.zero, Quaternion.identity);
        }

        public GameObject InstantiateObject(Object obj, Vector3 pos, Quaternion rot)
        {
            return InstantiateObject(_globalGroupID, obj, pos, rot);
        }


        /// <summary>
        /// A null path is ignored.
        /// </summary>
        public void DestroyResource(ResourceGroupID groupID, string path, bool deffered = false)
        {
            if (path == null)
                return;
            ResourceGroup group = _GetGroup(groupID);
            group.DestroyResource(path, deffered);
        }

        public void DestroyResource(string path, bool deffered = false)
        {
            DestroyResource(_globalGroupID, path, deffered);
        }

        public GameObject SpawnObject(ResourceGroupID groupID, GameObject obj)
        {
            return SpawnObject(groupID, obj, Vector3.zero, Quaternion.identity);
        }

        /// <summary>
        /// Position and rotation are set after Spawn returns, so OnSpawned receivers still see the
        /// instance's earlier transform.
        /// </summary>
        public GameObject SpawnObject(ResourceGroupID groupID, GameObject obj, Vector3 pos, Quaternion rot)
        {
            ResourceGroup group = _GetGroup(groupID);
            ResourcePool pool = group.GetPool(obj);
            GameObject inst = pool.Spawn(obj);
            inst.transform.position = pos;
            inst.transform.rotation = rot;
            _spawnedObjectsToPool.Add(inst, pool); // may throw an exception if the object is spawned 2 times
            return inst;
        }

        public GameObject SpawnObject(GameObject obj)
        {
            return SpawnObject(obj, Vector3.zero, Quaternion.identity);
        }

        public GameObject SpawnObject(GameObject obj, Vector3 pos, Quaternion rot)
        {
            return SpawnObject(_globalGroupID, obj, pos, rot);
        }

        /// <summary>
        /// An instance not spawned through SpawnObject, or already unspawned, logs an error and is
        /// left unchanged.
        /// </summary>
        public void UnspawnObject(GameObject obj)
        {
            ResourcePool pool;
            if (_spawnedObjectsToPool.TryGetValue(obj, out pool))
            {
                pool.Unspawn(obj);
                _spawnedObjectsToPool.Remove(obj);
            }
            else
            {
                Debug.LogError("Object " + obj.name + "can't be unspawned");
            }
        }

        /// <summary>
        /// The ID writes its group into _internalGroup and the value is read back, so a cleared
        /// handle yields null.
        /// </summary>
        protected ResourceGroup _GetGroup(ResourceGroupID groupID)
        {
            groupID.GetGroup(this);
            return _internalGroup;
        }

        /// <summary>
        /// Merges requests: while one delayed call is pending, further calls return at once. So at
        /// most one Resources.UnloadUnusedAssets runs per 2 s window, at its end.
        /// </summary>
        public void DeferedUnloadUnusedAssets()
        {
            if (_defUnloadUnusedAsset)
                return;

            _defUnloadUnusedAsset = true;

            UIManager.Instance.DelayTimeCall( 2.0f, () =>
            {
                _defUnloadUnusedAsset = false;
                Resources.UnloadUnusedAssets();
            }, false);
        }
    }


    /// <summary>
    /// Instances of one prefab, split into active ones (_spawned) and inactive reusable ones
    /// (_unspawned). The dictionaries act as sets, and their bool values are never read.
    /// </summary>
    public class ResourcePool
    {
        /// <summary>
        /// These names are looked up by reflection in ResourceGroup.GetPool and sent by
        /// BroadcastMessage, so both uses read the same strings.
        /// </summary>
        public static string s_onSpawnedMethName = "OnSpawned";
        public static string s_onUnspawnedMethName = "OnUnspawned";

        [System.Flags]
        public enum Flags
        {
            callOnSpawn     = 0x1,
            callOnUnspawn   = 0x2
        }

        protected Flags _flag;
        protected Dictionary<GameObject, bool> _spawned = new System.Collections.Generic.Dictionary<GameObject, bool>();
        protected Dictionary<GameObject, bool> _unspawned = new System.Collections.Generic.Dictionary<GameObject, bool>();

        public ResourcePool(Flags flags)
        {
            _flag = flags;
        }

        public int SpawnedCount
        {
            get { return _spawned.Count; }
        }

        public int UnspawnedCount
        {
            get { return _unspawned.Count; }
        }

        /// <summary>
        /// Reuses whichever inactive instance the dictionary enumerates first, reactivating it and
        /// showing it in the hierarchy again. With none free, it instantiates the given prefab.
        /// OnSpawned is broadcast after the instance is marked spawned.
        /// </summary>
        public GameObject Spawn(Object gameObject)
        {
            GameObject obj;
            if (_unspawned.Count > 0)
            {
                var array_enum = _unspawned.Keys.GetEnumerator();
                array_enum.MoveNext();
                obj = array_enum.Current;
                _unspawned.Remove(obj);
                obj.SetActive(true);
                obj.hideFlags = HideFlags.None;
            }
            else
            {
                obj = (GameObject.Instantiate(gameObject) as GameObject);
            }
            _spawned.Add(obj, true);
            if ((_flag & Flags.callOnSpawn) > 0)
            {
                obj.BroadcastMessage(s_onSpawnedMethName, SendMessageOptions.DontRequireReceiver);
            }
            return obj;
        }

        /// <summary>
        /// Rejects instances not spawned from this pool. OnUnspawned is broadcast before
        /// SetActive(false), so receivers run while the instance is still active. The instance is
        /// then hidden from the hierarchy and kept for reuse.
        /// </summary>
        public void Unspawn(GameObject gameObject)
        {
            bool value;
            if (!_spawned.TryGetValue(gameObject, out value))
            {
                Debug.LogError("The GameObject " + gameObject.name + " was not spawned from this pool");
                return;
            }
            if (_unspawned.TryGetValue(gameObject, out value))
            {
                Debug.LogError("The GameObject " + gameObject.name + " was already unspawned");
                return;
            }
            if ((_flag & Flags.callOnUnspawn) > 0)
            {
                gameObject.BroadcastMessage(s_onUnspawnedMethName, SendMessageOptions.DontRequireReceiver);
            }

            gameObject.SetActive(false);
            gameObject.hideFlags = HideFlags.HideInHierarchy;
            _spawned.Remove(gameObject);
            _unspawned.Add(gameObject, true);
        }

        /// <summary>
        /// Destroys every instance in the pool. Spawned ones are also removed from the manager's
        /// map, so later lookups do not reach this cleared pool.
        /// </summary>
        public void Clear(Dictionary<GameObject, ResourcePool> spawnedObjectsToPool)
        {
            foreach (KeyValuePair<GameObject, bool> kv in _spawned)
            {
                spawnedObjectsToPool.Remove(kv.Key);
                Object.Destroy(kv.Key);
            }
            _spawned.Clear();

            foreach (KeyValuePair<GameObject, bool> kv in _unspawned)
            {
                Object.Destroy(kv.Key);
            }
            _unspawned.Clear();
        }
    }
}

/*
 * Scroller cell that shows one avatar image chosen by ID and reports that ID to a callback when
 * clicked. Initialize stores the ID and callback and starts an asynchronous load that returns a
 * resource path, which is kept so OnDisable can release that resource. While enabled, the cell
 * listens for the avatar-downloaded event and reloads its image only when the event names its own
 * ID. OnAvatarStartDownloaded shows a loading indicator on the cell, and the matching download
 * event hides it again.
 */
using WelsaRix;
using UnityEngine;
using EnhancedUI.EnhancedScroller;
using NowUtils;
using UnityEngine.UI;
using UnityEngine.Events;

namespace WelsaRix
{
    public class AvatarItem : EnhancedScrollerCellView
    {
        // ==================================================
        // Serialized variables
        // ==================================================
        [SerializeField]
        private RawImage _avatarImage;

        private Button _avatarOnClick;
        private int _IDAvatar;
        UnityAction<int> _callbackClick;
        string _avatarPath;
        private Transform _loading;

        public int IDAvatar
        {
            get { return _IDAvatar; }
        }

        // ==================================================
        // Standard MonoBehaviour Functions
        // ==================================================
        void Start()
        {
            _avatarOnClick = GetComponent<Button>();
            // The listener reads _IDAvatar at click time, so a recycled cell reports the ID from
            // its latest Initialize.
            _avatarOnClick.onClick.AddListener(() =>
            {
                _callbackClick(_IDAvatar);
            });

        }

        // ==================================================
        // Standard MonoBehaviour Functions
        // ==================================================
        void OnEnable()
        {
            // Registration lasts only while the cell is enabled, which limits download callbacks
            // to visible cells.
            EventManager.Instance.RegisterEvent(this, EventSignal.AvatarDownloaded, _OnAvatarDownloaded);

        }

        void OnDisable()
        {
            // Removes every event this cell registered, not only the download event.
            EventManager.Instance.UnregisterEvent(this);
            // Releases the avatar resource tied to this cell, then clears the path so a second
            // disable does nothing.
            if (_avatarPath != null)
            {
                ResourceManager.Instance.DestroyResource(ResourceManager.avatarGroupId, _avatarPath, true);
                _avatarPath = null;
            }

        }

        // ==================================================
        // Public functions
        // ==================================================
        public void Initialize(AvatarDCData avatarDCData)
        {
            gameObject.SetActive(avatarDCData != null);

            if (avatarDCData != null)
            {
                _IDAvatar = avatarDCData.ID;
                _callbackClick = avatarDCData.callbackClicked;
                _avatarPath = AvatarPlayerData.Instance.LoadAvatarAsync(_IDAvatar.ToString(), _avatarImage);
            }

            else
            {
                // With no data there is nothing to release, so the path is cleared and OnDisable
                // skips DestroyResource.
                _avatarPath = null;
            }
        }

        /// <summary>
        /// Unlike Initialize, a null argument here only hides the cell and leaves _avatarPath
        /// unchanged, so OnDisable still releases the earlier avatar.
        /// </summary>
        public void SetDataDCID(AvatarDCData avatarDCData)
        {
            gameObject.SetActive(avatarDCData != null);

            if (avatarDCData != null)
            {
                Initialize(avatarDCData);
            }
        }

        public void OnAvatarStartDownloaded()
        {
            _loading = UIManager.Instance.ActiveLoadingPrefab(ControllerView.Manager.LoadingPrefabUser.AvatarItem, this.transform);
        } 

        // ==================================================
        // Callbacks
        // ==================================================
        private void _OnAvatarDownloaded(object arg)
        {
            string avatarHash = arg as string;
            string myID = _IDAvatar.ToString();

            // The event argument must be the string form of this cell's ID, e.g. ID 42 reacts only
            // to "42"; any non-string argument yields null and is ignored.
            if (avatarHash == null || myID != avatarHash)
            {
                return;
            }
            AvatarPlayerData.Instance.LoadAvatarAsync(myID, _avatarImage);

            // Hides the loading indicator only if this cell showed one through
            // OnAvatarStartDownloaded.
            if (_loading != null)
            {
                UIManager.Instance.DesactiveLoadingPrefab(ControllerView.Manager.LoadingPrefabUser.AvatarItem);
                _loading = null;
            }
            
        }
    }
}

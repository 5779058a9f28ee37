/*
 * Picks in-game messages to show as dynamic popups and shows them one at a time. SortMessages
 * orders the messages by weight, highest first, and starts a chain that walks them in that order,
 * skips ones already seen and downloads the first image of each remaining one. Each message whose
 * texture lands in imagesDownloaded has its index appended to _toBeShownIGM_ID.
 * CheckDynPopupToDisplay later takes the next queued index, hands that message to the DynamicPopup
 * controller and queues the view in _popupsFlow, which DisplayPopupFlow shows after a delay.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

namespace WelsaRix
{
    public class DynamicPopUpManager :  Manager
    {
        private static DynamicPopUpManager s_instance;

        private IngameMessages _ingameMessages;
        /// <summary>
        /// Indices into the sorted _ingameMessages.data, appended in download order.
        /// _showedMessages is the read cursor into this list, and _downloadedImages is the download
        /// chain's cursor into data.
        /// </summary>
        private List<int> _toBeShownIGM_ID;
        private int _showedMessages = 0;
        private int _downloadedImages = 0;
        /// <summary>
        /// ID of the message whose image is being fetched. The download callback reads this field
        /// rather than its message, which works because the chain starts each download only after
        /// the previous one ends.
        /// </summary>
        private string _currentID = string.Empty;

        /// <summary>
        /// Textures keyed by message ID, kept across SortMessages calls; this lets
        /// _StartDownloading skip a repeat fetch.
        /// </summary>
        public Dictionary<string, Texture> imagesDownloaded = new Dictionary<string, Texture>();

        private List<ControllerViewID> _popupsFlow = new List<ControllerViewID>();

        /* Singleton Management + Init */
        public DynamicPopUpManager()
        {
        }

        public static DynamicPopUpManager Instance
        {
            get { return s_instance; }
        }


        public override void Init()
        {
            if (s_instance != null)
                return;
            s_instance = this;
        }



        /* Methods */
        public void SortMessages(IngameMessages msg)
        {
            _ingameMessages = msg;
            // Resets both cursors, so a second call downloads the new list from index zero.
            _showedMessages = 0;
            _downloadedImages = 0;
            if (_ingameMessages.data != null && _ingameMessages.data.Count > 0)
            {
                _toBeShownIGM_ID = new List<int>();
                // Sorting before the chain starts fixes the stored indices: weights 1, 5, 3 become
                // 5, 3, 1, so index 0 then names the weight-5 message.
                _ingameMessages.data = _ingameMessages.data.OrderByDescending(IngameMessageData => IngameMessageData.weight).ToList();
                _DownloadImages();
            }
        }

        public void SaveViewedDynPopup(string dynPopupDataId)
        {
            if (!DatasManager.Instance.playerSaveJson.displayedStartupMessageID.Contains(dynPopupDataId))
            {
                DatasManager.Instance.playerSaveJson.displayedStartupMessageID.Add(dynPopupDataId);
                DatasManager.Instance.SavePlayerInfo();
            }
        }

        /// <summary>
        /// Calls onComplete synchronously exactly once on every path, and returns the same flag it
        /// passes. Needs SortMessages to have run first, since _ingameMessages.data is read without
        /// a null check.
        /// </summary>
        public bool IsNewDynPopupToDisplay(UnityEngine.Events.UnityAction<bool, IngameMessageData> onComplete)
        {
            bool hasMessage = false;
            if (_ingameMessages.data.Count > 0 && _ingameMessages.data.Count > _showedMessages &&
                        _toBeShownIGM_ID.Count > _showedMessages)
            {
                IngameMessageData ingameMessageData = _ingameMessages.data[_toBeShownIGM_ID[_showedMessages]];

                if (imagesDownloaded.ContainsKey(ingameMessageData.id))
                {
                    _showedMessages++;
                    // Checked again because the message may have been saved as seen after it was
                    // queued; the cursor still moves past it.
                    hasMessage = _IsMessageAvailable(ingameMessageData);
                    onComplete.Invoke(hasMessage, ingameMessageData);
                }
                else
                {
                    onComplete.Invoke(false, null);
                }
            }
            else
            {
                onComplete.Invoke(false, null);
            }
            return (hasMessage);
        }

        /// <summary>
        /// A message is available when the save holds no seen IDs, when it is forced, or when its
        /// ID is not among the seen ones; a null message never is.
        /// </summary>
        private bool _IsMessageAvailable(IngameMessageData ingameMessageData)
        {
            var displayedStartupMessageID = DatasManager.Instance.playerSaveJson.displayedStartupMessageID;
            var count = displayedStartupMessageID?.Count ?? 0;
            var result = ingameMessageData != null && (count == 0 || ingameMessageData.forced ||
                                            !displayedStartupMessageID.Contains(ingameMessageData.id));
            return (result);
        }


        /// <summary>
        /// Skips unavailable messages by recursing once per message and starts at most one
        /// coroutine. Each coroutine resumes the chain when it ends, so downloads run one after
        /// another until the cursor reaches the end of data.
        /// </summary>
        private void _DownloadImages()
        {
            if (_ingameMessages.data.Count > 0 && _downloadedImages < _ingameMessages.data.Count)
            {
                if (_IsMessageAvailable(_ingameMessages.data[_downloadedImages]))
                {
                    StartCoroutine(_StartDownloading(_ingameMessages.data[_downloadedImages]));
                }
                else
                {
                    _downloadedImages++;
                    _DownloadImages();
                }
            }
        }

        private IEnumerator _StartDownloading(IngameMessageData data)
        {
            _currentID = data.id;
            // With no images this message is skipped and the chain moves on to the next one.
            if (data.images == null || data.images.Count == 0)
            {
                _downloadedImages++;
                _DownloadImages();
                yield break;
            }
            // An image downloaded for an earlier list is not fetched again; the message is queued.
            if (imagesDownloaded.ContainsKey(data.id))
            {
                _toBeShownIGM_ID.Add(_downloadedImages);
                _downloadedImages++;
                _DownloadImages();
                yield break;
            }

            // Only the first image's publicUrl is fetched. Every callback state other than
            // InFlight ends the download, and its extraInfo bytes become the texture.
            DownloadManager.Instance.Download(new DownloadFileData(data.images[0].publicUrl, String.Empty, -1, String.Empty,
                ContentType.Other, (arg) =>
                {
                    DownloadStateData dsd = arg as DownloadStateData;
                    switch (dsd.state)
                    {
                        case DownloadState.InFlight:
                            break;

                        default:
                            // A second final callback for the same ID returns here, so the key is
                            // not added twice and the chain does not advance twice.
                            if (imagesDownloaded.ContainsKey(_currentID))
                                return;
                            imagesDownloaded.Add(_currentID, ControllerView.Manager.Data2Texture(dsd.extraInfo as byte[]));
                            _toBeShownIGM_ID.Add(_downloadedImages);
                            _downloadedImages++;

                            _DownloadImages();
                            break;
                    }
                }));
        }

        /// <summary>
        /// Returns true when no message list is loaded; otherwise returns whether a popup was
        /// queued. DisplayPopupFlow runs whatever the callback gets, so an empty flow sends
        /// NoMoreDynamicPPAvailable.
        /// </summary>
        public bool CheckDynPopupToDisplayRet()
        {
            if (_ingameMessages != null && _ingameMessages.data != null)
            {
                bool hasData =  IsNewDynPopupToDisplay((bool displayPopup, IngameMessageData data) =>
                {
                    if (displayPopup)
                    {
                        DynamicPopUp dynamicPopUp = UIManager.Instance.GetController<DynamicPopUp>(ControllerViewID.DynamicPopup);
                        dynamicPopUp.Data = data;

                        _popupsFlow.Add(ControllerViewID.DynamicPopup);
                    }
                    DisplayPopupFlow();
                });

                return hasData;
            }
            return true;
        }

        public void CheckDynPopupToDisplay()
        {
            CheckDynPopupToDisplayRet();
        }

        public void DisplayPopupFlow()
        {
            if (_popupsFlow.Count > 0)
            {
                UIManager uim = UIManager.Instance;
                // The head is taken now, so a second DisplayPopupFlow within the delay (a popup
                // closing over Home) finds the flow empty instead of showing it twice.
                ControllerViewID next = _popupsFlow[0];
                _popupsFlow.RemoveAt(0);
                // This delay is useful only when switching from one screen to another, because the refreshing automatic time call is done at the end of the screen changing delay automatic time call;
                uim.DelayTimeCall(0.5f, () =>
                {
                    uim.ShowView( next);
                }, true);
            }
            else
            {
                EventManager.Instance.SendEvent(EventSignal.NoMoreDynamicPPAvailable, null);
            }
        }
    }
	
}

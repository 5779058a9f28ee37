/*
 * Keeps one TCP link to a game server and turns its traffic into main-thread work. A background
 * thread reads framed bytes, cuts them into JSON messages and puts them on a locked queue. Each
 * Run drains that queue and dispatches every server message, by its "func" string, to a handler
 * registered in Init; connect results and lost links become EventManager signals. Outgoing
 * requests are LitJson objects written without waiting. Requests that expect a reply push a
 * Deferred onto a stack keyed by id, which the matching handler pops to resolve or reject. A ping
 * watchdog in Run reconnects or reboots when pings stop, and handlers update shared state in
 * AppCoreDatas, DatasManager and GameManager and drive the room-pairing and purchase flows.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Net;
using System.Threading;
using LitJson;
using uPromise;
using NPSupport;
using System.Text;
using Newtonsoft.Json;
using UnityEngine;

namespace WelsaRix
{
    /// <summary>
    /// Instance points at the first manager whose Init ran; any later one returns early from Init,
    /// so it gets no handlers and no stream reader setup.
    /// </summary>
    public class ConnectionManager : Manager
    {
        /// <summary>
        /// Member names are the wire strings: ToString() of a member is written as the "func" value
        /// or used as a handler and promise key, so renaming a member changes the protocol.
        /// updateDancercard and updateDancerCard differ only in case and are distinct strings.
        /// </summary>
        public enum FuncID
        {
            func,
            sync,
            ping,
            pong,
            keepalive,
            countdownStarted,
            hello,
            getDancerCard,
            updateDancercard,
            updateDancerCard,
            registerForAutoPairing,
            suggestedRoom,
            checkRoomController,
            roomController,
            joinRoom,
            playerJoined,
            controllerChanged,
            otherPlayerJoined,
            roomClosed,
            playerKicked,
            otherPlayerKicked,
            leaveRoom,
            otherPlayerLeft,
            updatePayedForExpiration,
            navContinue,
            navRest,
            selectCoach,
            coachSelected,
            discardGhosts,
            getPreviewVideo,
            previewVideo,
            favoritesUpdated,
            addSongToFavorites,
            removeSongFromFavorites,
            racetrackColorUpdated,
            selectSong,
            songSelection,
            songSelected,
            deselectSong,
            songDeselected,
            songLaunch,
            songStart,
            tutorialStarted,
            stopSong,
            songAborted,
            songEnd,
            getSongsPrice,
            getCategories,
            getAllPromos,
            virtualPayPerPlayPurchase,
            virtualPurchase,
            appleValidatePurchase,
            googleValidatePurchase,
            purchaseValid,
            purchaseInvalid,
            updateCoinRegenStatus,
            playerScoredPhone,
            playerEndScore,
            authenticate,
            registerDeviceToHouston,
            registeredDeviceToHouston,
            popupDisplayedOnClient,
            getInGameMessages,
            adViewed,
            setCountry,
            crashServer,
            videoDelay,
            bufferStart,
            bufferEnd,
            notifyData,
            getPromos,
            clientSyncCompleted,
            adStarted,
            tutorialEnded,
            updateDnaData,
            cheatCoinRegen
        }

        /// <summary>
        /// GetInternetConnectionType never returns None; an unknown reachability value maps to
        /// NotConnected.
        /// </summary>
        public enum InternetCnnectionType
        {
            WiFi,
            MobileDatas,
            NotConnected,
            None
        }

        /// <summary>
        /// Requested family for _GetHostFamily; Connect always asks for IPv6, and IPv4 is the
        /// fallback.
        /// </summary>
        private enum ADDRESSFAM
        {
            IPv4, IPv6
        }

        /// <summary>
        /// Handler signature; each handler receives the whole message JSON, including its "func"
        /// field, and parses the fields it needs itself.
        /// </summary>
        private delegate void ResponseFunc(string json);

        /// <summary>
        /// Server version used by ReplaceAppVersionInGameServerURL when the app version is "0.0.0".
        /// </summary>
        const string _gameServerDebugVersion = "211";

        /// <summary>
        /// Host name or address passed to BeginConnect and, when the client is first created,
        /// resolved through DNS to choose the socket family.
        /// </summary>
        public string host;
        public int port;

        /// <summary>
        /// Token searched in a URL and replaced, through Regex with IgnoreCase, by the server
        /// version string.
        /// </summary>
        public const string versionFindAndReplace = "versionNumber";

        /// <summary>
        /// Scratch array filled by each socket Read on the receive thread; its bytes are appended
        /// to _currentBuffer before any parsing.
        /// </summary>
        public byte[] buffer = new byte[BUFFER_SIZE];

        /// <summary>
        /// Size of each socket read; also the exclusive upper bound of the random suffix picked for
        /// a generated player name, which gives 100 to 999.
        /// </summary>
        public const int BUFFER_SIZE = 1000;

        /// <summary>
        /// Count of valid bytes at the start of _currentBuffer; a partial message stays counted
        /// here until the next read completes it.
        /// </summary>
        private int _currentBufferSize = 0;
        /// <summary>
        /// Accumulation buffer for incoming bytes; it starts at one byte, doubles as needed and is
        /// never shrunk.
        /// </summary>
        private byte[] _currentBuffer = new byte[1];

        /// <summary>
        /// Frames outgoing JSON into the wire format and cuts complete messages out of incoming
        /// bytes; init() is called once in Init.
        /// </summary>
        private JDCStreamReader _streamReader = new JDCStreamReader();

        /// <summary>
        /// Guards _queuedEvents only, which the receive thread and the connect callback write while
        /// the main thread reads.
        /// </summary>
        private object _queueLock = new object();
        /// <summary>
        /// Filled from any thread; emptied under _queueLock by _MoveQueuedEventsToExecuting.
        /// </summary>
        private Queue<MessageData> _queuedEvents = new Queue<MessageData>();
        /// <summary>
        /// Touched only on the main thread inside _ManageEvents, so handlers run without holding
        /// the lock.
        /// </summary>
        private Queue<MessageData> _executingEvents = new Queue<MessageData>();

        /// <summary>
        /// realtimeSinceStartup of the last ping; it starts at 0, so until SetPingTime is called
        /// the watchdog measures from app start.
        /// </summary>
        private float _lastPingTime;

        /// <summary>
        /// Maps a "func" string to its handler; filled by _RegisterReponses, where registering the
        /// same key again replaces the earlier handler.
        /// </summary>
        Dictionary<string, ResponseFunc> _responseMap = new Dictionary<string, ResponseFunc>();
        /// <summary>
        /// Pending reply promises per id; a stack, so a reply resolves the most recent request with
        /// that id. Disconnect clears it, dropping the pending entries without resolving them here.
        /// </summary>
        Dictionary<string, Stack<Deferred>> _responseDefered = new Dictionary<string, Stack<Deferred>>();

        // Thread receive minput
        private Thread _receiveThread;

        //Tcp
        private TcpClient _tcp;

        /// <summary>
        /// Last screen id from the dancer card; _OnSuggestedRoom compares it with the screen id
        /// saved in the player prefs.
        /// </summary>
        private string _screenID = string.Empty;


        /// <summary>
        /// Room being tried by auto-pairing; zeroed when a player join arrives, on a kick or room
        /// close, and on leave.
        /// </summary>
        private long _suggestedRoomID;
        /// <summary>
        /// True from the moment a suggested room is checked until the join succeeds or fails; it
        /// decides which failure path runs and whether an auto-pairing result is reported to
        /// DNAManager.
        /// </summary>
        private bool _tryAutoPair;
        /// <summary>
        /// Set after the first valid hello so _HelloActionsDoneOnce runs once; Disconnect does not
        /// reset it.
        /// </summary>
        private bool _helloDone;

        /// <summary>
        /// Remaining auto-pairing attempts: ManageAutoPairing sets it to 3, each
        /// _CallForAutoPairing uses one, and StopCallingForAutoPairing sets it to 0.
        /// </summary>
        private int _callForAutoPairingCount = 3;
        /// <summary>
        /// Delay in seconds passed to DelayTimeCall before retrying when a suggested-room reply
        /// cannot be parsed.
        /// </summary>
        private int _callingForAutoPairingRetryTime = 3; //3 secondes

        /// <summary>
        /// Gate for auto-pairing; a kick, a room close or leaving a room clears it, and an idle
        /// player join sets it again.
        /// </summary>
        private bool _allowAutoPairing = true;

        /// <summary>
        /// Key under which SendNotifyData writes its type value.
        /// </summary>
        private const string FUNC_TYPE = "type";
        private const string FUNC_CONTENT = "content";

        private const string PREFS_ROOM_NUMBER = "SuggestedRoomNumber";
        private const string PREFS_SCREEN_ID = "SuggestedScreenID";

        /// <summary>
        /// Replaced wholesale by the dancer card's seenPopup map on each getDancerCard reply.
        /// </summary>
        private Dictionary<string, long> _seenPopupList = new Dictionary<string, long>();

        /// <summary>
        /// When true, _ManageDeconnection returns at once, so missing pings trigger neither a
        /// reconnect nor a reboot.
        /// </summary>
        private bool _disablePingTimeCheck;
        public bool DisablePingTimeCheck
        {
            get { return _disablePingTimeCheck; }
            set { _disablePingTimeCheck = value; }
        }

        //CSTS
        private const string CSTS_ID = "YOUR_CSTS_ID";

        #region Instance
        private static ConnectionManager s_instance;

        public static ConnectionManager Instance
        {
            get { return s_instance; }
        }
        #endregion

        public bool AutoPairing
        {
            get { return _allowAutoPairing; }
            set { _allowAutoPairing = value; }
        }

        public bool HelloDone
        {
            get { return _helloDone; }
        }


        /// <summary>
        /// True only when a client exists and its socket reports connected; TcpClient.Connected
        /// reflects the state as of the last socket operation.
        /// </summary>
        public bool Connected
        {
            get { return _tcp != null && _tcp.Connected; }
        }


        /// <summary>
        /// Seconds without a ping before the watchdog disconnects; above 240 seconds it requests a
        /// reboot instead.
        /// </summary>
        public const float maxBackgroundTime = 120f;

        /// <summary>
        /// The stream reader and the handler map must be ready before Connect, because dispatch in
        /// _ManageEvents looks up handlers registered here.
        /// </summary>
        public override void Init()
        {
            if (s_instance != null)
                return; //it already exists
            s_instance = this;
            _streamReader.init();
            _RegisterReponses();
        }

        /// <summary>
        /// Queued events run first, so a ping handled in this call refreshes _lastPingTime before
        /// the watchdog measures the gap.
        /// </summary>
        public override void Run()
        {
            _ManageEvents();
            _ManageDeconnection();
        }

        public override void OnDelete()
        {
            Disconnect();
        }

        /// <summary>
        /// Reuses an existing client and only creates one when none exists. The connect result
        /// arrives on a thread-pool callback; exceptions here are only logged, with no Connected or
        /// Disconnected event.
        /// </summary>
        public void Connect()
        {
            try
            {
                if (_tcp == null)
                {
                    UnityEngine.Debug.Log("ConnectionManager: Create tcp client ...");
                    // The constructor argument comes from a blocking DNS lookup: IPv6 only when
                    // the OS supports it and the host has an IPv6 address, otherwise IPv4.
                    _tcp = new TcpClient(_GetHostFamily(host, ADDRESSFAM.IPv6));
                    // Turns off Nagle batching so each small JSON message is sent without waiting
                    // to fill a segment.
                    _tcp.NoDelay = true;
                }
                UnityEngine.Debug.Log("ConnectionManager: ... and connect");
                _tcp.BeginConnect(host, port, new AsyncCallback(_ConnectCallback), _tcp);
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogError("ConnectionManager: Connect exception : " + e);
            }
        }

        /// <summary>
        /// Order: stop auto-pairing retries, drop the reader reference, close and null the socket,
        /// reset the room number, then clear buffers, queues and pending promises. It sends no
        /// Disconnected event; callers such as _SendMsg and _ManageDeconnection send it themselves.
        /// </summary>
        public void Disconnect()
        {
            StopCallingForAutoPairing();
            if (_receiveThread != null)
            {
                // The reader is not aborted: it ends by itself when its read fails on the closed
                // socket below, or when it finds _tcp nulled, and, no longer the reader, reports
                // no disconnection.
                _receiveThread = null;
            }

            if (_tcp != null)
            {
                _tcp.Close();
                _tcp = null;
            }
            // Clears the joined room so room state reads as unpaired after any disconnect.
            AppCoreDatas.Instance.roomNumber = 0;
            _Clear();
            UnityEngine.Debug.Log("ConnectionManager: Disconnect");
        }

        /// <summary>
        /// Also drops events that are queued but not yet run, so a received message or a disconnect
        /// notice still waiting in the queue is lost.
        /// </summary>
        void _Clear()
        {
            _currentBufferSize = 0;
            _queuedEvents.Clear();
            _executingEvents.Clear();
            _responseDefered.Clear();
        }

        /// <summary>
        /// Runs on a thread-pool thread, so it only queues work. The {"result": bool} event is
        /// queued before EndConnect, so the main thread gets the outcome even if EndConnect throws;
        /// _ManageEvents reads it into ConnectedInfo.
        /// </summary>
        private void _ConnectCallback(IAsyncResult ar)
        {
            TcpClient client = (TcpClient)ar.AsyncState;
            try
            {
                JsonData emitData = new JsonData();
                emitData["result"] = client.Connected;
                _QueueFunctionalEvent(MessageType.CONNECT_HANDLER, emitData.ToJson());

                if (client.Connected)
                {
                    UnityEngine.Debug.Log("ConnectionManager: Connect Success");

                    client.EndConnect(ar);
                    // One reader thread per successful connect; Disconnect later drops this
                    // reference, and the thread ends on its own.
                    _receiveThread = new Thread(() => _ReceiveDataThread());
                    _receiveThread.Start();
                }
                else
                {
                    UnityEngine.Debug.LogError("ConnectionManager: Connect Error");
                    client.EndConnect(ar);
                }
            }
            catch (Exception e)
            {
                UnityEngine.Debug.Log("ConnectionManager: connect callback exception : " + e);
            }
        }

        /// <summary>
        /// Called on the main thread. The message is framed by the stream reader and written with
        /// BeginWrite with no callback, so only exceptions thrown right away are seen here; they
        /// disconnect and raise Disconnected. When there is no live link the message is logged and
        /// dropped.
        /// </summary>
        private void _SendMsg(string rawMessageBody)
        {
            try
            {
                if (_tcp != null && _tcp.Connected)
                {
                    byte[] rawMessage = _streamReader.makeReadableMessage(rawMessageBody);
                    _tcp.GetStream().BeginWrite(rawMessage, 0, rawMessage.Length, null, null);
                }
                else
                {
                    UnityEngine.Debug.LogError("ConnectionManager: send message error: "
                       + (_tcp == null ? "tcp is null" : "not connected"));
                }
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogError("ConnectionManager: send message exception: " + e);
                Disconnect();
                EventManager.Instance.SendEvent(EventSignal.Disconnected, null);
            }
        }

        /// <summary>
        /// Loop: read up to BUFFER_SIZE bytes, append them, cut out every complete message, move
        /// the leftover bytes to the front, then sleep 16 ms. A lost link is queued as
        /// DISCONNECT_FROM_SERVER only while this thread is still the registered reader.
        /// </summary>
        private void _ReceiveDataThread()
        {
            try
            {
                int pos = 0;
                while (true)
                {
                    // Reads through _tcp on every pass; once Disconnect has closed and nulled it,
                    // the read or this access fails and the thread ends.
                    if (_tcp.GetStream().CanRead)
                    {
                        int bufferReadSize = 0;
                        try
                        {
                            bufferReadSize = _tcp.GetStream().Read(buffer, 0, buffer.Length);
                        }
                        catch(Exception)
                        {
                            // After Disconnect nulls _receiveThread or _tcp, a failing read ends
                            // the thread silently instead of reporting a second disconnection.
                            if (_receiveThread == Thread.CurrentThread && _tcp != null && !_tcp.Connected)
                            {
                                _QueueFunctionalEvent(MessageType.DISCONNECT_FROM_SERVER, string.Empty);                            }
                            break;
                        }

                        // A read of 0 bytes means the server closed the link.
                        if (bufferReadSize == 0)
                        {
                            if (_receiveThread == Thread.CurrentThread)
                            {
                                _QueueFunctionalEvent(MessageType.DISCONNECT_FROM_SERVER, string.Empty);
                            }
                            break;
                        }

                        // Parsing restarts at the front, because the previous pass moved its
                        // unparsed tail there.
                        pos = 0;
                        _MergeToCurrentBuffer(buffer, bufferReadSize);
                        // Example: 150 bytes held, the first message is 100 bytes and the second
                        // needs 80: the first is queued, pos becomes 100, the second reports not
                        // reached, and the 50 leftover bytes are moved to the front for the next
                        // read.
                        while (pos < _currentBufferSize)
                        {
                            // don't try to parse if the bufferReadSize is not enough
                            int messageSize = 0;
                            bool messageSizeIsReached = false;
                            // messageSize is the framed length to skip; messageSizeIsReached is
                            // false when the bytes for a whole message have not arrived yet.
                            string msg = _streamReader.messageParse(_currentBuffer, pos, _currentBufferSize, out messageSize, out messageSizeIsReached);
                            if (!messageSizeIsReached)
                            {
                                break;
                            }

                            pos += messageSize;
                            // pos has already moved past it, so a message that parses to empty is
                            // skipped rather than retried.
                            if (msg == string.Empty)
                            {
                                UnityEngine.Debug.LogError(
                                    "ConnectionManager: message error");
                                continue;
                            }
                            // Handed to the main thread, where _ManageEvents finds its handler by
                            // "func".
                            _QueueFunctionalEvent(MessageType.SERVER_MESSAGE, msg);
                        }

                        // Source and destination are the same array; Array.Copy keeps the original
                        // values when ranges overlap, so moving the tail forward is correct.
                        _SetCurrentBuffer(_currentBuffer, pos, _currentBufferSize - pos);
                    }
                    Thread.Sleep(16);
                }
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogError("ConnectionManager: read exception : " + e);
            }
        }

        /// <summary>
        /// Capacity grows by doubling until it reaches _currentBufferSize plus the scratch array's
        /// full length. Example: capacity 1, 0 bytes held, a 1000-byte scratch array: 2, 4 and so
        /// on up to 1024. The whole scratch array is copied, but the size grows only by length, so
        /// bytes past it are overwritten by the next merge.
        /// </summary>
        private void _MergeToCurrentBuffer(byte[] _buffer, int length)
        {
            int newCurrentBufferRequiredSize = _currentBufferSize + _buffer.Length;
            if (_currentBuffer.Length < newCurrentBufferRequiredSize)
            {
                // Growth past one billion bytes is refused: the error is logged and this read's
                // bytes are not appended.
                if(newCurrentBufferRequiredSize > 1000000000)
                {
                    UnityEngine.Debug.LogError("ConnectionManager: buffer size is " + newCurrentBufferRequiredSize + ". That's impossible!");
                    return;
                }

                int newBufferSize = _currentBuffer.Length * 2;
                while (newBufferSize < newCurrentBufferRequiredSize)
                {
                    newBufferSize = newBufferSize * 2;
                }

                byte[] newBuffer = new byte[newBufferSize];
                // Existing bytes keep their offsets in the larger array, so a partial message
                // stays intact.
                _currentBuffer.CopyTo(newBuffer, 0);
                _currentBuffer = newBuffer;

            }
            _buffer.CopyTo(_currentBuffer, _currentBufferSize);
            _currentBufferSize += length;
        }

        /// <summary>
        /// Moves the unparsed remainder to index 0 and makes its length the new valid size; a
        /// length of 0 empties the buffer.
        /// </summary>
        private void _SetCurrentBuffer(byte[] buffer, int startIndex, int length)
        {
            Array.Copy(buffer, startIndex, _currentBuffer, 0, length);
            _currentBufferSize = length;
        }

        /// <summary>
        /// Takes everything queued so far, then runs it in arrival order without holding the lock;
        /// events queued during this pass wait for the next Run.
        /// </summary>
        private void _ManageEvents()
        {
            _MoveQueuedEventsToExecuting();

            while (_executingEvents.Count > 0)
            {
                MessageData msgData = _executingEvents.Dequeue();
                switch (msgData.type)
                {
                    case MessageType.CONNECT_HANDLER:
                        // The payload is the {"result": bool} object built in _ConnectCallback.
                        ConnectedInfo info = JsonUtility.FromJson<ConnectedInfo>(msgData.json);
                        EventManager.Instance.SendEvent(EventSignal.Connected, info);
                        break;

                    case MessageType.SERVER_MESSAGE:
                        // The "func" string is taken by a text scan, not a full parse; the handler
                        // parses the JSON again itself.
                        string func = _GetFuncValue(msgData.json);
                        _HandleResponse(func, msgData.json);
                        break;

                    // Lets code off the main thread send by queueing a message of this type with
                    // _QueueFunctionalEvent; _SendMsg then runs on the main thread.
                    case MessageType.SEND_TO_SEVER:
                        _SendMsg(msgData.json);
                        break;

                    case MessageType.DISCONNECT_FROM_SERVER:
                        UnityEngine.Debug.Log("ConnectionManager: DisConnectFromServer");
                        EventManager.Instance.SendEvent(EventSignal.Disconnected, null);
                        break;
                }
            }
        }

        /// <summary>
        /// Example: last ping at 100 s and now 250 s gives a gap of 150, above 120, so it
        /// disconnects and raises Disconnected; at 400 s the gap of 300 is above 240, so it asks
        /// MasterNetManager for a reboot instead. Both paths reset the timer, so each silence acts
        /// once.
        /// </summary>
        void _ManageDeconnection()
        {
            // Can be received when pause app begin called ( before deconnect )
            if (_tcp == null || !(_tcp.Connected) || _disablePingTimeCheck)
                return;

            float pingTime = UnityEngine.Time.realtimeSinceStartup - _lastPingTime;
            if (pingTime > 240f)
            {
                UnityEngine.Debug.Log("ConnectionManager: No ping since " + pingTime + " secs, we reboot");
                _lastPingTime = UnityEngine.Time.realtimeSinceStartup;
                MasterNetManager.Instance.ManageReboot(MasterNetManager.States.ConnectedGameServer | MasterNetManager.States.SongsCatsJsonDownloaded
                                                       , true);
            }
            else if (pingTime > maxBackgroundTime)
            {
                UnityEngine.Debug.Log("ConnectionManager: No ping since " + pingTime + " secs, we reconnect");
                _lastPingTime = UnityEngine.Time.realtimeSinceStartup;
                Disconnect();
                EventManager.Instance.SendEvent(EventSignal.Disconnected, null);
            }
        }

        /// <summary>
        /// Only on resume: the watchdog runs at once, so a long stay in the background is handled
        /// before the next Run.
        /// </summary>
        public override void OnAppPause(bool pauseStatus)
        {
            if (pauseStatus)
                return;

            _ManageDeconnection();
        }

        /// <summary>
        /// Finds the first "func" key anywhere in the text, skips its 6 characters, and returns the
        /// next quoted string. Example: {"func":"ping","x":1} gives ping. A message without the key
        /// gives an empty string, which no handler is registered for.
        /// </summary>
        private string _GetFuncValue(string json)
        {
            int fdb = json.IndexOf("\"func\"");
            if (fdb != -1)
            {
                fdb += 6;
                int fdl = json.IndexOf("\"", fdb);
                if (fdl != -1)
                {
                    fdl++;
                    int fdb2 = json.IndexOf("\"", fdl);
                    if (fdb2 != -1)
                    {
                        return json.Substring(fdl, fdb2 - fdl);
                    }
                }
            }

            UnityEngine.Debug.LogError("ConnectionManager: json error can't find func value");
            return string.Empty;
        }

        /// <summary>
        /// A func with no registered handler is logged and ignored, so new server messages are
        /// harmless until a handler is added.
        /// </summary>
        private void _HandleResponse(string signal, string json)
        {
            ResponseFunc func;
            if (!_responseMap.TryGetValue(signal, out func))
            {
                UnityEngine.Debug.Log("ConnectionManager: No response function for [" + signal + "]");
                return;
            }
            UnityEngine.Debug.Log("<color=magenta>ConnectionManager: response func " + signal.ToUpper() + "</color>");
            func(json);
        }

        /// <summary>
        /// Can be called from any thread; the lock makes enqueueing safe against the main thread
        /// draining the queue.
        /// </summary>
        public void _QueueFunctionalEvent(MessageType func, string json)
        {
            MessageData data = new MessageData();
            data.type = func;
            data.json = json;
            lock (_queueLock)
            {
                _queuedEvents.Enqueue(data);
            }
        }

        private void _MoveQueuedEventsToExecuting()
        {
            lock (_queueLock)
            {
                while (_queuedEvents.Count > 0)
                {
                    MessageData eventData = _queuedEvents.Dequeue();
                    _executingEvents.Enqueue(eventData);
                }
            }
        }

        /// <summary>
        /// A local-area connection is reported as WiFi; any other reachability value falls to
        /// NotConnected.
        /// </summary>
        public InternetCnnectionType GetInternetConnectionType()
        {
            switch (UnityEngine.Application.internetReachability)
            {
                case UnityEngine.NetworkReachability.NotReachable:
                    {
                        return InternetCnnectionType.NotConnected;
                    }

                case UnityEngine.NetworkReachability.ReachableViaCarrierDataNetwork:
                    {
                        return InternetCnnectionType.MobileDatas;
                    }

                case UnityEngine.NetworkReachability.ReachableViaLocalAreaNetwork:
                    {
                        return InternetCnnectionType.WiFi;
                    }
            }
            return InternetCnnectionType.NotConnected;
        }

        #region autopairing

        /// <summary>
        /// Resets the budget to 3 attempts and sends the first registration; later attempts only
        /// come from the retry in _OnSuggestedRoom when a reply cannot be parsed.
        /// </summary>
        public void ManageAutoPairing()
        {
            if (!_allowAutoPairing)
                return;

            _callForAutoPairingCount = 3;
            _CallForAutoPairing();
        }

        public void StopCallingForAutoPairing()
        {
            _callForAutoPairingCount = 0;
        }

        /// <summary>
        /// Each call uses one attempt; it stops when auto-pairing is off, no attempts remain, or
        /// the device is already paired.
        /// </summary>
        private void _CallForAutoPairing()
        {
            if (!_allowAutoPairing)
                return;

            if (_callForAutoPairingCount == 0)
                return;

            if (AppCoreDatas.Instance.IsPaired)
                return;

            _callForAutoPairingCount--;
            _SendRegisterForAutoPairing();
        }

        #endregion

        #region Utils

        /// <summary>
        /// Resolves the host through blocking DNS and returns the first address of the asked
        /// family. With IPv6 not supported by the OS, an empty host, or no matching address, it
        /// returns IPv4 without checking that an IPv4 address exists.
        /// </summary>
        private AddressFamily _GetHostFamily(String hostName, ADDRESSFAM Addfam)
        {
            if (Addfam == ADDRESSFAM.IPv6 && !Socket.OSSupportsIPv6)
                return AddressFamily.InterNetwork;
            if (string.IsNullOrEmpty(hostName))
                return AddressFamily.InterNetwork;

            IPHostEntry hostInfo = Dns.GetHostEntry(hostName);
            foreach (IPAddress address in hostInfo.AddressList)
            {
                if (Addfam == ADDRESSFAM.IPv4)
                {
                    if (address.AddressFamily == AddressFamily.InterNetwork)
                        return AddressFamily.InterNetwork;
                }
                else if (Addfam == ADDRESSFAM.IPv6)
                {
                    if (address.AddressFamily == AddressFamily.InterNetworkV6)
                        return AddressFamily.InterNetworkV6;
                }
            }
            return AddressFamily.InterNetwork;
        }

        /// <summary>
        /// Example: app version "1.2.3" becomes "123", and "0.0.0" uses the debug constant. The
        /// Contains check is case-sensitive while the replacement ignores case, so a URL holding
        /// the token only in another case comes back unchanged.
        /// </summary>
        public static string ReplaceAppVersionInGameServerURL(string url)
        {
            if (!url.Contains(versionFindAndReplace))
                return url;
            string appVersion = UnityEngine.Application.version;
            string serverVersion = appVersion == "0.0.0" ? _gameServerDebugVersion : appVersion.Replace(".", string.Empty);
            return System.Text.RegularExpressions.Regex.Replace(url, versionFindAndReplace, serverVersion, System.Text.RegularExpressions.RegexOptions.IgnoreCase);
        }

        private Promise<T> _ManagePromiseResponse<T>(FuncID funcId, float timeout = 15f)
        {
            return _ManagePromiseResponse<T>(funcId.ToString(), timeout);
        }

        /// <summary>
        /// Creates the deferred through AppCoreManager with its timeout (15 s by default, 60 s for
        /// purchase validation) and pushes it on the stack for this id, creating the stack on first
        /// use. The reply is handled in a later Run, after this has returned.
        /// </summary>
        private Promise<T> _ManagePromiseResponse<T>(string id, float timeout = 15f)
        {
            Stack<Deferred> defereds;
            Deferred<T> deferred;
            if (!_responseDefered.TryGetValue(id, out defereds))
            {
                defereds = new Stack<Deferred>();
                _responseDefered.Add(id, defereds);
            }
            deferred = AppCoreManager.Instance.CreatePromise<T>(timeout, id);
            defereds.Push(deferred);
            return deferred.Promise;
        }

        private void _ResolvePromiseResponse<T>(FuncID funcId, T param, UnityEngine.Events.UnityAction beforeResolve = null)
        {
            _ResolvePromiseResponse(funcId.ToString(), param, beforeResolve);
        }

        /// <summary>
        /// Pops the newest deferred for the id and removes the key once its stack is empty. A null
        /// param rejects it unless T is NoData; value types such as int are never null, so they
        /// always resolve. A reply with nothing pending does nothing, and beforeResolve is then
        /// never handed on.
        /// </summary>
        private void _ResolvePromiseResponse<T>(string id, T param, UnityEngine.Events.UnityAction beforeResolve = null)
        {
            Stack<Deferred> defereds;
            if (_responseDefered.TryGetValue(id, out defereds))
            {
                var deferred = defereds.Pop();
                if (defereds.Count == 0)
                {
                    _responseDefered.Remove(id);
                }

                if (param == null && typeof(T) != typeof(NoData))
                {
                    AppCoreManager.Instance.RejectPromise(deferred);
                }
                else
                {
                    AppCoreManager.Instance.ResolvePromise<T>(deferred, param, id, beforeResolve);
                }
            }
        }

        /// <summary>
        /// Same pop-and-cleanup as resolve, but always rejects; nothing happens when no request
        /// with this id is pending.
        /// </summary>
        private void _RejectPromiseResponse(FuncID funcId)
        {
            Stack<Deferred> defereds;
            if (_responseDefered.TryGetValue(funcId.ToString(), out defereds))
            {
                var deferred = defereds.Pop();
                if (defereds.Count == 0)
                    _responseDefered.Remove(funcId.ToString());
                AppCoreManager.Instance.RejectPromise(deferred);
            }
        }

        /// <summary>
        /// Both the Apple and Google validation paths key their promise as "googleValidatePurchase"
        /// plus the lower-cased product id, so a reply matches whatever case its product id uses.
        /// Example: "Pack_A" gives googleValidatePurchasepack_a.
        /// </summary>
        private string _GetValidatePurchasePromiseId(string productId)
        {
            string id = FuncID.googleValidatePurchase.ToString();
            return id + productId.ToLower();
        }

        #endregion

        #region Responses

        private void _RegisterResponse(string signal, ResponseFunc func)
        {
            _responseMap[signal] = func;
        }

        /// <summary>
        /// Keys are FuncID names; server messages whose func is not listed here are logged and
        /// ignored by _HandleResponse.
        /// </summary>
        private void _RegisterReponses()
        {
            _RegisterResponse(FuncID.ping.ToString(), _OnResponsePing);
            _RegisterResponse(FuncID.sync.ToString(), _OnResponseSync);
            _RegisterResponse(FuncID.hello.ToString(), _OnResponseHello);
            _RegisterResponse(FuncID.getDancerCard.ToString(), _OnResponceDancerCard);
            _RegisterResponse(FuncID.suggestedRoom.ToString(), _OnSuggestedRoom);
            _RegisterResponse(FuncID.roomController.ToString(), _OnResponseRoomController);
            _RegisterResponse(FuncID.updatePayedForExpiration.ToString(), _OnResponseVIP);
            _RegisterResponse(FuncID.joinRoom.ToString(), _OnReponseJoinRoom);
            _RegisterResponse(FuncID.playerJoined.ToString(), _OnResponsePlayerJoined);
            _RegisterResponse(FuncID.controllerChanged.ToString(), _OnResponseControllerChanged);
            _RegisterResponse(FuncID.otherPlayerJoined.ToString(), _OnResponseOtherPlayerJoined);
            _RegisterResponse(FuncID.roomClosed.ToString(), _OnResponseRoomClosed);
            _RegisterResponse(FuncID.playerKicked.ToString(), _OnResponsePlayerKicked);
            _RegisterResponse(FuncID.otherPlayerKicked.ToString(), _OnResponseOtherPlayerKicked);
            _RegisterResponse(FuncID.otherPlayerLeft.ToString(), _OnResponseOtherPlayerLeft);
            _RegisterResponse(FuncID.navRest.ToString(), _OnResponseNavRest);
            _RegisterResponse(FuncID.coachSelected.ToString(), _OnResponseCoachSelected);
            _RegisterResponse(FuncID.previewVideo.ToString(), _OnPreviewVideo);
            _RegisterResponse(FuncID.favoritesUpdated.ToString(), _OnFavoritesUpdates);
            _RegisterResponse(FuncID.racetrackColorUpdated.ToString(), _OnRaceTrackColorUpdated);
            _RegisterResponse(FuncID.songSelected.ToString(), _OnResponseSongSelected);
            _RegisterResponse(FuncID.countdownStarted.ToString(), _OnResponseCoutdownStart);
            _RegisterResponse(FuncID.songStart.ToString(), _OnResponseSongStart);
            _RegisterResponse(FuncID.tutorialStarted.ToString(), _OnResponseTutorialStarted);
            _RegisterResponse(FuncID.songEnd.ToString(), _OnSongEnd);
            _RegisterResponse(FuncID.songAborted.ToString(), _OnSongAborted);
            _RegisterResponse(FuncID.getSongsPrice.ToString(), _OnGetSongPrice);
            _RegisterResponse(FuncID.getCategories.ToString(), _OnGetCategories);
            _RegisterResponse(FuncID.getPromos.ToString(), _OnGetPromos);
            _RegisterResponse(FuncID.getAllPromos.ToString(), _OnGetAllPromos);
            _RegisterResponse(FuncID.virtualPayPerPlayPurchase.ToString(), _OnVirtualPayPerPlayPurchase);
            _RegisterResponse(FuncID.virtualPurchase.ToString(), _OnVirtualPurchase);
            _RegisterResponse(FuncID.purchaseValid.ToString(), _OnPurchaseValid);
            _RegisterResponse(FuncID.purchaseInvalid.ToString(), _OnPurchaseInvalid);
            _RegisterResponse(FuncID.updateCoinRegenStatus.ToString(), _OnUpdateCoinRegenStatus);
            _RegisterResponse(FuncID.notifyData.ToString(), _OnNotifyData);
            _RegisterResponse(FuncID.registeredDeviceToHouston.ToString(), _OnDeviceRegisteredToHouston);
            _RegisterResponse(FuncID.getInGameMessages.ToString(), _OnIngameMessages);
            _RegisterResponse(FuncID.videoDelay.ToString(), _OnResponseVideoDelay);
            _RegisterResponse(FuncID.bufferStart.ToString(), _OnStallBegin);
            _RegisterResponse(FuncID.bufferEnd.ToString(), _OnStallEnd);
            _RegisterResponse(FuncID.notifyData.ToString(), _OnNotifyData);
            _RegisterResponse(FuncID.clientSyncCompleted.ToString(), _OnResponseSyncCompleted);
            _RegisterResponse(FuncID.songDeselected.ToString(), _OnResponseSongDeSelected);
            _RegisterResponse(FuncID.adStarted.ToString(), _OnResponseAdStarted);
            _RegisterResponse(FuncID.tutorialEnded.ToString(), _OnResponseTutorialEnded);
        }

        /// <summary>
        /// Refreshes the watchdog timer, then answers at once with a pong.
        /// </summary>
        private void _OnResponsePing(string json)
        {
            SetPingTime();
            SendPong();
        }

        public void SetPingTime()
        {
            _lastPingTime = UnityEngine.Time.realtimeSinceStartup;
        }

        /// <summary>
        /// Answers with a sync message echoing the server's "o" value next to the local time.
        /// </summary>
        private void _OnResponseSync(string json)
        {
            Sync sync = JsonUtility.FromJson<Sync>(json);
            SendSyncObject(sync.sync.o);
        }

        /// <summary>
        /// An unparseable hello, or one without a dancer card, rejects the pending hello promise.
        /// Otherwise every update is packed into beforeResolve, which is handed on only when a
        /// hello request is pending; with none, this processing is skipped.
        /// </summary>
        private void _OnResponseHello(string json)
        {
            Hello hello = JsonUtility.FromJson<Hello>(json);
            if (hello == null || hello.dancercard == null)
            {
                UnityEngine.Debug.LogError("ConnectionManager: hello object send by the server is not valid");
                _RejectPromiseResponse(FuncID.hello);
                return;
            }

            UnityEngine.Events.UnityAction beforeResolve = () =>
            {
                MasterNetManager.Instance.StopTimer(FuncID.hello);
                // On a protocol mismatch a blocking popup is shown and the rest of the hello setup
                // is skipped.
                if (!_IsProtocolVersionValid(hello.protocolVersion))
                {
                    return;
                }
                var appCoreDatas = AppCoreDatas.Instance;
                var dancercard = hello.dancercard;

                // The dancer card's own id wins; the hello's top-level id is the fallback when the
                // card id is empty.
                string id = string.IsNullOrEmpty(dancercard._id) ? hello._id : dancercard._id;

                // Example: an empty pName, no first-party user name and a localized default of
                // "Player" give "Player 437", with the number drawn from 100 to 999; a card that
                // already has a name keeps it.
                bool hasToSendDCUpdate = string.IsNullOrEmpty(dancercard.pName);
                int randomNumber = UnityEngine.Random.Range(100, BUFFER_SIZE);
                string playerName = Localization.LocalizationManager.Instance.GetLocalizedString(Localization.LocalizationManager.DC_CREATION_PLAYER_NAME, null);
                string firstPartyUserName = string.IsNullOrEmpty(appCoreDatas.firstPartyUserName) ? playerName + " " + randomNumber : appCoreDatas.firstPartyUserName;
                string pname = hasToSendDCUpdate ? firstPartyUserName : dancercard.pName;

                // if we have updated the playerName, we need to send an update
                string existingPlayerName = appCoreDatas.PlayerName;
                appCoreDatas.SetPlayerInfos(dancercard, id, pname);
                // An update is sent when a name was generated or the name differs from the one
                // stored before SetPlayerInfos.
                bool hasUpdatedPlayerName = hasToSendDCUpdate || (pname != existingPlayerName);
                if (hasUpdatedPlayerName)
                {
                    SendUpdateDancercardObject(DNAManager.PlayerDCAction.AfterHello);
                }

                appCoreDatas.SetHostonTier(hello.tier);
                appCoreDatas.PayedForGame = dancercard.payedForGame;
                // The server time is in milliseconds and is stored in seconds; the local Date is
                // built from the Unix epoch plus those seconds.
                appCoreDatas.ServerTime = hello.serverTime / 1000; // unix timestamp is in millis    

                #region "Date fixed"
                {
                    appCoreDatas.Date = new DateTime(1970, 1, 1, 0, 0, 0, 0).AddSeconds(appCoreDatas.ServerTime).ToLocalTime();
                    AppCoreDatas.Instance.SetExpirationDate(dancercard.expiration ,dancercard.renewalDate);
                    appCoreDatas.IsPlayerVIP = dancercard.isPlayerVip;
                    DNAManager.Instance.SendContextVip(appCoreDatas.Date, appCoreDatas.ExpirationDate, true);

                }
                #endregion

                appCoreDatas.NbAdFreePlay = dancercard.nbAdFreePlay;
                appCoreDatas.NoCoinsInShop = !dancercard.canUseCoins;

                // Requests the full dancer card right after hello; its reply is handled by
                // _OnResponceDancerCard.
                SendDancerCardObject();

                // The one-time setup runs on the first valid hello only, even across reconnects.
                if (!_helloDone)
                    _HelloActionsDoneOnce(hello, id);
                _helloDone = true;
            };
            // The hello promise resolves with the api value from the reply.
            _ResolvePromiseResponse(FuncID.hello, hello.api, beforeResolve);
        }

        /// <summary>
        /// Setup for the first hello: web links, tutorial data, the cast receiver, analytics logins,
        /// the coin regeneration state and the push registration (then the in-game messages).
        /// </summary>
        private void _HelloActionsDoneOnce(Hello hello, string id)
        {
            UIManager uiManager = UIManager.Instance;
            DNAManager dnaManager = DNAManager.Instance;
            AppCoreDatas appCoreDatas = AppCoreDatas.Instance;
            RegenManager regenMgr = RegenManager.Instance;
            Dancercard dancercard = hello.dancercard;

            // Web links are built from the hello routes with the card id and the country.
            _ComputeWebViewLinks(id, hello.routes, dancercard.country);

            uiManager.SetFTUESavedData(hello.dancercard.ftueDatas);
            // A TU6 player detected earlier is marked saved and skips the welcome flow.
            if (appCoreDatas.TU6PlayerDetected)
            {
                uiManager.SaveTU6Player();
                uiManager.SaveFTUEWelcomeDone();
            }
            dnaManager.SendGameConnection(true, dancercard.session);

            ChromecastLauncher.GetInstance().Intialise(hello.chromecastAppID);

            dnaManager.SendGameCs();
            dnaManager.SendPlayerLogin();
            appCoreDatas.ghostOn = dancercard.ghostOn;
            appCoreDatas.inputFirst = dancercard.inputFirst;
            appCoreDatas.CoinRegenValue = dancercard.coinRegen;
            appCoreDatas.regenCoinGained = dancercard.regenCoinsGained;
            appCoreDatas.AutoCompensate = dancercard.autoCompensate;

            // The regen countdown starts from the card's milliseconds until the next regeneration.
            regenMgr.SetCurrentTimeSpan(hello.dancercard.nextRegenInMillisecond);
            // Device registration is triggered here; its reply, handled in
            // _OnDeviceRegisteredToHouston, goes on to request the in-game messages.
            NotificationManager.Instance.RegisterDeviceToHouston();
        }

        /// <summary>
        /// Returns true only on an exact match with the configured protocol version; otherwise it
        /// shows an error popup whose action opens a store page, logs both versions and returns
        /// false.
        /// </summary>
        private bool _IsProtocolVersionValid(int protocolVerion)
        {
            if (protocolVerion == AppCoreDatas.Instance.connectionProtocolVersion)
            {
                return true;
            }
            string displayRestart = Localization.LocalizationManager.Instance.GetLocalizedString(Localization.LocalizationManager.NET_UNABLE_TO_RECONNECT, null);
            string popupTitle = Localization.LocalizationManager.Instance.GetLocalizedString(Localization.LocalizationManager.PP_PROTOCOL_SHOULD_UPDATE, null);
            MetaPopup popup = UIManager.Instance.GetController<MetaPopup>(ControllerViewID.MetaPopup);
            popup.SetErrorPopup(popupTitle, () =>
            {
                UnityEngine.Application.OpenURL("market://details?id=com.valdemex.dance.JustDance");
            }, displayRestart);
            UIManager.Instance.ShowView(popup);
            UnityEngine.Debug.Log("ConnectionManager: connection protocol changed, we are at " + protocolVerion + " and we need to be in " + AppCoreDatas.Instance.connectionProtocolVersion);
            return false;
        }

        /// <summary>
        /// Each route is "id:url", split on the first colon only, so colons inside the URL are
        /// kept. The list starts with routes.Count - 1 null entries. Keyword checks run in order
        /// and fill fixed slots: faq 0, the second keyword check 1, credits 2, legal 3, licenses 4;
        /// the csts route sets CSTS_Url, and any other route is appended. Slots that no route fills
        /// stay null.
        /// </summary>
        private void _ComputeWebViewLinks(string id, System.Collections.Generic.List<string> routes, string countryCode)
        {
            if (routes == null)
            {
                return;
            }
            string operatingSystemLanguage = UnityEngine.Application.systemLanguage.ToString();
            string operatingSystem = UnityEngine.SystemInfo.operatingSystem;

            string deviceModel = UnityEngine.SystemInfo.deviceModel;
            string deviceType = string.Empty;
            string modelName = string.Empty;
            var modelParts = deviceModel.Split(new char[] { ' ' }, 2);
            if (modelParts.Length >= 2)
            {
                deviceType = modelParts[0];
                modelName = modelParts[1];
            }

            int nbRoutes = routes.Count;

            AppCoreDatas appCoreDatas = AppCoreDatas.Instance;
            appCoreDatas.webViewLinks = new List<WebViewType>(new WebViewType[nbRoutes - 1]);

            for (int idx = 0; idx < nbRoutes; idx++)
            {
                var route = routes[idx];
                // A route without a colon is skipped; a non-numeric id before the colon makes
                // int.Parse throw.
                var idxURL = route.Split(new char[] { ':' }, 2);
                if (idxURL.Length != 2)
                    continue;

                Localization.LocalizationManager locaMng = Localization.LocalizationManager.Instance;
                WebViewType webView = new WebViewType();
                int id2 = int.Parse(idxURL[0]);
                webView.urlLocID = id2;
                // The numeric part is a localization id, and its localized string becomes the
                // link's display name.
                webView.urlName = locaMng.GetLocalizedString(id2, null);
                string routeURL = idxURL[1];

                if (routeURL.Contains("legal"))
                {
                    // urlLink starts null, so += just yields the route plus the two-letter
                    // language.
                    webView.urlLink += routeURL + locaMng.TwoLetterLang();
                    appCoreDatas.webViewLinks[3] = webView;
                    continue;
                }

                if (routeURL.Contains("qualtrics"))
                {
                    webView.urlLink = routeURL + id;
                    appCoreDatas.webViewLinks[1] = webView;
                    continue;
                }

                // FAQ
                if (routeURL.Contains("faq"))
                {
                    string langCode = locaMng.ComputeLanguageCode();
                    // For the FAQ link only, the Portuguese code "pt" is sent as "br"; the credits
                    // and licenses links use the computed code unchanged.
                    if (langCode == "pt")
                        langCode = "br";
                    webView.urlLink = routeURL + "?lang=" + langCode + "&dcid=" + id;
                    appCoreDatas.webViewLinks[0] = webView;
                    continue;
                }

                // Credits
                if (routeURL.Contains("credits"))
                {
                    webView.urlLink = routeURL + "?lang=" + locaMng.ComputeLanguageCode() + "&dcid=" + id;
                    appCoreDatas.webViewLinks[2] = webView;
                    continue;
                }

                if (routeURL.Contains("licenses"))
                {
                    webView.urlLink = routeURL + "?lang=" + locaMng.ComputeLanguageCode() + "&dcid=" + id; ;
                    appCoreDatas.webViewLinks[4] = webView;
                    continue;
                }

                if (routeURL.Contains("csts"))
                {
                    appCoreDatas.CSTS_Url = _GenerateCSTSUrl(routeURL);
                }
                else
                {
                    webView.urlLink = routeURL;
                    appCoreDatas.webViewLinks.Add(webView);
                }
            }
        }

        public bool IsElligibleCompensation { get { return _isElligibleCompensation; } }
        private bool _isElligibleCompensation;
        private CompensationInfo _compensationInfo;

        /// <summary>
        /// Stops the getDancerCard timer and deserializes with Newtonsoft, which fills the
        /// seenPopup dictionary. Player info is updated without an id or name, and a non-empty last
        /// screen is saved to the player prefs.
        /// </summary>
        private void _OnResponceDancerCard(string json)
        {
            MasterNetManager.Instance.StopTimer(FuncID.getDancerCard);
            var obj = JsonConvert.DeserializeObject<RootDancercard>(json);
            Dancercard card = obj.dancercard;

            AppCoreDatas.Instance.SetPlayerInfos(card, null, null);

            _seenPopupList = obj.dancercard.seenPopup;

            _compensationInfo = obj.compensationInfo;
            HandleCompensationPopup();

            if (!string.IsNullOrEmpty(card.lastScreen))
            {
                _screenID = card.lastScreen;
                DatasManager.Instance.playerSaveJson.prefsScreenID = _screenID;
                DatasManager.Instance.SavePlayerInfo();
            }
        }

        public void HandleCompensationPopup(bool delayDisplay = false)
        {
        }

        /// <summary>
        /// True when any of the four compensation counters is non-zero.
        /// </summary>
        private bool _CheckIfElligibleCompensationInfo(CompensationInfo compensationInfo)
        {
            return compensationInfo.avatarsUnlocked != 0
                || compensationInfo.purchasedJD16Bundle != 0
                || compensationInfo.songsLevel5orAbove != 0
                || compensationInfo.songsUnlocked != 0;
        }

        private void _SeenCompensationPopup(CompensationInfo compensationInfo, bool delayDisplay)
        {
        }
 
        /// <summary>
        /// A reply that cannot be parsed schedules another attempt after the retry delay, using up
        /// one of the attempts. Room 0 means no suggestion. A suggestion is followed only when it
        /// equals the last saved room or the current screen id equals the saved one; it then checks
        /// that room with _tryAutoPair set.
        /// </summary>
        private void _OnSuggestedRoom(string json)
        {
            SuggestedRoom suggrestedRoom = JsonUtility.FromJson<SuggestedRoom>(json);
            if (suggrestedRoom == null)
            {
                UIManager.Instance.DelayTimeCall(_callingForAutoPairingRetryTime, () =>
                   {
                       _CallForAutoPairing();
                   });
                return;
            }

            DatasManager datas = DatasManager.Instance;
            long roomNumber = datas.playerSaveJson.lastRoomNumber;
            string sceen = datas.playerSaveJson.prefsScreenID;
            if (suggrestedRoom.room != 0)
            {
                if (roomNumber == suggrestedRoom.room || _screenID == sceen)
                {
                    UnityEngine.Debug.Log("ConnectionManager: Try to auto pair on room " + suggrestedRoom.room + " with screenId " + _screenID);
                    _suggestedRoomID = suggrestedRoom.room;
                    _tryAutoPair = true;
                    SendCheckRoomController(suggrestedRoom.room);
                }
            }
        }

        /// <summary>
        /// The new color is stored before the converted Color32 is broadcast.
        /// </summary>
        private void _OnRaceTrackColorUpdated(string json)
        {
            RacetrackColorUpdated msgdata = JsonUtility.FromJson<RacetrackColorUpdated>(json);
            AppCoreDatas.Instance.PlayerColor = msgdata.color;
            UnityEngine.Color32 newColor = UIManager.Instance.ConvertArrayToColor();
            EventManager.Instance.SendEvent(EventSignal.RacetrackColorUpdated, newColor);
        }

        /// <summary>
        /// Second step of joining: checkRoomController, then this reply, then joinRoom, then
        /// playerJoined. On error it reports a failed auto-pair, resets the room, stops the join
        /// timer and raises RoomWrong; on success it saves the pending room as the last room and
        /// sends joinRoom for it.
        /// </summary>
        private void _OnResponseRoomController(string json)
        {
            RoomController roomController = JsonUtility.FromJson<RoomController>(json);
            var pendingRoomNumber = AppCoreDatas.Instance.PendingRoomNumber;

            if (!string.IsNullOrEmpty(roomController.err))
            {
                if (_tryAutoPair)
                {
                    _tryAutoPair = false;
                    DNAManager.Instance.roomIDEntry = DNAManager.RoomIDEntry.AutoPairing;
                    DNAManager.Instance.SendGameRoomJoined(false, DNAManager.JoinRoomFail.AutoPairingBadRoomNbr);
                }

                AppCoreDatas.Instance.roomNumber = 0;
                MasterNetManager.Instance.StopTimer(FuncID.joinRoom);
                EventManager.Instance.SendEvent(EventSignal.RoomWrong, null);
            }
            else
            {
                DatasManager datas = DatasManager.Instance;
                UnityEngine.Debug.Log("Chromecast CastDefaultUI Auto Room No : _OnResponseRoomController " + pendingRoomNumber);
                datas.playerSaveJson.lastRoomNumber = pendingRoomNumber;
                datas.SavePlayerInfo();
                SendJoinObject(pendingRoomNumber);
            }
        }

        /// <summary>
        /// Only errors are handled here; a successful join arrives as playerJoined. A failed
        /// auto-pair is reported to analytics without RoomWrong, while a manual join raises
        /// RoomWrong.
        /// </summary>
        private void _OnReponseJoinRoom(string json)
        {
            RoomController roomController = JsonUtility.FromJson<RoomController>(json);
            long pendingRoomNumber = AppCoreDatas.Instance.PendingRoomNumber;
            if (!string.IsNullOrEmpty(roomController.err))
            {
                AppCoreDatas.Instance.roomNumber = 0;
                MasterNetManager.Instance.StopTimer(FuncID.joinRoom);
                if (_tryAutoPair)
                {
                    _tryAutoPair = false;
                    DNAManager.Instance.roomIDEntry = DNAManager.RoomIDEntry.AutoPairing;
                    DNAManager.Instance.SendGameRoomJoined(false, DNAManager.JoinRoomFail.AutoPairingBadRoomNbr);
                }
                else
                {
                    EventManager.Instance.SendEvent(EventSignal.RoomWrong, null);
                }
            }
        }

        /// <summary>
        /// Stops the join timer, stores room and device data, and always raises RoomJoined. The
        /// flat controller fields are rebuilt into a ControllerChange so SetMasterInfos can take
        /// them.
        /// </summary>
        private void _OnResponsePlayerJoined(string json)
        {
            MasterNetManager.Instance.StopTimer(FuncID.joinRoom);
            PlayerJoined player = JsonUtility.FromJson<PlayerJoined>(json);
            AppCoreDatas appCoreDatas = AppCoreDatas.Instance;

            appCoreDatas.roomNumber = player.roomID;
            appCoreDatas.devicePaired = player.secondScreenInfo.os.name;

            EventManager.Instance.SendEvent(EventSignal.RoomJoined, null);

            ControllerChange change = new ControllerChange();
            change.isController = player.isController;

            NewController newController = new NewController();
            newController.name = player.controllerName;
            newController.avatar = player.controllerAvatar;
            newController.country = player.controllerCountry;
            newController.globalLevel = player.controllerGlobalLevel;
            change.newController = newController;

            appCoreDatas.NbPlayerMap = player.numberOfPlayersInRoom;

            appCoreDatas.SetMasterInfos(change);

            appCoreDatas.IsRoomVIP = player.isRoomVip;
            appCoreDatas.IsPlayerVIP = player.isPlayerVip;

            DNAManager.Instance.secondScreen =
                "OS : " + player.secondScreenInfo.os.name +
                " Device Model : " + player.secondScreenInfo.device.model +
                " Browser name :  " + player.secondScreenInfo.browser.name;

            // Any auto-pair attempt is over once a join arrives.
            _suggestedRoomID = 0;

            // PlayerJoined is raised, and auto-pairing allowed again, only when no song, ad or
            // tutorial is running in the room.
            if (!player.inProgress && !player.isPlayingAd && !player.isPlayingTutorial)
            {
                if (player.isController)
                {
                    EventManager.Instance.SendEvent(EventSignal.PlayerJoined, player);
                    _allowAutoPairing = true;
                }
                else
                {
                    EventManager.Instance.SendEvent(EventSignal.PlayerJoined, player);
                    _allowAutoPairing = true;
                }
            }
            // A join started by auto-pairing is reported as a success after the join state is
            // stored.
            if (_tryAutoPair)
            {
                _tryAutoPair = false;
                DNAManager.Instance.roomIDEntry = DNAManager.RoomIDEntry.AutoPairing;
                DNAManager.Instance.SendGameRoomJoined(true, DNAManager.JoinRoomFail.NONE);
                EventManager.Instance.SendEvent(EventSignal.AutoParingSuccess, null);
            }
        }

        /// <summary>
        /// Replaces the stored controller info, then broadcasts the same object.
        /// </summary>
        private void _OnResponseControllerChanged(string json)
        {
            ControllerChange change = JsonUtility.FromJson<ControllerChange>(json);
            AppCoreDatas.Instance.SetMasterInfos(change);

            EventManager.Instance.SendEvent(EventSignal.MasterChanged, change);
        }

        /// <summary>
        /// The player count is adjusted locally, and the room VIP flag is taken from the message.
        /// </summary>
        private void _OnResponseOtherPlayerJoined(string json)
        {
            AppCoreDatas.Instance.NbPlayerMap++;
            _OtherPlayerRoomVIPHandling(json);
        }

        private void _OnResponseOtherPlayerKicked(string json)
        {
            AppCoreDatas.Instance.NbPlayerMap--;
            _OtherPlayerRoomVIPHandling(json);
        }

        private void _OnResponseOtherPlayerLeft(string json)
        {
            AppCoreDatas.Instance.NbPlayerMap--;
            _OtherPlayerRoomVIPHandling(json);
        }

        /// <summary>
        /// Only isRoomVip is read from the other player's message.
        /// </summary>
        private void _OtherPlayerRoomVIPHandling(string json)
        {
            OtherPlayer player = JsonUtility.FromJson<OtherPlayer>(json);
            AppCoreDatas.Instance.IsRoomVIP = player.isRoomVip;
        }

        private void _OnResponseRoomClosed(string json)
        {
            _PlayerKicked(true);
        }

        private void _OnResponsePlayerKicked(string json)
        {
            _PlayerKicked(false);
        }

        /// <summary>
        /// Shared by room closed and player kicked. It clears the saved room and screen id so
        /// auto-pairing will not aim at that room again, turns auto-pairing off, then sends
        /// PlayerKicked and DisconnectChromecast with the same info.
        /// </summary>
        void _PlayerKicked(bool roomClosed)
        {
            DNAManager.Instance.SendLevelRoomKick();

            PlayerKicked kickinfo = new PlayerKicked();

            AppCoreDatas appCoreDatas = AppCoreDatas.Instance;

            kickinfo.roomClosed = roomClosed;
            kickinfo.isPlayerVip = appCoreDatas.IsPlayerVIP;
            kickinfo.isRoomVip = appCoreDatas.IsRoomVIP;

            _suggestedRoomID = 0;
            appCoreDatas.roomNumber = 0;

            DatasManager datas = DatasManager.Instance;
            datas.playerSaveJson.lastRoomNumber = 0;
            datas.playerSaveJson.prefsScreenID = string.Empty;
            datas.SavePlayerInfo();

            _allowAutoPairing = false;
            EventManager.Instance.SendEvent(EventSignal.PlayerKicked, kickinfo);
            EventManager.Instance.SendEvent(EventSignal.DisconnectChromecast, kickinfo);
        }

        private void _OnResponseNavRest(string json)
        {
            NavRest navRest = JsonUtility.FromJson<NavRest>(json);
            EventManager.Instance.SendEvent(EventSignal.SongNavRest, new SongClickedData(navRest.category, navRest.song));
        }

        private void _OnResponseCoachSelected(string json)
        {
            CoachSelected coach = JsonUtility.FromJson<CoachSelected>(json);
            GameManager.Instance.coachIndex = coach.coach;
        }

        /// <summary>
        /// Previews for any song other than the current one are ignored.
        /// </summary>
        private void _OnPreviewVideo(string json)
        {
            PreviewVideo preview = JsonUtility.FromJson<PreviewVideo>(json);
            if (preview.song != GameManager.Instance.CurrentSongID)
            {
                UnityEngine.Debug.Log("Song video asked not the same as current song");
                return;
            }

            UnityEngine.Debug.Log("Url previewVideo url : " + preview.url);
            UnityEngine.Debug.Log("songID : " + preview.song);
            UnityEngine.Debug.Log("cookie : <hidden>");
            EventManager.Instance.SendEvent(EventSignal.VideoPreviewPlay, preview);
        }

        private void _OnFavoritesUpdates(string json)
        {
            string data = JsonUtility.FromJson<System.String>(json);
        }

        /// <summary>
        /// The current song id is set before ShowLobby, so listeners can read it.
        /// </summary>
        private void _OnResponseSongSelected(string json)
        {
            SongSelected song = JsonUtility.FromJson<SongSelected>(json);
            GameManager.Instance.SetCurrentSongID(song.song);
            EventManager.Instance.SendEvent(EventSignal.ShowLobby, song);
        }

        private void _OnResponseSongDeSelected(string json)
        {
            EventManager.Instance.SendEvent(EventSignal.UnShowLobby, null);
        }

        /// <summary>
        /// Tutorial start, tutorial end and countdown start all raise MapIsLoading.
        /// </summary>
        private void _OnResponseTutorialStarted(string json)
        {
            EventManager.Instance.SendEvent(EventSignal.MapIsLoading, null);
        }

        private void _OnResponseTutorialEnded(string json)
        {
            EventManager.Instance.SendEvent(EventSignal.MapIsLoading, null);
        }

        private void _OnResponseCoutdownStart(string json)
        {
            EventManager.Instance.SendEvent(EventSignal.MapIsLoading, null);
        }

        void _OnResponseSongStart(string json)
        {

            // The start data is stored on AppCoreDatas and also sent with the event.
            SongStart songStart = JsonUtility.FromJson<SongStart>(json);
            AppCoreDatas.Instance.SongStartValue = songStart;
            EventManager.Instance.SendEvent(EventSignal.SongStart, songStart);
        }

        /// <summary>
        /// Stores level, rank, player count and max level from the XP details, saves the scaled
        /// score for the current song under the reply's score index, then raises SongEnd.
        /// </summary>
        void _OnSongEnd(string json)
        {

            SongEnd endInfo = JsonUtility.FromJson<SongEnd>(json);
            AppCoreDatas appCoreDatas = AppCoreDatas.Instance;

            // The song name comes from the locally stored current song, not from the reply.
            string songName = SongData.Instance.GetSong(GameManager.Instance.CurrentSongID).name;

            int score = endInfo.xpDetails.panels.score.scaledScore;

            appCoreDatas.PlayerLevel = endInfo.xpDetails.globalLevel;
            appCoreDatas.PlayerRank = endInfo.xpDetails.panels.score.rank;
            appCoreDatas.NbPlayerMap = endInfo.xpDetails.panels.score.nbPlayers;
            appCoreDatas.maxLevel = endInfo.xpDetails.maxLevel;

            GameManager.Instance.ScoreFromServer = score;

            LastDancePlayerData.Instance.SaveScoreAtEndSong(0, endInfo.scoreIndex, songName, score);

            EventManager.Instance.SendEvent(EventSignal.SongEnd, endInfo);
        }

        void _OnSongAborted(string json)
        {
            EventManager.Instance.SendEvent(EventSignal.SongAborted, null);
        }

        /// <summary>
        /// T is int, which is never null, so this promise always resolves.
        /// </summary>
        void _OnGetSongPrice(string json)
        {
            SongsPrice songsPrice = JsonUtility.FromJson<SongsPrice>(json);
            _ResolvePromiseResponse<int>(FuncID.getSongsPrice, songsPrice.songsPrice);
        }


        void _OnResponseVIP(string json)
        {
        }

        /// <summary>
        /// Wraps the raw reply in an object under rootCategories, because JsonUtility cannot read a
        /// top-level array. Example: a reply of [a,b] becomes {"rootCategories":[a,b]}.
        /// </summary>
        void _OnGetCategories(string json)
        {
            string rootJson = "{\"rootCategories\":" + json + "}";
            RootSongCategories songCategories = JsonUtility.FromJson<RootSongCategories>(rootJson);
            _ResolvePromiseResponse<RootSongCategories>(FuncID.getCategories, songCategories);
        }

        void _OnGetPromos(string json)
        {
            Promo promos = JsonUtility.FromJson<Promo>(json);
            _ResolvePromiseResponse<Promo>(FuncID.getPromos, promos);
        }

        void _OnGetAllPromos(string json)
        {
            Promos promos = JsonUtility.FromJson<Promos>(json);
            _ResolvePromiseResponse<Promos>(FuncID.getAllPromos, promos);
        }


        //Virtual payments
        void _OnVirtualPayPerPlayPurchase(string json)
        {
            // No promise here; the result reaches listeners through WalletChange, with
            // purchaseValid true when err is empty. A success also logs the song price as a
            // negative coin change, stores the new balance and asks for a coin-regen refresh.
            MasterNetManager.Instance.StopTimer(FuncID.virtualPayPerPlayPurchase);
            VirtualPurchase virtualPurchase = JsonUtility.FromJson<VirtualPurchase>(json);
            bool purchaseValid = string.IsNullOrEmpty(virtualPurchase.err);
            virtualPurchase.purchaseValid = purchaseValid;
            if (purchaseValid)
            {
                string songId = GameManager.Instance.CurrentSongID;
                DNAManager.Instance.SendStoreCoinsChange(-SongData.Instance.Price, DNAManager.StoreCoinsAction.SongPurchase, songId);
                AppCoreDatas.Instance.Coins = virtualPurchase.balance;
                EventManager.Instance.SendEvent(EventSignal.WalletChange, virtualPurchase);
                SendUpdateCoinRegenStatus();
            }
            else
            {
                EventManager.Instance.SendEvent(EventSignal.WalletChange, virtualPurchase);
            }
        }

        void _OnVirtualPurchase(string json)
        {
            // The buy state is resolved even on failure, with success false; being non-null, it is
            // never rejected. Wallet updates run only in beforeResolve, with the timer stop.
            VirtualPurchase virtualPurchase = JsonUtility.FromJson<VirtualPurchase>(json);
            bool purchaseValid = string.IsNullOrEmpty(virtualPurchase.err);
            virtualPurchase.purchaseValid = purchaseValid;
            IAPManager.BuyState buyState = new IAPManager.BuyState();
            if (purchaseValid)
            {
                buyState.success = true;
                buyState.virtualPurchase = virtualPurchase;
            }
            else
            {
                buyState.success = false;
            }

            UnityEngine.Events.UnityAction beforeResolve = () =>
            {
                MasterNetManager.Instance.StopTimer(FuncID.virtualPurchase);
                
                if (purchaseValid)
                {
                    int oldCoins = AppCoreDatas.Instance.Coins;
                    AppCoreDatas.Instance.Coins = virtualPurchase.balance;
                    EventManager.Instance.SendEvent(EventSignal.UpdateWallet, new MonetizationView.CoinsAnimValues(oldCoins, virtualPurchase.balance, 0f));
                    EventManager.Instance.SendEvent(EventSignal.WalletChange, virtualPurchase);
                    SendUpdateCoinRegenStatus();
                }
            };

            _ResolvePromiseResponse<IAPManager.BuyState>(FuncID.virtualPurchase, buyState, beforeResolve);
        }

        /// <summary>
        /// The promise key comes from the reply's product id. Balance, paying-session flag and VIP
        /// expiry are applied in beforeResolve; coin change events fire only when the balance
        /// actually changed.
        /// </summary>
        private void _OnPurchaseValid(string json)
        {
            PurchaseValid purchaseValid = JsonUtility.FromJson<PurchaseValid>(json);

            UnityEngine.Events.UnityAction beforeResolve = () =>
            {
                MasterNetManager.Instance.StopTimer(_PlatformTypeEvent());
                var appCoreDatas = AppCoreDatas.Instance;

                int oldCoins = appCoreDatas.Coins;
                appCoreDatas.Coins = purchaseValid.balance;

                #region "For Segment purpose - Vip Display"
                FirstPartyManager.Instance.IsPayingSession = 1;
                #endregion

                if (oldCoins != purchaseValid.balance)
                {
                    UIManager.Instance.SendCoinChangeEvents(oldCoins, appCoreDatas.Coins);
                }

                // VIP status comes from SetExpirationDate's result, so an expired date clears VIP
                // even on a valid purchase.
                appCoreDatas.IsPlayerVIP = appCoreDatas.SetExpirationDate(purchaseValid.expiration, purchaseValid.renewalDate);
                
             
                UnityEngine.Debug.Log("ConnectionManager (IAPManager): the player VIP Sub is valid " + (appCoreDatas.IsPlayerVIP ? "the DATE is VALID" : " but the DATE is EXPIRED")); 
                               
                SendUpdateCoinRegenStatus();
            };

            IAPManager.PurchaseState purchaseState = new IAPManager.PurchaseState()
            {
                success = true,
                product = purchaseValid.product,
                status = IAPManager.GetPurchaseStatus(purchaseValid.status)
            };

            string promiseId = _GetValidatePurchasePromiseId(purchaseValid.product);
            _ResolvePromiseResponse<IAPManager.PurchaseState>(promiseId, purchaseState, beforeResolve);
        }

        /// <summary>
        /// Stops the validation timer at once and resolves the same product key with success false;
        /// err is only logged.
        /// </summary>
        private void _OnPurchaseInvalid(string json)
        {
            MasterNetManager.Instance.StopTimer(_PlatformTypeEvent());
            PurchaseInvalid purchaseInvalid = JsonUtility.FromJson<PurchaseInvalid>(json);

            if (!string.IsNullOrEmpty(purchaseInvalid.err))
            {
                UnityEngine.Debug.LogError("ConnectionManager: Invalid purchase error: " + purchaseInvalid.err);
            }

            IAPManager.PurchaseState purchaseState = new IAPManager.PurchaseState()
            {
                success = false,
                product = purchaseInvalid.product,
                status = IAPManager.GetPurchaseStatus(purchaseInvalid.status)
            };

            string promiseId = _GetValidatePurchasePromiseId(purchaseInvalid.product);
            _ResolvePromiseResponse<IAPManager.PurchaseState>(promiseId, purchaseState);
        }

        /// <summary>
        /// Always returns googleValidatePurchase; both validation handlers stop the timer under
        /// this id.
        /// </summary>
        private FuncID _PlatformTypeEvent()
        {
            return FuncID.googleValidatePurchase;
        }

        /// <summary>
        /// The old balance is read before the wallet is replaced. Example: 40 before and 55 after
        /// with updated set: the wallet animates from 40 to 55 and analytics gets 40 - 55 = -15.
        /// CoinsRegenerated is raised whenever updated is set, even when the balance did not grow.
        /// </summary>
        private void _OnUpdateCoinRegenStatus(string json)
        {
            CoinRegen coinRegen = JsonUtility.FromJson<CoinRegen>(json);
            UnityEngine.Debug.Log("ConnectionManager : Regen coin offered : " + coinRegen.wallet.offeredBalance + " Purchased : " + coinRegen.wallet.purchasedBalance);
            int balanceValue = AppCoreDatas.Instance.PlayerWallet.balance;
            AppCoreDatas.Instance.PlayerWallet = coinRegen.wallet;
            RegenManager.Instance.SetCurrentTimeSpan(coinRegen.nextRegenInMillisecond);
            if (coinRegen.updated)
            {   // SEND DNA REAL REGEN
                if (balanceValue < coinRegen.wallet.balance)
                {
                    EventManager.Instance.SendEvent(EventSignal.UpdateWallet, new MonetizationView.CoinsAnimValues(balanceValue, coinRegen.wallet.balance, 0f));
                    DNAManager.Instance.SendStoreCoinsChange(balanceValue - coinRegen.wallet.balance, DNAManager.StoreCoinsAction.CoinRegeneration, string.Empty);
                }
                EventManager.Instance.SendEvent(EventSignal.CoinsRegenerated, null);
            }
        }

        void _OnResponseVideoDelay(string json)
        {
            VideoDelay delayvideo = JsonUtility.FromJson<VideoDelay>(json);
            // The reported delay is handed to GameManager to shift the game start time.
            GameManager.Instance.AdjustGameStartTime(delayvideo.delay);
        }
        void _OnStallBegin(string json)
        {
            GameManager.Instance.isStalling = true;
        }
        void _OnStallEnd(string json)
        {
            GameManager.Instance.isStalling = false;
        }
        /// <summary>
        /// Stops the registration timer and resolves the NoData promise with null, which is allowed
        /// for NoData, then requests the in-game popup messages.
        /// </summary>
        void _OnDeviceRegisteredToHouston(string json)
        {
            MasterNetManager.Instance.StopTimer(FuncID.registerDeviceToHouston);
            _ResolvePromiseResponse<NoData>(FuncID.registerDeviceToHouston, null);
            SendIngameMessages();
        }

        void _OnResponseSyncCompleted(string json)
        {

        }

        void _OnResponseAdStarted(string json)
        {
        }

        void _OnNotifyData(string json)
        {
            UnityEngine.Debug.Log("NOTIFY DATA MAX GOLD MOVE");

        }

        #region CSTS

        /// <summary>
        /// Reads OS version, firmware version, API level, device and model through Android Java
        /// classes. It escapes them into a single device parameter and builds the query with the
        /// id, platform, language, country, player id and fixed flags; only the device value is
        /// URL-escaped.
        /// </summary>
        private string _GenerateCSTSUrl(string url)
        {
            StringBuilder device = new StringBuilder(string.Empty);
            string platform = string.Empty;
            string uid = AppCoreDatas.Instance.PlayerID;
            string language = Localization.LocalizationManager.Instance.TwoLetterLang();
            string country = AppCoreDatas.Instance.CountryCode;

            AndroidJavaClass build = new AndroidJavaClass("android.os.Build");
            AndroidJavaClass versions = new AndroidJavaClass("android.os.Build$VERSION");
            AndroidJavaClass system = new AndroidJavaClass("java.lang.System");

            string osVersion = system.CallStatic<string>("getProperty", "os.version");  // OS version
            string releaseVersion = versions.GetStatic<string>("INCREMENTAL");          // Firmware Version
            int sdkNumber = versions.GetStatic<int>("SDK_INT");                         // API Level
            string deviceName = build.GetStatic<string>("DEVICE");                         // Device
            string model = build.GetStatic<string>("MODEL");                            // Model

            device.Append(WWW.EscapeURL(String.Format("android version:{0}({1});android API Level:{2};device:{3};model:{4}", osVersion, releaseVersion, sdkNumber, deviceName, model)));
            platform = "android";
            UnityEngine.Debug.Log("ConnectionManager CSTS cstsuid = " + CSTS_ID);
            UnityEngine.Debug.Log("ConnectionManager CSTS platform = " + platform);
            UnityEngine.Debug.Log("ConnectionManager CSTS language = " + language);
            UnityEngine.Debug.Log("ConnectionManager CSTS country = " + country);
            UnityEngine.Debug.Log("ConnectionManager CSTS igpid = " + uid);
            UnityEngine.Debug.Log("ConnectionManager CSTS device = " + device.ToString());

            string URL = url + "/?cstsuid=" + CSTS_ID + "&platform=" + platform + "&language=" + language + "&country=" + country + "&iap=false&igpid=" + uid + "&device=" + device.ToString() + "&exitbtn=false";
            UnityEngine.Debug.Log("ConnectionManager: hello url -> " + URL);
            return URL;
        }

        #endregion

        void _OnIngameMessages(string json)
        {
            // Newtonsoft is used here rather than JsonUtility, and the parsed messages go to
            // DynamicPopUpManager for sorting.
            var iMessages = Newtonsoft.Json.JsonConvert.DeserializeObject<IngameMessages>(json);
            DynamicPopUpManager.Instance.SortMessages(iMessages);
        }

        #endregion

        #region Sends

        /// <summary>
        /// Sent straight away from the ping handler, not through the queue.
        /// </summary>
        public void SendPong()
        {
            JsonData data = new JsonData();
            data[FuncID.func.ToString()] = FuncID.pong.ToString();
            _SendMsg(data.ToJson());
        }

        //Ping
        public void SendSyncObject(long serverTime)
        {
            // r and t both carry the local time at sending, d is 0, and o echoes the server value
            // from the sync request.
            long time = BasicFunc.getCurrentTime();
            JsonData data = new JsonData();
            data[FuncID.func.ToString()] = FuncID.sync.ToString();
            data["r"] = time;
            data["t"] = time;
            data["d"] = 0;
            data["o"] = serverTime;
            _SendMsg(data.ToJson());
        }

        public void SendKeepAliveObject()
        {
            JsonData data = new JsonData();
            data[FuncID.func.ToString()] = FuncID.keepalive.ToString();
            _SendMsg(data.ToJson());
        }

        /// <summary>
        /// Sends hello, starts its timer, then registers the promise that _OnResponseHello
        /// resolves. A population JSON string is embedded and its first population name stored for
        /// A/B testing.
        /// </summary>
        public Promise<string> SendHelloObject(string playerID, string firstPartyId, string populationJson = null)
        {
            JsonData data = new JsonData();
            string platform = string.Empty;
            platform = "android";
            data[FuncID.func.ToString()] = FuncID.hello.ToString();
            data["text"] = playerID;
            data["platform"] = platform;
            data["lang"] = Localization.LocalizationManager.Instance.ComputeLanguageCode();
            data["protocolVersion"] = AppCoreDatas.Instance.connectionProtocolVersion;
            data["firstPartyId"] = firstPartyId;
            data["tu"] = 7;
            bool hasPopulation = !string.IsNullOrEmpty(populationJson);
            if (hasPopulation)
            {
                data["population"] = populationJson;

                // Get ID from Population
                Population pop = JsonUtility.FromJson<Population>(populationJson);
                if (pop != null && pop.populations != null && pop.populations.Count > 0)
                {
                    Populations new_pop = pop.populations[0];
                    if (new_pop != null)
                    {
                        UnityEngine.Debug.Log("Population ID is : " + new_pop.name);
                        AppCoreDatas.Instance.ABTestingPop = new_pop.name;
                    }
                }
            }

            // LitJson writes population as an escaped string such as "{\"populations\":[...]}";
            // stripping backslashes and the quotes around braces turns it into a nested object.
            // This also removes backslashes anywhere else in the message.
            string json = data.ToJson();
            if (hasPopulation)
            {
                json = json.Replace("\\", string.Empty);
                json = json.Replace("\"{", "{");
                json = json.Replace("}\"", "}");
            }

            _SendMsg(json);
            MasterNetManager.Instance.RegisterTimer(FuncID.hello);

            return _ManagePromiseResponse<string>(FuncID.hello);
        }

        /// <summary>
        /// The getDancerCard timer started here is stopped by _OnResponceDancerCard.
        /// </summary>
        public void SendDancerCardObject()
        {
            JsonData data = new JsonData();
            data[FuncID.func.ToString()] = FuncID.getDancerCard.ToString();
            _SendMsg(data.ToJson());
            MasterNetManager.Instance.RegisterTimer(FuncID.getDancerCard);
        }

        /// <summary>
        /// Sends avatar, name and flag, with a null name sent as empty, and logs the action to
        /// analytics. It starts the getDancerCard timer, the one _OnResponceDancerCard stops.
        /// </summary>
        public void SendUpdateDancercardObject(DNAManager.PlayerDCAction action)
        {
            JsonData data = new JsonData();
            data[FuncID.func.ToString()] = FuncID.updateDancercard.ToString();
            data["avatar"] = Convert.ToString(AppCoreDatas.Instance.AvatarID);
            data["pName"] = AppCoreDatas.Instance.PlayerName == null ? string.Empty : AppCoreDatas.Instance.PlayerName;
            data["country"] = AppCoreDatas.Instance.FlagID;
            DNAManager.Instance.SendPlayerDancerCard(action);
            _SendMsg(data.ToJson());
            MasterNetManager.Instance.RegisterTimer(FuncID.getDancerCard);
        }

        /// <summary>
        /// Same as the dancer card update but carries FTUE data instead of the country.
        /// </summary>
        public void SendUpdateDancercardFTUEData(string ftueDatas)
        {
            JsonData data = new JsonData();
            data[FuncID.func.ToString()] = FuncID.updateDancercard.ToString();
            data["avatar"] = Convert.ToString(AppCoreDatas.Instance.AvatarID);
            data["pName"] = AppCoreDatas.Instance.PlayerName == null ? string.Empty : AppCoreDatas.Instance.PlayerName;
            data["ftueDatas"] = ftueDatas;
            DNAManager.Instance.SendPlayerDancerCard(DNAManager.PlayerDCAction.UpdateFTUE);
            _SendMsg(data.ToJson());
            MasterNetManager.Instance.RegisterTimer(FuncID.getDancerCard);
        }

        public void SendPopupDisplayOnClient(SeenPopupID popupIDName)
        {
            JsonData data = new JsonData();
            data[FuncID.func.ToString()] = FuncID.popupDisplayedOnClient.ToString();
            data["popupName"] = popupIDName.ToString();
            _SendMsg(data.ToJson());
        }

        private void _SendRegisterForAutoPairing()
        {
            JsonData data = new JsonData();
            data[FuncID.func.ToString()] = FuncID.registerForAutoPairing.ToString();
            _SendMsg(data.ToJson());
        }

        /// <summary>
        /// The pending room is stored first because _OnResponseRoomController and
        /// _OnReponseJoinRoom read it when the reply arrives.
        /// </summary>
        public void SendCheckRoomController(long room)
        {
            JsonData data = new JsonData();
            AppCoreDatas.Instance.PendingRoomNumber = room;
            data[FuncID.func.ToString()] = FuncID.checkRoomController.ToString();
            data["roomID"] = room;
            _SendMsg(data.ToJson());
            // The join timer starts at the check and is stopped by playerJoined or an error answer.
            MasterNetManager.Instance.RegisterTimer(FuncID.joinRoom);
            DNAManager.Instance.CountGameRoom();
        }

        /// <summary>
        /// Sent by _OnResponseRoomController after a successful check; the outcome comes back as
        /// playerJoined or a joinRoom error.
        /// </summary>
        public void SendJoinObject(long room)
        {
            JsonData data = new JsonData();
            data[FuncID.func.ToString()] = FuncID.joinRoom.ToString();
            data["roomID"] = room;
            data["pName"] = AppCoreDatas.Instance.PlayerName == null ? string.Empty : AppCoreDatas.Instance.PlayerName;
            data["unlockCokeSong"] = false;
            _SendMsg(data.ToJson());
        }

        /// <summary>
        /// Leaving turns auto-pairing off and clears the suggested room; the room number is not
        /// reset here.
        /// </summary>
        public void SendLeaveRoomObject()
        {
            JsonData data = new JsonData();
            data[FuncID.func.ToString()] = FuncID.leaveRoom.ToString();
            _SendMsg(data.ToJson());
            _allowAutoPairing = false;
            _suggestedRoomID = 0;
        }

        public void SendNavRestAtSong(string song, string categoryId)
        {
            JsonData data = new JsonData();
            data[FuncID.func.ToString()] = FuncID.navRest.ToString();
            data["song"] = song;
            data["category"] = categoryId;
            data["sender"] = "app";
            _SendMsg(data.ToJson());
        }

        /// <summary>
        /// Song and category come from GameManager's current values, not from arguments.
        /// </summary>
        public void SendNavContinueAtSong()
        {
            JsonData data = new JsonData();
            data[FuncID.func.ToString()] = FuncID.navContinue.ToString();
            data["song"] = GameManager.Instance.CurrentSongID;
            data["category"] = GameManager.Instance.CurrentCategoryID;
            _SendMsg(data.ToJson());
        }

        public void SendSelectCoachObject(int coach)
        {
            JsonData data = new JsonData();
            data[FuncID.func.ToString()] = FuncID.selectCoach.ToString();
            data["coach"] = coach;
            _SendMsg(data.ToJson());
        }

        public void SendGhostsDisable(string songId, bool ghostDisable)
        {
            JsonData data = new JsonData();
            data[FuncID.func.ToString()] = FuncID.discardGhosts.ToString();
            data["song"] = songId;
            data["ghostsDisabled"] = ghostDisable;
            _SendMsg(data.ToJson());
        }

        public void SendGetPreviewVideo(string songId)
        {
            JsonData data = new JsonData();
            data[FuncID.func.ToString()] = FuncID.getPreviewVideo.ToString();
            data["song"] = songId;
            _SendMsg(data.ToJson());
        }

        public void SendAddFavoriteObject(string songId)
        {
            JsonData data = new JsonData();
            data[FuncID.func.ToString()] = FuncID.addSongToFavorites.ToString();
            data["song"] = songId;
            _SendMsg(data.ToJson());
        }

        public void SendRemoveFavoriteObject(string songId)
        {
            JsonData data = new JsonData();
            data[FuncID.func.ToString()] = FuncID.removeSongFromFavorites.ToString();
            data["song"] = songId;
            _SendMsg(data.ToJson());
        }

        public void SendSelectSongObject(string song)
        {
            JsonData data = new JsonData();
            data[FuncID.func.ToString()] = FuncID.selectSong.ToString();
            data["song"] = song;
            data["ghostEnabled"] = false;
            _SendMsg(data.ToJson());
        }

        public void SendDeSelectSongObject()
        {
            JsonData data = new JsonData();
            data[FuncID.func.ToString()] = FuncID.deselectSong.ToString();
            _SendMsg(data.ToJson());
        }

        public void SendSongLaunched(string song)
        {
            JsonData data = new JsonData();
            data[FuncID.func.ToString()] = FuncID.songLaunch.ToString();
            data["song"] = song;
            _SendMsg(data.ToJson());
        }

        public void SendSongStop()
        {
            JsonData data = new JsonData();
            data[FuncID.func.ToString()] = FuncID.stopSong.ToString();
            _SendMsg(data.ToJson());
        }

        public void SendSongSelectionObject()
        {
            JsonData data = new JsonData();
            data[FuncID.func.ToString()] = FuncID.songSelection.ToString();
            _SendMsg(data.ToJson());
        }

        /// <summary>
        /// Resolved by _OnGetSongPrice with the server's song price.
        /// </summary>
        public Promise<int> SendGetSongPrice()
        {
            JsonData data = new JsonData();
            data[FuncID.func.ToString()] = FuncID.getSongsPrice.ToString();
            _SendMsg(data.ToJson());
            return _ManagePromiseResponse<int>(FuncID.getSongsPrice);
        }

        public Promise<RootSongCategories> SendGetCategories()
        {
            JsonData data = new JsonData();
            data[FuncID.func.ToString()] = FuncID.getCategories.ToString();

            // some language code must be adjusted (Server bug)
            string lang = Localization.LocalizationManager.Instance.ComputeLanguageCode();
            if (lang == "pt")
                lang = "br";

            data["lang"] = lang;
            _SendMsg(data.ToJson());
            // Resolved by _OnGetCategories once the wrapped reply is parsed.
            return _ManagePromiseResponse<RootSongCategories>(FuncID.getCategories);
        }

        public void SendPlayerScoreObject(int totalScore, int moveNumber, string scoreRating, int serverSongNumber)
        {
            JsonData data = new JsonData();
            data[FuncID.func.ToString()] = FuncID.playerScoredPhone.ToString();
            data["totalScore"] = totalScore;
            data["moveNr"] = moveNumber;
            data["rating"] = scoreRating;
            data["songNr"] = serverSongNumber;
            _SendMsg(data.ToJson());
        }

        public void SendPlayerEndScoreObject(int totalScore, string horoscope, int serverSongNumber, int kCal)
        {
            JsonData data = new JsonData();
            data[FuncID.func.ToString()] = FuncID.playerEndScore.ToString();
            data["totalScore"] = totalScore;
            data["horoscope"] = horoscope;
            data["songNr"] = serverSongNumber;
            data["kcalBurned"] = kCal;
            _SendMsg(data.ToJson());
        }

        public void SendAuthentication(string firstPartyId)
        {
            JsonData data = new JsonData();
            data[FuncID.func.ToString()] = FuncID.authenticate.ToString();
            data["firstPartyId"] = firstPartyId;
            data["dcId"] = AppCoreDatas.Instance.PlayerID;
            data["vendor"] = "Android";
            _SendMsg(data.ToJson());
        }

        /// <summary>
        /// Resolved by _OnGetAllPromos.
        /// </summary>
        public Promise<Promos> GetAllPromos()
        {
            JsonData data = new JsonData();
            data[FuncID.func.ToString()] = FuncID.getAllPromos.ToString();
            _SendMsg(data.ToJson());
            return _ManagePromiseResponse<Promos>(FuncID.getAllPromos);
        }

        /// <summary>
        /// No promise is returned; the result arrives through _OnVirtualPayPerPlayPurchase and the
        /// WalletChange event.
        /// </summary>
        public void VirtualPayPerPlayPurchase(string houstonSongID)
        {
            JsonData data = new JsonData();
            data[FuncID.func.ToString()] = FuncID.virtualPayPerPlayPurchase.ToString();
            data["trade"] = houstonSongID;
            _SendMsg(data.ToJson());
            MasterNetManager.Instance.RegisterTimer(FuncID.virtualPayPerPlayPurchase);
        }

        /// <summary>
        /// The trade id is sent as a string; the promise is resolved by _OnVirtualPurchase with a
        /// BuyState.
        /// </summary>
        public Promise<IAPManager.BuyState> VirtualPurchase(int tradeID)
        {
            JsonData data = new JsonData();
            data[FuncID.func.ToString()] = FuncID.virtualPurchase.ToString();
            data["trade"] = tradeID.ToString();
            _SendMsg(data.ToJson());
            MasterNetManager.Instance.RegisterTimer(FuncID.virtualPurchase);

            return _ManagePromiseResponse<IAPManager.BuyState>(FuncID.virtualPurchase);
        }

        /// <summary>
        /// Uses a 60 s timeout and the shared product key from _GetValidatePurchasePromiseId;
        /// _OnPurchaseValid or _OnPurchaseInvalid resolves it. The receipt is kept out of the log.
        /// </summary>
        public Promise<IAPManager.PurchaseState> SendValidatePurchaseApple(string receipt, string productId, string status, string localPrice, string localCurrency, string euroPrice)
        {
            JsonData data = new JsonData();
            data[FuncID.func.ToString()] = FuncID.appleValidatePurchase.ToString();
            data["receiptData"] = receipt;
            data["productIdentifier"] = productId;
            _SetValidatePurchaseCommunData(data, status, localPrice, localCurrency, euroPrice);
            _SendMsg(data.ToJson());
            MasterNetManager.Instance.RegisterTimer(FuncID.appleValidatePurchase);

            UnityEngine.Debug.Log("IAPManager: VALIDATE PURCHASE PARAMS:");
            UnityEngine.Debug.Log("IAPManager: receiptData: <hidden>");
            UnityEngine.Debug.Log("IAPManager: productIdentifier: " + productId);
            UnityEngine.Debug.Log("IAPManager: DNA status: " + status);
            UnityEngine.Debug.Log("IAPManager: DNA localPrice: " + localPrice);
            UnityEngine.Debug.Log("IAPManager: DNA localCurrency: " + localCurrency);
            UnityEngine.Debug.Log("IAPManager: DNA euroPrice: " + euroPrice);

            string promiseId = _GetValidatePurchasePromiseId(productId);

            UnityEngine.Debug.Log("IAPManager: validate promise id " + promiseId);
            return _ManagePromiseResponse<IAPManager.PurchaseState>(promiseId, 60f);
        }

        /// <summary>
        /// Same flow as the Apple variant, with item type "time"; receipt, token and signature are
        /// kept out of the log.
        /// </summary>
        public Promise<IAPManager.PurchaseState> SendValidatePurchaseGoogle(string receipt, string productId,
            string packageName, string token, string signature, string status, string localPrice, string localCurrency, string euroPrice)
        {
            JsonData data = new JsonData();
            data[FuncID.func.ToString()] = FuncID.googleValidatePurchase.ToString();
            data["receipt"] = receipt;
            data["productId"] = productId;
            data["packageName"] = packageName;
            data["token"] = token;
            data["itemType"] = "time";
            data["signature"] = signature;
            _SetValidatePurchaseCommunData(data, status, localPrice, localCurrency, euroPrice);
            _SendMsg(data.ToJson());
            MasterNetManager.Instance.RegisterTimer(FuncID.googleValidatePurchase);

            UnityEngine.Debug.Log("IAPManager: VALIDATE PURCHASE PARAMS:");
            UnityEngine.Debug.Log("IAPManager: receipt: <hidden>");
            UnityEngine.Debug.Log("IAPManager: productId: " + productId);
            UnityEngine.Debug.Log("IAPManager: packageName: " + packageName);
            UnityEngine.Debug.Log("IAPManager: token: <hidden>");
            UnityEngine.Debug.Log("IAPManager: itemType: time");
            UnityEngine.Debug.Log("IAPManager: signature: <hidden>");
            UnityEngine.Debug.Log("IAPManager: DNA status: " + status);
            UnityEngine.Debug.Log("IAPManager: DNA localPrice: " + localPrice);
            UnityEngine.Debug.Log("IAPManager: DNA localCurrency: " + localCurrency);
            UnityEngine.Debug.Log("IAPManager: DNA euroPrice: " + euroPrice);

            string promiseId = _GetValidatePurchasePromiseId(productId);

            UnityEngine.Debug.Log("IAPManager: validate promise id " + promiseId);
            return _ManagePromiseResponse<IAPManager.PurchaseState>(promiseId, 60f);
        }

        /// <summary>
        /// Store-independent price and status fields added to both validation requests.
        /// </summary>
        private void _SetValidatePurchaseCommunData(JsonData data, string status, string localPrice, string localCurrency, string euroPrice)
        {
            data["status"] = status;
            data["price_local"] = localPrice;
            data["currency_local"] = localCurrency;
            data["customer_price_euro"] = euroPrice;
        }

        public void SendUpdateCoinRegenStatus()
        {
            JsonData data = new JsonData();
            data[FuncID.func.ToString()] = FuncID.updateCoinRegenStatus.ToString();
            _SendMsg(data.ToJson());
        }

        /// <summary>
        /// Token and provider are sent only when a token exists; platform is always sent. The
        /// promise is resolved by _OnDeviceRegisteredToHouston.
        /// </summary>
        public Promise SendRegisterDevice(string deviceToken, string providerName, string platform)
        {
            UnityEngine.Debug.Log("Connection Manager : Device token " + deviceToken);
            JsonData data = new JsonData();
            data[FuncID.func.ToString()] = FuncID.registerDeviceToHouston.ToString();
            if(!string.IsNullOrEmpty(deviceToken))
            {
                data["deviceToken"] = deviceToken;
                data["providerName"] = providerName;
            }
            data["platform"] = platform;
            _SendMsg(data.ToJson());
            MasterNetManager.Instance.RegisterTimer(FuncID.registerDeviceToHouston);
            return _ManagePromiseResponse<NoData>(FuncID.registerDeviceToHouston);
        }

        public void SendAdViewed(string songName)
        {
            JsonData data = new JsonData();
            data[FuncID.func.ToString()] = FuncID.adViewed.ToString();
            data["song"] = songName;
            _SendMsg(data.ToJson());
        }

        public void SendIngameMessages()
        {
            JsonData data = new JsonData();
            data[FuncID.func.ToString()] = FuncID.getInGameMessages.ToString();
            data["lang"] = Localization.LocalizationManager.Instance.ComputeLanguageCode();
            data["messageType"] = "popup";
            _SendMsg(data.ToJson());
        }

        /// <summary>
        /// Uses literal func and field strings. An empty songID, the default, selects SongData's
        /// default song.
        /// </summary>
        public void SendQuickJoinObject(string songID = "")
        {
            JsonData data = new JsonData();
            data["func"] = "joinRoom";
            data["song"] = songID == string.Empty ? SongData.Instance.DefaultSongID : songID;
            data["mode"] = BasicFunc.GetGameModeToString();
            data["region"] = "DEV";
            _SendMsg(data.ToJson());
        }

        public void SendNotifyData(string type)
        {
            JsonData data = new JsonData();
            data[FuncID.func.ToString()] = FuncID.notifyData.ToString();
            data[FUNC_TYPE] = type;
            _SendMsg(data.ToJson());
        }

        public void SendUpdateDnaData(string dnaData)
        {
            JsonData data = new JsonData();
            data[FuncID.func.ToString()] = FuncID.updateDnaData.ToString();
            data["dnaData"] = dnaData;
            _SendMsg(data.ToJson());
        }
        #endregion

        #region public methods
        /// <summary>
        /// Resolved by _OnGetPromos with the parsed Promo.
        /// </summary>
        public Promise<Promo> GetPromos(UnityEngine.Events.UnityAction<Promo> onResponse)
        {
            JsonData data = new JsonData();
            data[FuncID.func.ToString()] = FuncID.getPromos.ToString();
            _SendMsg(data.ToJson());

            return _ManagePromiseResponse<Promo>(FuncID.getPromos);
        }

        #endregion
    }
}

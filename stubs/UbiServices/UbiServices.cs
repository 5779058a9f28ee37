// Plain stand-in for the analytics and online services SDK (third-party UbiServices) and its mobile
// toolkit, not their code. No service is reached: configuring checks the game's config, a session
// opens at once for any non-empty token (with made-up ids), and each pushed event is kept in
// EventClient.PushedEvents and printed to the device's log (standard error: the app's own logger
// switch does not silence a native SDK).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace UbiServices
{
    /// <summary>The SDK's own text handle.</summary>
    public class String : IDisposable
    {
        private readonly string _text;

        public String(string text) { _text = text; }

        public string getUtf8() { return _text; }

        public void Dispose() { }

        public override string ToString() { return _text; }
    }

    public class Json : IDisposable
    {
        public Json(string text) { Text = text; }

        public string Text { get; private set; }

        public void Dispose() { }
    }

    public class GameConfig : IDisposable
    {
        public GameConfig(ApplicationId applicationId, String buildId, String gameVersion, Json customData)
        {
            ApplicationId = applicationId;
            BuildId = buildId == null ? null : buildId.getUtf8();
            GameVersion = gameVersion == null ? null : gameVersion.getUtf8();
            CustomData = customData;
        }

        public ApplicationId ApplicationId { get; private set; }
        public string BuildId { get; private set; }
        public string GameVersion { get; private set; }
        public Json CustomData { get; private set; }

        public void Dispose() { }
    }

    public class ConfigureResult
    {
        public enum Enum
        {
            Success,
            NotInitialized,
            BadConfig
        }
    }

    public static class ubiservices
    {
        internal static bool Initialized { get; private set; }
        internal static GameConfig Config { get; private set; }

        public static void initializeSdk() { Initialized = true; }

        /// <summary>Success when the SDK is initialised and the config names an application id (a GUID).</summary>
        public static ConfigureResult.Enum configureSDK(GameConfig config)
        {
            if (!Initialized) { return ConfigureResult.Enum.NotInitialized; }
            if (config == null || config.ApplicationId == null || !Guid.TryParse(config.ApplicationId.Id, out Guid _)) { return ConfigureResult.Enum.BadConfig; }
            Config = config;
            Debug.Log("UbiServices: configured for app " + config.ApplicationId.Id + ", build " + config.BuildId + ", version " + config.GameVersion);
            return ConfigureResult.Enum.Success;
        }

        public static void uninitializeSDK()
        {
            Initialized = false;
            Config = null;
        }
    }

    public class CredentialsType
    {
        public enum Enum
        {
            UbiMobileToken
        }
    }

    public class RememberMe
    {
        public enum Enum
        {
            Yes
        }
    }

    public class PlayerCredentials : IDisposable
    {
        public PlayerCredentials(String token, CredentialsType.Enum type, RememberMe.Enum rememberMe)
        {
            Token = token == null ? null : token.getUtf8();
            Type = type;
        }

        public string Token { get; private set; }
        public CredentialsType.Enum Type { get; private set; }

        public void Dispose() { }
    }

    public class ErrorDetails
    {
        public int m_code;
        public String m_description;
        public string m_filename;
        public int m_lineNumber;
    }

    /// <summary>An operation's result; the stand-in's operations end at once.</summary>
    public class sdk_AsyncResult_Empty : IDisposable
    {
        private readonly ErrorDetails _error;

        internal sdk_AsyncResult_Empty(ErrorDetails error) { _error = error; }

        public bool isProcessing() { return false; }

        public bool hasSucceeded() { return _error == null; }

        public ErrorDetails getError() { return _error; }

        /// <summary>True when done within the time.</summary>
        public bool wait(int milliseconds) { return true; }

        public void Dispose() { }
    }

    public class ProfileId
    {
        private readonly string _id;

        internal ProfileId(string id) { _id = id; }

        public string getTextUtf8() { return _id; }
    }

    public class SessionId
    {
        private readonly string _id;

        internal SessionId(string id) { _id = id; }

        public string getTextUtf8() { return _id; }
    }

    public class SessionInfo
    {
        private readonly ProfileId _profileId;
        private readonly SessionId _sessionId;
        private readonly string _ticket;

        internal SessionInfo(string profileId, string sessionId, string ticket)
        {
            _profileId = new ProfileId(profileId);
            _sessionId = new SessionId(sessionId);
            _ticket = ticket;
        }

        public ProfileId getProfileId() { return _profileId; }

        public SessionId getSessionId() { return _sessionId; }

        public string getTicketUtf8() { return _ticket; }
    }

    public class AuthenticationClient
    {
        internal SessionInfo Session { get; set; }

        /// <summary>Null while no session is open.</summary>
        public SessionInfo getSessionInfo() { return Session; }
    }

    public class sdk_ListenerHandler_EventNotification : IDisposable
    {
        public void Dispose() { }
    }

    public abstract class EventInfoBase
    {
        internal EventInfoBase(string kind, String name, String type, Json json)
        {
            Kind = kind;
            Name = name == null ? null : name.getUtf8();
            Type = type == null ? null : type.getUtf8();
            JsonText = json == null ? null : json.Text;
        }

        /// <summary>"custom", "contextStart" or "contextStop".</summary>
        public string Kind { get; private set; }
        public string Name { get; private set; }
        public string Type { get; private set; }
        public string JsonText { get; private set; }
        /// <summary>The session it was pushed in; null when none was open.</summary>
        public string SessionId { get; internal set; }

        public override string ToString() { return Kind + " " + Name + (Type != null && Type != Name ? " (" + Type + ")" : string.Empty) + " " + JsonText; }
    }

    public class EventInfoCustom : EventInfoBase
    {
        public EventInfoCustom(String name, Json json) : base("custom", name, null, json) { }
    }

    public class EventInfoContextStart : EventInfoBase
    {
        public EventInfoContextStart(String name, String type, Json json) : base("contextStart", name, type, json) { }
    }

    public class EventInfoContextStop : EventInfoBase
    {
        public EventInfoContextStop(String name, String type, Json json) : base("contextStop", name, type, json) { }
    }

    public class EventClient
    {
        /// <summary>Every event pushed, in order, by any facade.</summary>
        public static readonly List<EventInfoBase> PushedEvents = new List<EventInfoBase>();

        private readonly AuthenticationClient _auth;

        internal EventClient(AuthenticationClient auth) { _auth = auth; }

        public sdk_ListenerHandler_EventNotification createNotificationListener() { return new sdk_ListenerHandler_EventNotification(); }

        public void pushEvent(EventInfoBase eventInfo)
        {
            SessionInfo session = _auth.getSessionInfo();
            eventInfo.SessionId = session == null ? null : session.getSessionId().getTextUtf8();
            PushedEvents.Add(eventInfo);
            Console.Error.WriteLine("[UbiServices] event " + eventInfo + (session == null ? " (no session)" : string.Empty));
        }
    }

    public class Facade : IDisposable
    {
        private readonly AuthenticationClient _auth = new AuthenticationClient();
        private readonly EventClient _events;

        public Facade() { _events = new EventClient(_auth); }

        public AuthenticationClient getAuthenticationClient() { return _auth; }

        public EventClient getEventClient() { return _events; }

        /// <summary>Opens a session for a configured SDK and a non-empty token.</summary>
        public sdk_AsyncResult_Empty createSession(PlayerCredentials credentials)
        {
            string reason = ubiservices.Config == null ? "SDK not configured"
                : credentials == null || string.IsNullOrEmpty(credentials.Token) ? "No token given" : null;
            if (reason != null)
            {
                return new sdk_AsyncResult_Empty(new ErrorDetails { m_code = 1, m_description = new String(reason), m_filename = "Facade", m_lineNumber = 0 });
            }
            _auth.Session = new SessionInfo(Guid.NewGuid().ToString(), Guid.NewGuid().ToString(), Convert.ToBase64String(Guid.NewGuid().ToByteArray()));
            Console.Error.WriteLine("[UbiServices] session " + _auth.Session.getSessionId().getTextUtf8() + " opened");
            return new sdk_AsyncResult_Empty(null);
        }

        public sdk_AsyncResult_Empty deleteSession()
        {
            if (_auth.Session == null)
            {
                return new sdk_AsyncResult_Empty(new ErrorDetails { m_code = 2, m_description = new String("No session open"), m_filename = "Facade", m_lineNumber = 0 });
            }
            Debug.Log("UbiServices: session " + _auth.Session.getSessionId().getTextUtf8() + " closed");
            _auth.Session = null;
            return new sdk_AsyncResult_Empty(null);
        }

        public void Dispose() { _auth.Session = null; }
    }

    /// <summary>Tells the SDK whether the app is in front or paused.</summary>
    public class PlatformHelper
    {
        public enum State
        {
            PAUSED,
            FOREGROUND
        }

        public PlatformHelper() { CurrentState = State.FOREGROUND; }

        public static State CurrentState { get; private set; }

        public static void changeState(State state) { CurrentState = state; }
    }
}

/// <summary>
/// The SDK's application id. It is in the global namespace so that callers importing both System
/// and UbiServices name it without ambiguity (System has a type of the same name).
/// </summary>
public class ApplicationId : IDisposable
{
    public ApplicationId(string id) { Id = id; }

    public ApplicationId(UbiServices.String id) : this(id == null ? null : id.getUtf8()) { }

    public string Id { get; private set; }

    public void Dispose() { }
}

/// <summary>The SDK's mobile toolkit: the device's access token per environment, kept in memory.</summary>
public class UbimobileToolkit
{
    public enum UbiservicesEnvironment
    {
        Uat,
        Production
    }

    private static UbimobileToolkit s_instance;
    private readonly Dictionary<UbiservicesEnvironment, string> _tokens = new Dictionary<UbiservicesEnvironment, string>();

    public static UbimobileToolkit instance
    {
        get
        {
            if (s_instance == null) { s_instance = new UbimobileToolkit(); }
            return s_instance;
        }
    }

    public DateTime? ServerTime { get; private set; }

    /// <summary>A coroutine: takes the time (the device's clock here) and is done on the next frame.</summary>
    public IEnumerator network_countryAndTime_init()
    {
        yield return null;
        ServerTime = DateTime.UtcNow;
    }

    /// <summary>The saved token of the environment, or a new one.</summary>
    public string ubimobileAccessToken_get(UbiservicesEnvironment environment)
    {
        return _tokens.TryGetValue(environment, out string token) ? token : Guid.NewGuid().ToString("N");
    }

    public bool ubimobileAccessToken_save(UbiservicesEnvironment environment, string token)
    {
        if (string.IsNullOrEmpty(token)) { return false; }
        _tokens[environment] = token;
        return true;
    }

    public void ubimobileAccessToken_delete(UbiservicesEnvironment environment) { _tokens.Remove(environment); }
}

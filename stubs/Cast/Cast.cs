// Plain stand-in for the cast-to-TV plug-in (third-party), not its code. No network is searched:
// the TV devices "found" are those in ChromecastLauncher.Devices, a list the Player fills from its
// option (and a test may fill). A device can be selected and connected to (the Connected event),
// and the session stopped (the Disconnected event). Everything runs at once on the caller's thread.
// Connections are printed to the device's log (standard error).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class CastDevice
{
    public CastDevice(string deviceId, string deviceName)
    {
        DeviceId = deviceId;
        DeviceName = deviceName;
        Status = "Available";
    }

    public string DeviceId { get; private set; }
    public string DeviceName { get; private set; }
    /// <summary>"Available", or "Connected" while the app runs on it.</summary>
    public string Status { get; internal set; }

    public override string ToString() { return DeviceName + " (" + DeviceId + ", " + Status + ")"; }
}

public class ChromecastLauncher
{
    /// <summary>The TV devices on the network, as the Player's option gives them.</summary>
    public static readonly List<CastDevice> Devices = new List<CastDevice>();

    private static ChromecastLauncher s_instance;
    private CastDevice _selected;
    private CastDevice _connected;

    public event Action<CastDevice> Connected;
    public event Action<CastDevice> Disconnected;
    /// <summary>A connection could not be made: the reason.</summary>
    public event Action<string> ConnectFailed;

    public string AppId { get; private set; }
    public float Volume { get; private set; } = 1f;

    public static ChromecastLauncher GetInstance()
    {
        if (s_instance == null) { s_instance = new ChromecastLauncher(); }
        return s_instance;
    }

    /// <summary>Takes the id of the app to start on the TV; connecting needs it.</summary>
    public void Intialise(string appId)
    {
        AppId = appId;
        Debug.Log("Cast: initialised with app " + appId + ", " + Devices.Count + " device(s) found");
    }

    /// <summary>Searches again: a connected device that has left the list is disconnected.</summary>
    public void CastDeviceUpdate()
    {
        if (_connected != null && !Devices.Contains(_connected)) { StopRemoteSession(); }
        if (_selected != null && !Devices.Contains(_selected)) { _selected = null; }
    }

    public bool HasFoundDevices() { return Devices.Count > 0; }

    public int GetDeviceCount() { return Devices.Count; }

    public IList<CastDevice> GetCastDevices() { return Devices.ToList().AsReadOnly(); }

    public string GetSingleCastDeviceName() { return Devices.Count > 0 ? Devices[0].DeviceName : string.Empty; }

    public void SelectCastDevice(string deviceId) { _selected = Devices.FirstOrDefault(d => d.DeviceId == deviceId); }

    public CastDevice GetSelectedCastDevice() { return _selected; }

    /// <summary>Connects to the selected device, or to the first one found when none is selected.</summary>
    public void ConnectToSingleDevice()
    {
        if (_selected == null && Devices.Count > 0) { _selected = Devices[0]; }
        _Connect(_selected);
    }

    public bool IsAppConnected() { return _connected != null; }

    public bool IsCasting() { return _connected != null; }

    public void StopRemoteSession()
    {
        if (_connected == null) { return; }
        CastDevice left = _connected;
        _connected = null;
        left.Status = "Available";
        Console.Error.WriteLine("[Cast] disconnected from " + left.DeviceName);
        if (Disconnected != null) { Disconnected(left); }
    }

    public void SetCastVolume(float volume) { Volume = Mathf.Clamp01(volume); }

    internal void _Connect(CastDevice device)
    {
        string error = device == null ? "No cast device selected" : !Devices.Contains(device) ? "Cast device " + device.DeviceName + " is gone"
            : string.IsNullOrEmpty(AppId) ? "No cast app id: the launcher was not initialised" : null;
        if (error != null)
        {
            Console.Error.WriteLine("[Cast] " + error);
            if (ConnectFailed != null) { ConnectFailed(error); }
            return;
        }
        if (_connected == device) { return; }
        StopRemoteSession();
        _connected = device;
        device.Status = "Connected";
        Console.Error.WriteLine("[Cast] connected to " + device.DeviceName);
        if (Connected != null) { Connected(device); }
    }
}

/// <summary>The plug-in's cast button flow; what it would show is raised as events for the app's popups.</summary>
public class CastDefaultUI
{
    private static CastDefaultUI s_instance;

    /// <summary>The cast button was tapped while not connected and devices are found: choose one.</summary>
    public event Action DeviceListRequested;
    /// <summary>The cast button was tapped while connected to this device.</summary>
    public event Action<CastDevice> DisconnectDialogRequested;

    public static CastDefaultUI GetInstance()
    {
        if (s_instance == null) { s_instance = new CastDefaultUI(); }
        return s_instance;
    }

    public void OnCastButtonTapped()
    {
        ChromecastLauncher launcher = ChromecastLauncher.GetInstance();
        if (launcher.IsAppConnected())
        {
            if (DisconnectDialogRequested != null) { DisconnectDialogRequested(launcher.GetSelectedCastDevice()); }
        }
        else if (launcher.HasFoundDevices())
        {
            if (DeviceListRequested != null) { DeviceListRequested(); }
        }
        else
        {
            Console.Error.WriteLine("[Cast] no cast device found");
        }
    }

    /// <summary>Connects to the device picked in the list.</summary>
    public void ConnectToSingleChromeCast()
    {
        ChromecastLauncher launcher = ChromecastLauncher.GetInstance();
        launcher._Connect(launcher.GetSelectedCastDevice());
    }

    public void OnDisconnectButtonTapped() { ChromecastLauncher.GetInstance().StopRemoteSession(); }

    public void OnCloseDisconnectDialog() { Debug.Log("Cast: disconnect dialog closed"); }
}

/// <summary>One row of the device list.</summary>
public class CastListButton : MonoBehaviour
{
    public Text nameLabel;
    public Text statusLabel;
    public Button button;
}

using UnityEngine;

/// <summary>
/// A player colour given by the server, by name, with the colour it shows.
/// </summary>
[System.Serializable]
public class RaceTrackColor
{
    public string name;
    public Color32 raceTrackColor;
}

/*
 * A scene-wide lookup component: the first instance to Awake becomes the static Instance, and
 * other components ask it for the ColorObject whose gradiantID matches an enum value, or for a
 * RaceTrackColor by name. Both lookups scan their list from the start and return null when nothing
 * matches.
 */
using System.Collections.Generic;
using UnityEngine;

///<summary>
/// Manager allow to link an enum to a color or a gradiant in the whole game
///</summary>
[System.Serializable, ExecuteInEditMode]
public class ColorToolManager : MonoBehaviour
{
    //---------------------------------------------------------------------

    private static ColorToolManager s_instance;
    public static ColorToolManager Instance
    {
        get {
                return s_instance;
            }
    }

    [Header("List of color for element in the game, add ColorCreation.cs to any object to color it")]
    public List<ColorObject> ColorObjectList = new List<ColorObject>();

    /// <summary>
    /// The 6 passed to the constructor is only the initial capacity; the list itself starts empty
    /// until entries are added.
    /// </summary>
    [Header("Color given from the server for the players")]
    public List<RaceTrackColor> ColorPlayerList = new List<RaceTrackColor>(6);

    [Header("Default color when player unpaired")]
    public RaceTrackColor DefaultColor = new RaceTrackColor();

    //---------------------------------------------------------------------

    private void Awake()
    {
        _FillInstance();
    }

    private void _FillInstance()
    {
        // While the first instance still exists, a later one leaves Instance pointing at the
        // first.
        if(s_instance != null)
            return;

        s_instance = this;
    }

    //---------------------------------------------------------------------

    public ColorObject RetrieveColor(GradiantColorType gradiant)
    {
        // With duplicate gradiantID entries the earliest in the list wins.
        for(int i = 0; i < ColorObjectList.Count; i++)
        {
            if(ColorObjectList[i].gradiantID == gradiant)
                return ColorObjectList[i];
        }       

        // No match gives null; callers then keep their own colours.
        return null;
    }

    public RaceTrackColor RetrieveRacetrackColor(string name)
    {
        // An empty name or an empty list returns null without scanning; otherwise the first entry
        // whose name matches exactly is returned.
        if(name != string.Empty && ColorPlayerList.Count > 0)
        {
            for(int i = 0; i < ColorPlayerList.Count; i++)
            {
                if(ColorPlayerList[i].name == name)
                    return ColorPlayerList[i];
            }

            return null;
        }

        return null;
    }
}

using UnityEngine;

///<summary>
/// Container, allow to add a color for every corner
///</summary>
[System.Serializable]
public class ColorObject
{
    /// <summary>
    /// Each entry is looked up by gradiantID; name is only a label.
    /// </summary>
    public string name;
    public GradiantColorType gradiantID;

    /// <summary>
    /// Defaults apply until set in the inspector; each gradient effect reads only the corners it
    /// uses.
    /// </summary>
    public Color32 topColor = Color.white;
    public Color32 bottomColor = Color.black;
    public Color32 leftColor = Color.red;
    public Color32 rightColor = Color.blue;
}

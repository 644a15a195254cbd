using System.Collections.Generic;

public class AnimData
{
    /// <summary>
    /// The clips that have an end clip, by clip name, as DataParser reads them from Data/Animations.
    /// </summary>
    public static Dictionary<string, AnimData> Animations = new Dictionary<string, AnimData>();

    public string AnimEnd;

    public static AnimData Get(string name)
    {
        AnimData animData;
        Animations.TryGetValue(name, out animData);
        return animData;
    }
}

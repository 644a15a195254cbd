using UnityEngine;
using System.Collections.Generic;

public static class Utils
{
    public static void SetTimeScale(float timeScale)
    {
        Time.timeScale = timeScale;
    }

    public static void ClearMemory()
    {
        Resources.UnloadUnusedAssets();
        System.GC.Collect();
    }

    /// <summary>
    /// Finds a node by name anywhere below the parent, depth first, inactive nodes too; null when absent.
    /// </summary>
    public static Transform FindNode(Transform parent, string name)
    {
        foreach (Transform child in parent)
        {
            if (child.name == name)
                return child;
            Transform node = FindNode(child, name);
            if (node != null)
                return node;
        }
        return null;
    }

    /// <summary>
    /// A new dictionary with the entries of both; the other's win on equal keys.
    /// </summary>
    public static Dictionary<string, object> Merge(this Dictionary<string, object> dictionary, Dictionary<string, object> other)
    {
        Dictionary<string, object> merged = new Dictionary<string, object>(dictionary);
        foreach (KeyValuePair<string, object> pair in other)
            merged[pair.Key] = pair.Value;
        return merged;
    }
}

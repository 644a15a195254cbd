using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Reads the game's data: Data/Items holds one item a line, "name;sold in store (1 or 0);purchase sku",
/// and Data/Animations one clip a line, "clip name;end clip name".
/// </summary>
public class DataParser : MonoBehaviour
{
    void Awake()
    {
        Item.Prototypes.Clear();
        foreach (string[] fields in Parse("Data/Items"))
            Item.Prototypes.Add(new Item() { Name = fields[0], InStore = fields[1] == "1", Purchase = fields[2] });

        AnimData.Animations.Clear();
        foreach (string[] fields in Parse("Data/Animations"))
            AnimData.Animations[fields[0]] = new AnimData() { AnimEnd = fields[1] };
    }

    private static IEnumerable<string[]> Parse(string resource)
    {
        TextAsset data = (TextAsset)Resources.Load(resource);
        foreach (string line in data.text.Split('\n'))
        {
            if (line.Trim() != string.Empty)
                yield return line.Trim().Split(';');
        }
    }
}

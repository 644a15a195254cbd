using System.Collections.Generic;

public class Item
{
    /// <summary>
    /// Every item of the game, as DataParser reads them from Data/Items.
    /// </summary>
    public static List<Item> Prototypes = new List<Item>();

    public string Name;
    public int Count = 1;
    public bool Equipped = false;
    public bool InStore = false;
    public string Purchase = string.Empty;

    public static Item GetPrototype(string name)
    {
        return Prototypes.Find(item => item.Name == name);
    }

    /// <summary>
    /// Adds to the entry of that name, or to a new copy of the prototype.
    /// </summary>
    public static void AddItem(List<Item> items, string name, int count)
    {
        Item item = items.Find(i => i.Name == name);
        if (item == null)
        {
            item = (Item)GetPrototype(name).MemberwiseClone();
            item.Count = 0;
            items.Add(item);
        }
        item.Count += count;
    }

    public static void AddInventoryItem(string name, int count)
    {
        AddItem(GameData.Inventory, name, count);
    }

    /// <summary>
    /// The inventory entry of every item sold in the store, with Count 0 where the player has none,
    /// so that buying raises the Count of the same entry.
    /// </summary>
    public static List<Item> GetStoreItems()
    {
        List<Item> storeItems = new List<Item>();
        foreach (Item prototype in Prototypes)
        {
            if (!prototype.InStore)
                continue;
            AddInventoryItem(prototype.Name, 0);
            storeItems.Add(GameData.Inventory.Find(i => i.Name == prototype.Name));
        }
        return storeItems;
    }
}

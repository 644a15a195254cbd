/*
 * Keeps the player's progress in static fields and copies it to and from PlayerPrefs: Initialize
 * reads every value back, Save writes them all, and code in between changes the fields directly.
 * Counts and Inventory are stored as single strings, with entries joined by '|' and fields by ';',
 * so two of item A equipped and one of B not read "A;2;1|B;1;0". The event counts also serve as
 * the record of completed floors that GetLocationProgress reads. Nothing is written until Save is
 * called.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// The player's state: money, experience, difficulty, event counts and inventory, saved in PlayerPrefs.
/// </summary>
public static class GameData
{
    public static int Coins = 0;
    public static int Badges = 0;
    public static int Experience = 0;
    public static DifficultyMode Difficulty = DifficultyMode.Normal;
    public static List<Item> Inventory = new List<Item>();
    private static Dictionary<string, int> _Counts = new Dictionary<string, int>();

    /// <summary>
    /// Every 50 experience make a level.
    /// </summary>
    public static int Level { get { return 1 + Experience / 50; } }

    public static void Initialize()
    {
        Coins = PlayerPrefs.GetInt("Coins", 0);
        Badges = PlayerPrefs.GetInt("Badges", 0);
        Experience = PlayerPrefs.GetInt("Experience", 0);
        Difficulty = (DifficultyMode)PlayerPrefs.GetInt("Difficulty", 0);

        _Counts.Clear();
        // A repeated name keeps its last count, and a count that is not a whole number makes
        // int.Parse throw.
        foreach (string[] count in Entries("Counts"))
            _Counts[count[0]] = int.Parse(count[1]);

        Inventory.Clear();
        foreach (string[] item in Entries("Inventory"))
            Inventory.Add(new Item() { Name = item[0], Count = int.Parse(item[1]), Equipped = item[2] == "1" });
    }

    public static void Save()
    {
        PlayerPrefs.SetInt("Coins", Coins);
        PlayerPrefs.SetInt("Badges", Badges);
        PlayerPrefs.SetInt("Experience", Experience);
        PlayerPrefs.SetInt("Difficulty", (int)Difficulty);
        PlayerPrefs.SetString("Counts", string.Join("|", _Counts.Select(c => c.Key + ";" + c.Value).ToArray()));
        PlayerPrefs.SetString("Inventory", string.Join("|", Inventory.Select(i => i.Name + ";" + i.Count + ";" + (i.Equipped ? 1 : 0)).ToArray()));
    }

    public static void ModifyMoney(int coins, int badges, string reason)
    {
        Coins += coins;
        Badges += badges;
        Debug.Log("Money " + coins + " coins, " + badges + " badges: " + reason);
    }

    /// <summary>
    /// Adds count to the stored total, taking a missing name as 0, and returns the new total; two
    /// calls with 1 return 1 and then 2.
    /// </summary>
    public static int ProcessCountedEvent(string eventName, int count)
    {
        int current;
        _Counts.TryGetValue(eventName, out current);
        _Counts[eventName] = current + count;
        return current + count;
    }

    public static void ProcessEvent(string eventName)
    {
        ProcessCountedEvent(eventName, 1);
    }

    /// <summary>
    /// The floors of the location completed so far, as counted by RoundManager.CompleteLevel.
    /// </summary>
    public static int[] GetLocationProgress(string location)
    {
        List<int> floors = new List<int>();
        // A floor counts as done when any count exists under FloorSuccess_ + location + floor; for
        // example, FloorSuccess_Dungeon3 marks Dungeon floor 3.
        for (int floor = 1; floor <= GameManager.Instance.Locations[location].FloorsCount; floor++)
        {
            if (_Counts.ContainsKey("FloorSuccess_" + location + floor))
                floors.Add(floor);
        }
        return floors.ToArray();
    }

    private static IEnumerable<string[]> Entries(string key)
    {
        // A missing key gives an empty string and so no entries; RemoveEmptyEntries also drops
        // empty pieces between doubled separators.
        return PlayerPrefs.GetString(key, string.Empty).Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries).Select(entry => entry.Split(';'));
    }
}

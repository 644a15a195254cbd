/*
 * Tests for round flow, level facts, loot saving, location unlocking, remote commands and session
 * tracking, each driven through the Play helper. Every test starts with Play.Start, which resets
 * the engine statics and the log and then loads a level. Assertions then read game singletons such
 * as RoundManager.Instance and GameData, along with events that Play.Tracked pulls from
 * AppMetr.Server by key. Some tests call Application.LoadLevel directly, which skips the reset, so
 * tracked events and saved progress build up across those loads within one test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

public class RoundTests
{
    /// <summary>
    /// Loading a level puts the player at the round's start position, strips the mesh from the
    /// InvisibleBarrier so it stays unseen, sets timeScale to 1 and tracks a map_started event.
    /// </summary>
    [Fact]
    public void LoadingALevelSetsUpTheRound()
    {
        Play.Start("DungeonPart_3");

        RoundManager round = RoundManager.Instance;
        Assert.Equal(round.StartPosition.position, Player.Instance.transform.position);
        Assert.NotNull(GameObject.Find("GUIGame"));
        Assert.Null(GameObject.Find("InvisibleBarrier").GetComponent<MeshRenderer>());
        Assert.Null(GameObject.Find("InvisibleBarrier").GetComponent<MeshFilter>());
        Assert.NotNull(GameObject.Find("Decorations"));
        Assert.Equal(1, Time.timeScale);
        Assert.Equal("Dungeon 3", Play.Tracked("map_started")[0]["map"]);
        Assert.Equal(1, Play.Tracked("map_started")[0]["count"]);
        // Either soundtrack clip name passes, so the test does not pin which of the two gets
        // picked.
        Assert.Contains(SoundManager.Instance.audio.clip.name, new[] { "sdtrk", "stdrk2" });
        Assert.True(round.LevelLoaded);

        // Loading again without Play.Start keeps the earlier tracked events, so the second
        // map_started event sits at index 1 and its count has grown from 1 to 2.
        Application.LoadLevel("DungeonPart_3");
        Play.Run(0.1f);
        Assert.Equal(2, Play.Tracked("map_started")[1]["count"]);
        Play.NoErrors();
    }

    /// <summary>
    /// Each row gives a level, a difficulty, the expected location name, floor number, boss flag,
    /// creature level and loot level. Difficulty is assigned only after the level loads, so these
    /// expectations hold only if the getters read GameData.Difficulty when they are called.
    /// </summary>
    [Theory]
    [InlineData("DungeonPart_3", DifficultyMode.Normal, "Dungeon", 3, true, 3, 3)]
    [InlineData("DungeonPart_2", DifficultyMode.Normal, "Dungeon", 2, false, 2, 2)]
    [InlineData("MountainPart_2", DifficultyMode.Hard, "Mountain", 2, false, 42, 11)]
    [InlineData("ForestPart_1", DifficultyMode.Hell, "Forest", 1, false, 157, 19)]
    [InlineData("Cave", DifficultyMode.Normal, "Cave", 1, true, 81, 28)]
    [InlineData("Tutorial", DifficultyMode.Hell, "Tutorial", 1, false, 1, 29)]
    public void LevelFactsFollowTheLevelAndDifficulty(string level, DifficultyMode difficulty, string location, int floor, bool bossFloor, int creaturesLevel, int lootLevel)
    {
        Play.Start(level);
        GameData.Difficulty = difficulty;

        RoundManager round = RoundManager.Instance;
        Assert.Equal(location, round.GetLocationName());
        Assert.Equal(floor, round.GetFloorNumber());
        // Assert.Same requires the very LocationInfo object held by GameManager, not an equal
        // copy.
        Assert.Same(GameManager.Instance.Locations[location], round.CurLocation);
        Assert.Equal(bossFloor, round.IsBossFloor);
        Assert.Equal(creaturesLevel, round.GetCreaturesLevel());
        Assert.Equal(lootLevel, round.GetLootLevel());
    }

    /// <summary>
    /// A spawn activator reacts only to the player's collider. The next wave it spawns is four Womb
    /// clones, and DeathCreature removes one from the round's list.
    /// </summary>
    [Fact]
    public void SpawnedWavesAndDeathsMakeTheCreatureCount()
    {
        Play.Start("DungeonPart_1");
        RoundManager round = RoundManager.Instance;
        SpawnActivator activator = GameObject.Find("SpawnActivator1").GetComponent<SpawnActivator>();

        // The activator's own collider is passed first to show that a non-player collider spawns
        // nothing.
        activator.SendMessage("OnTriggerEnter", activator.GetComponent<BoxCollider>());
        Assert.Equal(0, round.GetCreaturesCount());
        activator.SendMessage("OnTriggerEnter", Player.Instance.GetComponent<BoxCollider>());
        // The wave is forced by sending SpawnNextWave rather than by running time.
        activator.SendMessage("SpawnNextWave");
        Assert.Equal(4, round.GetCreaturesCount());
        Assert.All(round.GetCreatures(), creature => Assert.Equal("Womb(Clone)", creature.name));

        Creature dead = round.GetCreatures()[0];
        round.DeathCreature(dead);
        Assert.Equal(3, round.GetCreaturesCount());
        Assert.DoesNotContain(dead, round.GetCreatures());
    }

    /// <summary>
    /// Completing a level tracks map_succes (the key is spelled as the game sends it) and saves the
    /// collected loot, the completion events and the floor progress. A later FailLevel reports
    /// whatever item is equipped at that moment.
    /// </summary>
    [Fact]
    public void CompletedLevelGivesTheLootAndIsSaved()
    {
        Play.Start("DungeonPart_1");
        RoundManager round = RoundManager.Instance;
        Item.AddItem(round.CollectedLoot, "Coins Pack 1", 25);
        Item.AddItem(round.CollectedLoot, "Badges Pack 1", 3);
        Item.AddItem(round.CollectedLoot, "Barbarian Helmet", 1);
        round.CompleteEvents.Add("Boss_Killed");

        round.CompleteLevel();

        Dictionary<string, object> success = Play.Tracked("map_succes")[0];
        Assert.Equal("Dungeon 1", success["map"]);
        Assert.Equal(1, success["count"]);
        Assert.Equal(0, success["time"]);
        Assert.Equal("", success["equipment"]);
        // The helmet reaches GameData.Inventory only through CompleteLevel, so Single finding it
        // confirms the loot was handed over.
        GameData.Inventory.Single(item => item.Name == "Barbarian Helmet").Equipped = true;
        round.FailLevel();
        Assert.Equal("Dungeon 1", Play.Tracked("map_failed")[0]["map"]);
        Assert.Equal("Barbarian Helmet", Play.Tracked("map_failed")[0]["equipment"]);

        // Destroying every object and zeroing coins, badges and inventory before Initialize means
        // the values checked next can only come from saved state. ProcessCountedEvent returning 2
        // after adding 1 shows that Boss_Killed was saved with a count of 1.
        foreach (GameObject go in Object.FindObjectsOfType(typeof(GameObject)))
            Object.Destroy(go);
        GameData.Coins = GameData.Badges = 0;
        GameData.Inventory.Clear();
        GameData.Initialize();

        Assert.Equal(25, GameData.Coins);
        Assert.Equal(3, GameData.Badges);
        Assert.Equal(1, GameData.Inventory.Single(item => item.Name == "Barbarian Helmet").Count);
        Assert.Equal(2, GameData.ProcessCountedEvent("Boss_Killed", 1));
        Assert.Equal(new[] { 1 }, GameData.GetLocationProgress("Dungeon"));
    }

    /// <summary>
    /// A fresh menu has the tutorial active, and only the Tutorial location is open. Finishing the
    /// tutorial closes Tutorial and opens Dungeon. Mountain is checked as closed before each of
    /// DungeonPart_1 to DungeonPart_9 and must be open once the ninth floor is completed.
    /// </summary>
    [Fact]
    public void LocationsOpenWithProgress()
    {
        Play.Start("MainMenu");
        Dictionary<string, GameManager.LocationInfo> locations = GameManager.Instance.Locations;
        Assert.True(Tutorial.Active);
        Assert.True(locations["Tutorial"].Opened);
        Assert.False(locations["Dungeon"].Opened);

        Tutorial.Finish();
        Assert.False(locations["Tutorial"].Opened);
        Assert.True(locations["Dungeon"].Opened);
        Assert.False(locations["Cave"].Opened);
        for (int floor = 1; floor <= 9; floor++)
        {
            Assert.False(locations["Mountain"].Opened);
            Application.LoadLevel("DungeonPart_" + floor);
            Play.Run(0.1f);
            RoundManager.Instance.CompleteLevel();
        }
        Assert.True(locations["Mountain"].Opened);
        Assert.False(locations["Village"].Opened);
    }

    /// <summary>
    /// Commands arrive as JSON strings through SendMessage to the listener. A present command adds
    /// currency and updates the coins label on the menu's info panel.
    /// </summary>
    [Fact]
    public void RemoteCommandsArriveThroughTheListener()
    {
        Play.Start("MainMenu");
        AppMetrCommandListener listener = (AppMetrCommandListener)Object.FindObjectOfType(typeof(AppMetrCommandListener));
        MainMenu menu = (MainMenu)Object.FindObjectOfType(typeof(MainMenu));

        listener.SendMessage("OnAppMetrCommand", "{\"commandId\":\"1\",\"type\":\"present\",\"properties\":{\"soft_currency\":100,\"hard_currency\":5}}");
        Assert.Equal(100, GameData.Coins);
        Assert.Equal(5, GameData.Badges);
        Assert.Equal("100", Utils.FindNode(menu.UIInfo.transform, "Coins_Label").GetComponent<UILabel>().text);

        // Two setOptions commands are sent, tracked under trackOptions 2 and trackOptions 3, yet
        // BalanceType ends at 2 rather than 3.
        listener.SendMessage("OnAppMetrCommand", "{\"commandId\":\"2\",\"type\":\"setOptions\",\"properties\":{\"balance_type\":2}}");
        listener.SendMessage("OnAppMetrCommand", "{\"commandId\":\"3\",\"type\":\"setOptions\",\"properties\":{\"balance_type\":3}}");
        Assert.Equal(2, GameManager.Instance.BalanceType);
        Assert.Equal(new object[] { "balance_type", 1, 2, 2 }, Play.Tracked("trackOptions 2")[0].Values);
        Assert.Equal(new object[] { "balance_type", 2, 2, 3 }, Play.Tracked("trackOptions 3")[0].Values);

        // A command without a commandId and a string that is not JSON must change neither the
        // coins, which stay at 100 instead of 200, nor the number of tracked events.
        int tracked = AppMetr.Server.Count;
        listener.SendMessage("OnAppMetrCommand", "{\"type\":\"present\",\"properties\":{\"soft_currency\":100}}");
        listener.SendMessage("OnAppMetrCommand", "present 100 coins");
        Assert.Equal(100, GameData.Coins);
        Assert.Equal(tracked, AppMetr.Server.Count);
    }

    /// <summary>
    /// Pausing and resuming right away keeps the single trackSession event from startup. Backdating
    /// the private _PauseTime by 16 minutes makes the next resume track a second session.
    /// </summary>
    [Fact]
    public void OnlyALongPauseStartsANewSession()
    {
        Play.Start("MainMenu");

        Engine.Pause(true);
        Engine.Pause(false);
        Assert.Single(Play.Tracked("trackSession"));

        Engine.Pause(true);
        // The field is reached by its name through reflection, so renaming _PauseTime makes
        // GetField return null and SetValue throw.
        typeof(GameManager).GetField("_PauseTime", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(GameManager.Instance, DateTime.Now.AddMinutes(-16));
        Engine.Pause(false);
        Assert.Equal(2, Play.Tracked("trackSession").Count);
    }
}

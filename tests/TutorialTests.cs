/*
 * Walks the tutorial through the menu screens and the Tutorial level, and checks which controls it
 * shows, enables or locks at each step. Each helper performs one player action and then runs the
 * engine for 0.1 seconds, so the tutorial can react before the next assertion. Progress is judged
 * partly by the "step" values of tracked tutorial events, which must appear in exact order. The
 * tutorial's state lives in statics such as Tutorial, GameData and GUIEvent, which Play.Start
 * resets.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

public class TutorialTests
{
    /// <summary>
    /// Looked up on each call rather than stored, so callers get whichever MainMenu exists after a
    /// scene change.
    /// </summary>
    static MainMenu Menu() { return (MainMenu)Object.FindObjectOfType(typeof(MainMenu)); }

    /// <summary>The player moves to a screen, as the menu's buttons would.</summary>
    static void Show(GameObject screen)
    {
        MainMenu menu = Menu();
        // Only the given screen stays active and the other three are switched off. UIInfo is left
        // as it is, and a screen outside this list leaves all four inactive.
        foreach (GameObject other in new[] { menu.UIMenu, menu.UILocations, menu.UIFloors, menu.UIStore })
            other.SetActive(other == screen);
        Play.Run(0.1f);
    }

    static object Send(TutorialMessage message)
    {
        // The reply is the tutorial's answer to the message. For DestroyBarrel it is the list of
        // dropped items.
        object reply = Tutorial.SendMessage(message);
        Play.Run(0.1f);
        return reply;
    }

    static void Ok()
    {
        // Dismisses the tutorial message box as its OK button would, which lets the next step
        // begin.
        GUIGame.Instance.OnMessageOk();
        Play.Run(0.1f);
    }

    static void Enter(string spawnActivator)
    {
        GameObject.Find(spawnActivator).GetComponent<SpawnActivator>().SendMessage("OnTriggerEnter", Player.Instance.GetComponent<BoxCollider>());
        Play.Run(0.1f);
    }

    static void KillWave(int creatures)
    {
        // The exact creature count is asserted first, so a wave of the wrong size fails here
        // before any kill.
        Assert.Equal(creatures, RoundManager.Instance.GetCreaturesCount());
        // A copy is iterated so that DeathCreature can change the round's creature list without
        // disturbing the loop.
        foreach (Creature creature in RoundManager.Instance.GetCreatures().ToArray())
            RoundManager.Instance.DeathCreature(creature);
        Play.Run(0.1f);
    }

    /// <summary>
    /// Uses activeInHierarchy, so a node counts as hidden when any of its parents is inactive.
    /// </summary>
    static bool Shown(string node) { return Utils.FindNode(GUIGame.Instance.transform, node).gameObject.activeInHierarchy; }

    /// <summary>
    /// A button counts as usable when its BoxCollider is enabled.
    /// </summary>
    static bool Enabled(GameObject screen, string node) { return Utils.FindNode(screen.transform, node).GetComponent<BoxCollider>().enabled; }

    static IEnumerable<object> Steps() { return Play.Tracked("tutorial").Select(e => e["step"]); }

    [Fact]
    public void WalkthroughFromAFreshGame()
    {
        Play.Start("MainMenu");
        Assert.True(Tutorial.Active);
        Assert.NotNull(Utils.FindNode(Menu().UIMenu.transform, "Menu_Play_Pressed_Highlight"));
        Assert.False(Enabled(Menu().UIMenu, "Menu_Store_Pressed"));
        Show(Menu().UILocations);
        Show(Menu().UIFloors);
        Assert.False(Utils.FindNode(Menu().UIFloors.transform, "Hard").gameObject.activeInHierarchy);
        GameManager.Instance.StartNewGame("Tutorial");
        Play.Run(0.1f);

        Assert.False(Shown("Attack_Base"));
        Send(TutorialMessage.TapMovePad);
        Assert.NotNull(GameObject.Find("Point1"));
        Enter("SpawnActivator1");
        Assert.Null(GameObject.Find("Point1"));
        Ok();
        Assert.True(Shown("Attack_Base"));
        Assert.False(Shown("Attack_Charge"));
        KillWave(1);
        Ok();
        Assert.True(Shown("Attack_Charge"));
        // Damage reads 1010 during this step and drops back to 10 once the three-creature wave
        // dies, which also brings the player to level 2.
        Assert.Equal(1010, Player.Instance.Damage);
        KillWave(3);
        Assert.Equal(10, Player.Instance.Damage);
        Assert.Equal(2, GameData.Level);
        Ok();
        Assert.True(Shown("Attack_Dash") && Shown("Attack_Dodge"));
        Assert.Equal(10, Player.Instance.Rage);
        Send(TutorialMessage.UseRage);
        // DestroyBarrel's reply must be a List<Item> holding exactly one item, the helmet.
        List<Item> drop = (List<Item>)Send(TutorialMessage.DestroyBarrel);
        Assert.Equal("Barbarian Helmet", drop.Single().Name);
        KillWave(1);
        Assert.Equal(20, Player.Instance.Health);
        Send(TutorialMessage.UseHealth);
        Enter("SpawnActivator2");
        KillWave(4);
        Ok();
        RoundManager.Instance.CompleteLevel();
        GameManager.Instance.StartMainMenu();
        Play.Run(1);

        // Returning to the menu after the tutorial level opens straight onto the floors screen.
        Assert.True(Menu().UIFloors.activeInHierarchy);
        Show(Menu().UIStore);
        Item helmet = GameData.Inventory.Single(item => item.Name == "Barbarian Helmet");
        helmet.Equipped = true;
        Play.Run(0.1f);
        Item.AddInventoryItem("Health Potion", 1);
        Play.Run(0.1f);
        Show(Menu().UIFloors);
        Show(Menu().UILocations);
        // Going back to locations locks input. After 1.5 seconds a "Tutorial Complete" label shows
        // while the tutorial is still active, and after another 5 seconds the tutorial ends and
        // input returns.
        Assert.True(GUIEvent.DisableInput);
        Play.Run(1.5f);
        Assert.True(Tutorial.Active);
        Assert.True(GameManager.Instance.Locations["Dungeon"].Opened);
        Assert.Contains("Tutorial Complete", Object.FindObjectsOfType(typeof(UILabel)).Select(label => ((UILabel)label).text));
        Play.Run(5);

        Assert.False(Tutorial.Active);
        Assert.False(GUIEvent.DisableInput);
        Assert.Equal(2, Utils.FindNode(Menu().UILocations.transform, "Dungeon").GetComponentsInChildren<UISprite>().Length - 1);
        Assert.True(Enabled(Menu().UIStore, "Equip_Background"));
        Assert.True(Enabled(Menu().UIInfo, "Coins_Background"));
        Assert.Equal(10, GameData.Coins);
        Assert.Equal(6, GameData.Badges);
        Assert.True(helmet.Equipped);
        // Every step from Start to Finish must be tracked once and in this order, so a skipped,
        // repeated or reordered step fails here.
        Assert.Equal(new object[] { "Start", "1 MainMenu", "2 Locations", "3 Floors", "4 CheckPad", "5 UsePad", "6 KillMob", "7 KillMobs", "8 UseRage",
            "9 DestroyBarrel", "10 MiniBoss", "11 UseHealth", "12 BigBattle", "13 InStore", "14 EquipHelmet", "15 BuyHealth", "16 BackToLocations", "Finish" }, Steps());
        Play.NoErrors();
    }

    /// <summary>
    /// Starting in the Tutorial level jumps straight to step 4. A second Begin only logs a message
    /// and tracks no new step.
    /// </summary>
    [Fact]
    public void WalkthroughStartsInTheTutorialLevel()
    {
        Play.Start("Tutorial");
        Assert.True(Tutorial.Active);
        Send(TutorialMessage.TapMovePad);

        Tutorial.Begin();
        Assert.Contains("Redundant call of Tutorial.Begin.", Play.Log.ToString());
        Assert.Equal(new object[] { "Start", "4 CheckPad" }, Steps());
    }

    /// <summary>
    /// The charge clip's speed is set to 0.5 before the checks, so the expected 4 and 0.5 are for
    /// that speed. The base strike has no end clip, so its end timeout is 0. Passing true to the
    /// constructor makes GetTimeout return 1000000.
    /// </summary>
    [Fact]
    public void AttackTimeoutsFollowTheWeaponClips()
    {
        Play.Start("DungeonPart_1");
        Player player = Player.Instance;
        UnitAttack charge = new UnitAttack("Attack_Charge");
        UnitAttack strike = new UnitAttack("Attack_Base");
        player.Anim.animation["Sword_Attack_Charge"].speed = 0.5f;

        Assert.Equal("Sword_Attack_Charge", charge.GetAnimName(player));
        Assert.Equal("Sword_Attack_Charge_End", charge.GetAnimNameEnd(player));
        Assert.Null(strike.GetAnimNameEnd(player));
        Assert.Equal(4, charge.GetTimeout(player));
        Assert.Equal(0.5f, charge.GetTimeoutEnd(player));
        Assert.Equal(1, strike.GetTimeout(player));
        Assert.Equal(0, strike.GetTimeoutEnd(player));
        Assert.Equal(1000000, new UnitAttack("Attack_Base", true).GetTimeout(player));
    }
}

/*
 * Describes the game's scenes and prefabs in code for the host. Setup fills Engine.Levels with the
 * build list, points Engine.BuildScene at a builder that picks the menu or a level scene by name,
 * and registers the prefabs that scripts fetch with Resources.Load. Setup has to run before the
 * first Application.LoadLevel, because Engine.LoadLevel rejects names missing from Levels and then
 * calls BuildScene. Each scene is a tree of named GameObjects. Scripts reach them through the
 * public fields set here or by name with Utils.FindNode, so renaming a node here breaks the
 * lookups there.
 */
using System;
using UnityEngine;

/// <summary>
/// The engine's part for this game, as its editor project would hold it: the build list, the scenes
/// and the prefabs that the scripts load. Tests reuse it.
/// </summary>
public static class Scenes
{
    public static void Setup()
    {
        Engine.Levels.Add("MainMenu");
        // There are three locations of nine floors each, named location + "Part_" + floor, so
        // Forest floor 4 is ForestPart_4. A level's index is its place in this list, so MainMenu
        // is 0 and DungeonPart_1 is 1.
        foreach (string location in new[] { "Dungeon", "Mountain", "Forest" })
            for (int floor = 1; floor <= 9; floor++)
                Engine.Levels.Add(location + "Part_" + floor);
        Engine.Levels.Add("Cave");
        Engine.Levels.Add("Tutorial");
        // Engine calls this after unloading the old scene. Every name but MainMenu, including
        // Tutorial and Cave, gets the scene from BuildLevel.
        Engine.BuildScene = level =>
        {
            if (level == "MainMenu")
                BuildMainMenu();
            else
                BuildLevel(level);
        };

        // Each prefab is built once here, as an asset, and Resources.Load hands it out under this
        // path.
        Engine.RegisterPrefab("Characters/Player", () =>
        {
            Player player = new GameObject("Player", typeof(Player), typeof(BoxCollider)).GetComponent<Player>();
            player.Damage = 10;
            player.Rage = 100;
            player.Health = player.MaxHealth = 200;
            player.CurWeaponAnimPrefix = "Sword_";
            // Anim is the child Model node, and its Animation holds the attack clips, whose names
            // begin with the Sword_ prefix set just above.
            player.Anim = Node(player.gameObject, "Model", typeof(Animation));
            player.Anim.animation.AddClip("Sword_Attack_Base", 1);
            player.Anim.animation.AddClip("Sword_Attack_Charge", 2);
            player.Anim.animation.AddClip("Sword_Attack_Charge_End", 0.5f);
            return player.gameObject;
        });
        // SpawnActivator below loads this path with type Creature, so it gets the Creature
        // component on the prefab and later instantiates that.
        Engine.RegisterPrefab("Creatures/Womb", () => new GameObject("Womb", typeof(Creature)));
        Engine.RegisterPrefab("BasicScene/GUIGame", () =>
        {
            GameObject hud = new GameObject("GUIGame", typeof(GUIGame));
            Node(hud, "Tip", typeof(UILabel));
            GameObject message = Node(hud, "Message");
            Node(message, "Message_Text", typeof(UILabel));
            // The message window starts hidden; GUIGame.ShowMessage shows it and OnMessageOk hides
            // it again.
            message.SetActive(false);
            Nodes(hud, typeof(UISprite), "Attack_Base", "Attack_Dash", "Attack_Dodge", "Attack_Charge");
            return hud;
        });
        Engine.RegisterPrefab("Effects/ButtonGlow", () => new GameObject("ButtonGlow", typeof(UISprite)));
    }

    static void BuildMainMenu()
    {
        MainMenu menu = new GameObject("MainMenu", typeof(MainMenu)).GetComponent<MainMenu>();
        GameObject root = menu.gameObject;
        Node(root, "PromoAction_Text", typeof(UILabel)).GetComponent<UILabel>().bitmapFont = Node(root, "Font", typeof(UIFont)).GetComponent<UIFont>();

        menu.UIMenu = Node(root, "UIMenu");
        Nodes(menu.UIMenu, typeof(UISprite), "Menu_Play_Pressed");
        Nodes(menu.UIMenu, typeof(BoxCollider), "Menu_Store_Pressed", "Menu_Skills_Pressed", "Menu_Quests_Pressed");

        menu.UILocations = Node(root, "UILocations");
        Nodes(menu.UILocations, typeof(UISprite), "Tutorial_Active", "Dungeon");
        Nodes(menu.UILocations, typeof(BoxCollider), "Back_Background");

        menu.UIFloors = Node(root, "UIFloors");
        Nodes(menu.UIFloors, typeof(BoxCollider), "Back_Background", "Store_Background", "Skills_Background", "Recommended_Buy_Background");
        Nodes(menu.UIFloors, typeof(UISprite), "Back_Pressed", "Normal", "Hard", "Hell");
        Node(Node(Node(menu.UIFloors, "Floors"), "0"), "Floor_Unlocked", typeof(BoxCollider));

        menu.UIStore = Node(root, "UIStore");
        GameObject itemsGrid = Node(menu.UIStore, "ItemsGrid");
        // One cell for each item that Data/Items sells in the store.
        for (int i = 0; i < 3; i++)
        {
            // Cells are named by index 0 to 2, so MainMenu.ScrollTo can find an item's cell by
            // that item's place in Item.GetStoreItems.
            GameObject cell = Node(itemsGrid, i.ToString(), typeof(GUIEvent), typeof(BoxCollider));
            // Cells step down 120 units each, so cell 2 sits at y = -240, and ScrollTo moves the
            // grid to +240 to bring that cell to the top.
            cell.transform.localPosition = new Vector3(0, -120 * i, 0);
            Node(cell, "Item_Selected", typeof(UISprite), typeof(BoxCollider));
        }
        Nodes(menu.UIStore, typeof(BoxCollider), "Back_Background", "Equip_Background", "Upgrade_Background", "Sell_Background", "Buy_Background", "Disassemble_Background");
        Nodes(menu.UIStore, typeof(UISprite), "Back_Pressed", "Equip_Pressed", "Buy_Pressed");

        menu.UIInfo = Node(root, "UIInfo");
        Nodes(menu.UIInfo, typeof(BoxCollider), "Coins_Background", "Badges_Background");
        Nodes(menu.UIInfo, typeof(UILabel), "Coins_Label", "Badges_Label");

        // Only UIMenu and UIInfo start active; MainMenu.Start then chooses between UIMenu and
        // UIFloors.
        menu.UILocations.SetActive(false);
        menu.UIFloors.SetActive(false);
        menu.UIStore.SetActive(false);
    }

    static void BuildLevel(string level)
    {
        RoundManager round = new GameObject("RoundManager", typeof(RoundManager)).GetComponent<RoundManager>();
        round.Decorations = Node(null, "Decorations");
        round.Decorations.SetActive(false);
        round.StartPosition = Node(null, "StartPosition").transform;
        round.StartPosition.position = new Vector3(2, 0, 5);
        Node(null, "InvisibleBarrier", typeof(MeshRenderer), typeof(MeshFilter)).layer = LayerMask.NameToLayer("InvisibleBarrier");

        // The creatures of each wave: a first fight, a group for the charge, the barrel, a miniboss
        // and the door to the next room; there, the big battle.
        SpawnActivator("SpawnActivator1", 1, 3, 0, 1, 0);
        SpawnActivator("SpawnActivator2", 4, 0);

        // Only the tutorial level gets a Points node holding Point1.
        if (level == "Tutorial")
            Node(Node(null, "Points"), "Point1");
    }

    static void SpawnActivator(string name, params int[] waves)
    {
        SpawnActivator activator = new GameObject(name, typeof(SpawnActivator), typeof(BoxCollider)).GetComponent<SpawnActivator>();
        // Each argument is one wave's count of spawn points. SpawnActivator1 gets five waves of 1,
        // 3, 0, 1 and 0 points, and a wave of 0 is a bare Wave node that spawns nothing when its
        // turn comes.
        activator.Waves = new GameObject[waves.Length];
        for (int wave = 0; wave < waves.Length; wave++)
        {
            activator.Waves[wave] = Node(activator.gameObject, "Wave" + wave);
            // Every point gets the same Creature component from the Womb prefab, not a copy of it.
            for (int i = 0; i < waves[wave]; i++)
                Node(activator.Waves[wave], "SpawnPoint" + i, typeof(SpawnPoint)).GetComponent<SpawnPoint>().CreatureToSpawn = (Creature)Resources.Load("Creatures/Womb", typeof(Creature));
        }
    }

    /// <summary>
    /// Creates a GameObject with the given components and hangs it under the parent's transform. A
    /// null parent leaves it a root object, which Engine destroys on the next level load unless it
    /// was kept.
    /// </summary>
    static GameObject Node(GameObject parent, string name, params Type[] components)
    {
        GameObject node = new GameObject(name, components);
        if (parent != null)
            node.transform.parent = parent.transform;
        return node;
    }

    /// <summary>
    /// Creates one child per name, each with the same single component type.
    /// </summary>
    static void Nodes(GameObject parent, Type component, params string[] names)
    {
        foreach (string name in names)
            Node(parent, name, component);
    }
}

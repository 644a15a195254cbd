/*
 * Sets up and tracks one played floor of a location scene. Awake spawns the player, adds shared
 * scene prefabs, hides invisible barriers, preloads creature assets, places the player and reports
 * the map start. Start then defers EndLevelLoading, which starts music, ends the loading screen
 * and notifies the tutorial. During play it keeps the live creature list, collected loot and event
 * names, and CompleteLevel turns them into money, inventory, processed events, statistics and a
 * save. The location name, floor number and creature level all come from the loaded scene's name
 * and build index.
 */
using UnityEngine;
using System.Collections.Generic;

public class RoundManager : MonoBehaviour
{
	/// <summary>
	/// Set in Awake, so the most recently loaded round replaces it.
	/// </summary>
	public static RoundManager Instance;
    public List<Item> CollectedLoot = new List<Item>();
    public List<string> CompleteEvents = new List<string>();

    private List<Creature> _Creatures = new List<Creature>();
	public bool DrawPathFindMap;

    public GameObject Decorations;

    public Transform StartPosition;

	public float CameraRotation;
	public float CameraDistance;

    int _CountDeadCreature;
    private float _StartTime;

    private Dictionary<string, object> _LoactionDataForStatistics;
    public Dictionary<string, object> LoactionDataForStatistics { get { return _LoactionDataForStatistics; } }

    public GameManager.LocationInfo CurLocation { get { return GameManager.Instance.Locations[GetLocationName()];  } }

    /// <summary>
    /// BossFloors is zero-based while floor numbers start at 1, so floor 3 checks index 2.
    /// </summary>
    public bool IsBossFloor { get { return GameManager.Instance.Locations[GetLocationName()].BossFloors.Contains(GetFloorNumber() - 1); } }

    private bool _LevelLoaded;
    public bool LevelLoaded { get { return _LevelLoaded; } }
    void Awake()
	{
		Instance = this;

        // Установка элементов уровня на начальные значения
        GameManager.Instance.transform.position = Vector3.zero;

        // In multiplayer the player is created over the network in group 0.
        if (!Multiplayer.IsActive)
            Player.Instance = ((GameObject)Instantiate(Resources.Load("Characters/Player"))).GetComponent<Player>();
        else
            Player.Instance = ((GameObject)Network.Instantiate(Resources.Load("Characters/Player"), Vector3.zero, Quaternion.identity, 0)).GetComponent<Player>();

        // Добавляем окружение
        Object[] basicLevel = Resources.LoadAll("BasicScene", typeof(GameObject));
        foreach (Object prefab in basicLevel)
		{
			GameObject go = (GameObject)prefab;
            GameObject level = (GameObject)Instantiate(go, go.transform.position, go.transform.rotation);
            level.name = prefab.name;
		}

        int invisibleBarrierLayer = LayerMask.NameToLayer("InvisibleBarrier");
        foreach (GameObject go in FindObjectsOfType(typeof(GameObject)))
        {
            if (go.layer == invisibleBarrierLayer)
            {
                // Only mesh rendering components are removed, so barrier objects stay in the scene
                // but are not drawn.
                Destroy(go.GetComponent<MeshRenderer>());
                Destroy(go.GetComponent<MeshFilter>());
            }
        }

        // Предварительно загружаем мобов, которые могут спавниться на текущем уровне
        List<Creature> creaturesForSpawn = new List<Creature>();
        // Womb is always in the preload list, along with each distinct creature that a spawn point
        // names.
        creaturesForSpawn.Add((Creature)Resources.Load("Creatures/Womb", typeof(Creature)));
        SpawnPoint[] spawnPoints = FindObjectsOfType(typeof(SpawnPoint)) as SpawnPoint[];
        foreach (SpawnPoint sp in spawnPoints)
        {
            if (sp.CreatureToSpawn != null && !creaturesForSpawn.Contains(sp.CreatureToSpawn))
                creaturesForSpawn.Add(sp.CreatureToSpawn);
        }
        foreach (Creature creature in creaturesForSpawn)
        {
            // Loads the prefab, model and ragdoll by the creature's name ahead of play; the loaded
            // results are discarded.
            Resources.Load("Creatures/" + creature.name);
            Resources.Load("Creatures/Models/" + creature.name);
            Resources.Load("Creatures/Ragdolls/" + creature.name);
        }

        // Перемещаем игрока на начальную позицию
        if (StartPosition != null)
        {
            Player.Instance.transform.position = StartPosition.transform.position;
            Player.Instance.transform.rotation = StartPosition.transform.rotation;
        }
        else
        {
            Player.Instance.transform.position = Vector3.zero;
            Player.Instance.transform.rotation = Quaternion.identity;
        }

        // Отправляем статитстику о начале уров
        _LoactionDataForStatistics = new Dictionary<string, object>() { {"map", GetLocationName() + " " + GetFloorNumber() } };
        // Copied so the shared statistics map keeps only the map key.
        Dictionary<string, object> dictionaryStarted = new Dictionary<string, object>(_LoactionDataForStatistics);
        // The count comes from a persistent counter keyed by location and floor.
        dictionaryStarted.Add("count", GameData.ProcessCountedEvent("Started_" + GetLocationName() + "_" + GetFloorNumber(), 1));
        AppMetr.TrackEvent("map_started", dictionaryStarted);

        Utils.SetTimeScale(GetTimeScale());
        _StartTime = Time.time;
    }
    
	void Start()
    {
        Utils.ClearMemory();

        Decorations.SetActive(true);

        // Defers the final loading step by 0.01 seconds.
        Invoke("EndLevelLoading", .01F);
    }

    void EndLevelLoading()
    {
        GameManager.Instance.PlayGameMusic();

        Loading.LevelLoaded();

        // Opening the Tutorial scene starts the tutorial if it is not already running.
        if (!Tutorial.Active && Application.loadedLevelName == "Tutorial")
            Tutorial.Begin();

        if (Tutorial.Active)
            Tutorial.SendMessage(TutorialMessage.LevelLoaded);

        _LevelLoaded = true;
    }

    public void FailLevel()
    {
        AppMetr.TrackEvent("map_failed", LoactionDataForStatistics.Merge(Player.Instance.GetEquipmentForStatistics()));
	}

    public void CompleteLevel()
    {
        // Coin and badge packs become soft and hard currency; every other item goes to the
        // inventory by name and count.
        foreach (Item item in CollectedLoot)
        {
            if (item.Name == "Coins Pack 1")
                GameData.ModifyMoney(item.Count, 0, "Drop");
            else if (item.Name == "Badges Pack 1")
                GameData.ModifyMoney(0, item.Count, "Drop");
            else
                Item.AddInventoryItem(item.Name, item.Count);
        }

        foreach (string eventName in CompleteEvents)
            GameData.ProcessEvent(eventName);

        Dictionary<string, object> statisticsParameters = new Dictionary<string, object>(LoactionDataForStatistics);
        // Elapsed game time in whole seconds since Awake.
        statisticsParameters.Add("time", (int)(Time.time - _StartTime));
        statisticsParameters.Add("count", GameData.ProcessCountedEvent("FloorSuccess_" + GetLocationName() + GetFloorNumber(), 1));
        AppMetr.TrackEvent("map_succes", statisticsParameters.Merge(Player.Instance.GetEquipmentForStatistics()));

        // Saved last, after the money, inventory and event changes.
        GameData.Save();
    }

    public List<Creature> GetCreatures()
	{
		return _Creatures;
	}

	public void AddCreature(Creature creature)
	{
		_Creatures.Add(creature);				
	}
	
	public int GetCreaturesCount()
	{
		return _Creatures.Count;
	}

    public void DeathCreature(Creature creature)
    {
        // The dead count rises even when the creature was not in the list.
        _Creatures.Remove(creature);
        _CountDeadCreature++;
    }

    public string GetLocationName()
    {
        string curLevel = Application.loadedLevelName;
        // Build indexes 1 to 27 are location floor scenes, and their location key is the text
        // before "Part"; any other scene, such as index 0 or 28, uses its full name.
        if (Application.loadedLevel > 0 && Application.loadedLevel <= 27)
            return curLevel.Substring(0,curLevel.IndexOf("Part"));
        else  
            return curLevel;
    }
    public int GetFloorNumber()
    {
        string curLevel = Application.loadedLevelName;
        if (Application.loadedLevel > 0 && Application.loadedLevel <= 27)
            return int.Parse(curLevel.Substring(curLevel.IndexOf("Part")+ 5, 1));
        else
            return 1;

    }
    
    public int GetCreaturesLevel()
    {
        int level = Application.loadedLevel;
        int returnlvl = 1;
        // Nine build indexes per tier: 1–9 rise by 1, 10–18 by 2 from 20, and 19–27 by 3 from 57,
        // with flat bonuses for Hard and Hell. Example: index 12 gives 20 + 2·2 = 24, or 44 on
        // Hard; index 27 gives 81, matching index 28's base.
        if (level > 0 && level <= 9)
        {
            returnlvl = level;
            if (GameData.Difficulty == DifficultyMode.Hard)
                returnlvl += 14;
            else if (GameData.Difficulty == DifficultyMode.Hell)
                returnlvl += 40;
        }
        else if (level > 9 && level <= 18)
        {
            returnlvl = 20 + (level - 10) * 2;
            if (GameData.Difficulty == DifficultyMode.Hard)
                returnlvl += 20;
            else if (GameData.Difficulty == DifficultyMode.Hell)
                returnlvl += 56;
        }
        else if (level > 18 && level <= 27)
        {
            returnlvl = 57 + (level - 19) * 3;
            if (GameData.Difficulty == DifficultyMode.Hard)
                returnlvl += 20;
            else if (GameData.Difficulty == DifficultyMode.Hell)
                returnlvl += 100;
        }
        else if (level == 28)
        {
            // Index 28 is fixed at 81, or 181 on Hard and 281 on Hell.
            returnlvl = 81;
            if (GameData.Difficulty == DifficultyMode.Hard)
                returnlvl += 100;
            else if (GameData.Difficulty == DifficultyMode.Hell)
                returnlvl += 200;
                
        }
        else if (level == 29)
        {
            // Index 29, like any index outside these ranges, gives level 1 regardless of
            // difficulty.
            return 1;
        }
        return returnlvl;
    }
    public int GetLootLevel()
    {
        // The loot level equals the scene's build index.
        return Application.loadedLevel;
    }
    public float GetTimeScale()
    {
        return 1;
    }
}

/*
 * Keeps one persistent game-wide object that holds the location table, starts platform services
 * once in Awake, and moves between the main menu and game scenes with matching music. Locations
 * form a chain through ParentLocation, so a location opens only after every floor of its parent is
 * recorded in GameData progress and the player's level is high enough. Menu and game music both go
 * through SoundManager. Game tracks rotate through a self-rescheduling Invoke, which PlayMenuMusic
 * and PlayGameMusic cancel before playing. Remote analytics commands arrive as JSON strings and
 * can grant currency or change BalanceType, with the change reported back.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using JsonFx.Json;

public class GameManager : MonoBehaviour
{
    public	static int GameLevel = 0;
    public class LocationInfo
    {
        public int FloorsCount = 1;
        public string ParentLocation = null;
        public int Difficulty = 1;
        public int PlayerLevel = 0;
        public bool TutorialLocation = false;
        /// <summary>
        /// Zero-based floor indexes; RoundManager.IsBossFloor subtracts one from the scene's floor
        /// number before looking here.
        /// </summary>
        public List<int> BossFloors = new List<int>();
        public int DailyBonus = 0;

        public bool Opened
        {
            get
            {
                // While the tutorial hides the location list, only the tutorial location counts as
                // open; outside that case the tutorial location never opens.
                if (Tutorial.Active && !Tutorial.ShowLocations())
                    return TutorialLocation;

                // Example: Mountain opens once the Dungeon progress array has at least 9 entries
                // and GameData.Level is at least 0; Village also needs level 999, and Dungeon has
                // no parent so only the level check applies.
                return (ParentLocation == null ||
                        GameData.GetLocationProgress(ParentLocation).Length >= GameManager.Instance.Locations[ParentLocation].FloorsCount) &&
                        GameData.Level >= PlayerLevel &&
                        !TutorialLocation;
            }
        }
    }
    /// <summary>
    /// Keys must match the ParentLocation strings and the location names
    /// RoundManager.GetLocationName returns, since both index this table directly and a missing key
    /// throws.
    /// </summary>
    internal Dictionary<string, LocationInfo> Locations = new Dictionary<string, LocationInfo>() {
        { "Dungeon", new LocationInfo(){FloorsCount = 9, Difficulty=1, DailyBonus=250, BossFloors = new List<int>() { 2, 5, 8 } } },
        { "Mountain", new LocationInfo(){FloorsCount = 9, ParentLocation="Dungeon", Difficulty=2, DailyBonus=500, BossFloors = new List<int>() { 2, 5, 8 } } },
		{ "Forest", new LocationInfo(){FloorsCount = 9, ParentLocation="Mountain", Difficulty=3, DailyBonus=1000, BossFloors = new List<int>() { 2, 5, 8 } } },
		{ "Village", new LocationInfo(){FloorsCount = 9, ParentLocation="Forest", Difficulty=4, PlayerLevel=999, DailyBonus=2000} },
        { "Cave", new LocationInfo(){FloorsCount = 1, PlayerLevel=999, Difficulty=3, BossFloors = new List<int>() { 0}} },
        { "Tutorial", new LocationInfo(){TutorialLocation=true } }
    };
    /// <summary>
    /// Maps a numeric index to the same keys used in Locations.
    /// </summary>
    internal Dictionary<int, string> LocationKeys = new Dictionary<int, string>() {
        {0, "Dungeon"},
        {1, "Mountain"},
		{2, "Forest"},
		{3, "Village"},
        {4, "Cave"},
        {5, "Tutorial" }
	};

    string _MenuMusic = "Sound/menu";
    string[] _GameMusic = {"Sound/sdtrk", "Sound/stdrk2"};
    int _GameMusicIndex = 0;
    string _CurrentLevel = string.Empty;
    private static GameManager _Instance;
    /// <summary>
    /// Stays MaxValue until the first pause, so a resume without a recorded pause gives a negative
    /// span and tracks no new session.
    /// </summary>
    private DateTime _PauseTime = DateTime.MaxValue;

    /// <summary>
    /// A remote setOptions command only ever assigns 1 or 2 here.
    /// </summary>
    public int BalanceType = 1;

    public static GameManager Instance
    {
        get 
        {
            // Creates a persistent object on first access if no GameManager has run Awake yet;
            // Awake on the new component already stores itself here during AddComponent.
            if (_Instance == null)
            {
                _Instance = new GameObject("GameManager").AddComponent<GameManager>();

                DontDestroyOnLoad(_Instance.gameObject);
            }

            return _Instance;
        }
    }

    void Awake()
    {
        // A scene-placed GameManager replaces any instance stored earlier.
        _Instance = this;

        Screen.sleepTimeout = SleepTimeout.NeverSleep;

        FPSCounter.Disabled = true;

        gameObject.AddComponent<DataParser>();

        PaymentManager.Initialize();

        AppMetrCommandListener appMetrCommandListener = new GameObject().AddComponent<AppMetrCommandListener>();

        DontDestroyOnLoad(appMetrCommandListener);

        // Remote commands reach AppMetrCommand through this static event.
        AppMetrCommandListener.OnCommand += AppMetrCommand;

        // Properties and the session are sent only from the callback passed to Setup.
        AppMetr.Setup("YOUR_APPMETR_TOKEN", () => {
            AppMetr.AttachProperties();
            AppMetr.TrackSession();
        });

        GameData.Initialize();

        // Ragdolls, creatures and invisible barriers skip these collisions, and creatures also
        // pass through each other.
        Physics.IgnoreLayerCollision(LayerMask.NameToLayer("Ragdoll"), LayerMask.NameToLayer("Player"), true);
        Physics.IgnoreLayerCollision(LayerMask.NameToLayer("Creature"), LayerMask.NameToLayer("Ragdoll"), true);
        Physics.IgnoreLayerCollision(LayerMask.NameToLayer("Creature"), LayerMask.NameToLayer("Creature"), true);
        Physics.IgnoreLayerCollision(LayerMask.NameToLayer("Ragdoll"), LayerMask.NameToLayer("InvisibleBarrier"), true);
        Physics.IgnoreLayerCollision(LayerMask.NameToLayer("Creature"), LayerMask.NameToLayer("InvisibleBarrier"), true);

        Application.targetFrameRate = 60;
    }

    void OnApplicationPause(bool pause)
    {
        if (pause)
            _PauseTime = DateTime.Now;
        else
        { 
            TimeSpan span = DateTime.Now - _PauseTime;
            // Example: a 16-minute absence gives Minutes 16 and tracks a new session, while 15
            // minutes 59 seconds does not; any full hour or day also counts.
            if (span.Days > 0 || span.Hours > 0 || span.Minutes > 15)
                AppMetr.TrackSession();
        }
    }

    void Start()
    {
        // When the game starts directly in a game scene, the manager records that scene instead of
        // starting menu music.
        if (Application.loadedLevelName != "MainMenu")
            _CurrentLevel = Application.loadedLevelName;
        else
            PlayMenuMusic();
    }

    public void StartMainMenu()
	{
		StartCoroutine(StartMainMenuProcess());
	}

	IEnumerator StartMainMenuProcess()
	{
		// The time scale reset and scene load run only after the fade coroutine finishes.
		yield return StartCoroutine(AutoFade.FadeScreenProcess(0.4f, 0.2f, 0.4f, Color.black));

        Utils.SetTimeScale(1);

        Utils.ClearMemory();

        PlayMenuMusic();

        // Keeps a location already requested; otherwise the menu reopens on the location just
        // played, which needs RoundManager.Instance to exist.
        if (MainMenu.OpenLocationOnStart == string.Empty)
            MainMenu.OpenLocationOnStart = RoundManager.Instance.GetLocationName();

        Application.LoadLevel("MainMenu");
	}

	public void StartNewGame(string levelName)
	{
        SoundManager.Instance.StopAllMusic();

        _CurrentLevel = levelName;

        Loading.LoadLevel(_CurrentLevel);
	}

	public void PlayMenuMusic()
	{
        // Stops the pending track rotation so it cannot switch away from menu music later.
        CancelInvoke("ChangeGameMusic");

        SoundManager.Instance.PlayMusic(_MenuMusic, true);
	}

	public void PlayGameMusic()
	{
        CancelInvoke("ChangeGameMusic");

        // Picks a random starting track; ChangeGameMusic then alternates from it.
        _GameMusicIndex = UnityEngine.Random.Range(0, _GameMusic.Length);

        ChangeGameMusic();
	}

    void ChangeGameMusic()
    {
        AudioClip clip = SoundManager.Instance.PlayMusic(_GameMusic[_GameMusicIndex], true);
        // Schedules the next switch after four plays of the looped clip; a failed load leaves
        // nothing scheduled, so rotation stops. Example: with index 1 the second track plays and
        // the index wraps to (1+1)%2 = 0.
        if (clip != null)
            Invoke("ChangeGameMusic", 4 * clip.length);
        _GameMusicIndex = (_GameMusicIndex + 1) % _GameMusic.Length;
    }

    void AppMetrCommand(string command)
    {
        try
        {
            Dictionary<string, object> commandDictionary = JsonReader.Deserialize<Dictionary<string, object>>(command);

            string commandID = GetCommandValue<string>(commandDictionary, "commandId");
            string type = GetCommandValue<string>(commandDictionary, "type");
            Dictionary<string, object> properties = GetCommandValue<Dictionary<string, object>>(commandDictionary, "properties");

            // Commands missing an id, a type or a properties object of the exact expected type are
            // ignored.
            if (commandID == null || type == null || properties == null)
                return;

            if (type == "present")
            {
                int softCurrency = GetCommandValue<int>(properties, "soft_currency");
                int hardCurrency = GetCommandValue<int>(properties, "hard_currency");
                // Each nonzero amount goes through its own ModifyMoney call, and an open menu, if
                // one exists, is told to refresh.
                if (softCurrency != 0 || hardCurrency != 0)
                {
                    if (softCurrency != 0)
                        GameData.ModifyMoney(softCurrency, 0, "AppMetr command");
                    if (hardCurrency != 0)
                        GameData.ModifyMoney(0, hardCurrency, "AppMetr command");

                    MainMenu mainMenu = (MainMenu)FindObjectOfType(typeof(MainMenu));
                    if (mainMenu != null)
                        mainMenu.SendMessage("RefreshInfo");
                }
            }
            else if (type == "setOptions")
            {
                if (properties.ContainsKey("balance_type"))
                {
                    int oldValue = BalanceType;
                    int currentValue = BalanceType;
                    int requestedValue = GetCommandValue<int>(properties, "balance_type");
                    // Example: with an old value of 1, a request for 3 keeps 1, and the report
                    // still carries the requested 3.
                    if (requestedValue == 1 || requestedValue == 2)
                        currentValue = requestedValue;
                    BalanceType = currentValue;

                    Dictionary<string, object> dictionary = new Dictionary<string, object>();
                    dictionary.Add("option", "balance_type");
                    dictionary.Add("oldValue", oldValue);
                    dictionary.Add("currentValue", currentValue);
                    dictionary.Add("requestedValue", requestedValue);
                    // The report is tied to the incoming command id.
                    AppMetr.TrackOptions(dictionary, commandID);
                }
            }
        }
        catch (Exception ex)
        {
            // Malformed JSON and errors from the handlers are logged, and the command is dropped.
            Debug.LogException(ex);
        }
    }

    private T GetCommandValue<T>(Dictionary<string, object> dict, string key)
    {
        if (dict.ContainsKey(key))
        {
            object value = dict[key];
            // Returns the value only when its runtime type is exactly T, with no numeric
            // conversion; a missing key or another type yields default(T), so an absent currency
            // reads as 0.
            if (value.GetType() == typeof(T))
                return (T)value;
        }
        return default(T);
    }
}

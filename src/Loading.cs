using UnityEngine;

/// <summary>
/// The loading screen that covers a level change until the level reports that it has loaded.
/// </summary>
public static class Loading
{
    private static GameObject _Screen;

    public static void LoadLevel(string levelName)
    {
        _Screen = new GameObject("Loading", typeof(UILabel));
        _Screen.GetComponent<UILabel>().text = "Loading...";
        Object.DontDestroyOnLoad(_Screen);

        Application.LoadLevel(levelName);
    }

    public static void LevelLoaded()
    {
        if (_Screen != null)
            Object.Destroy(_Screen);
    }
}

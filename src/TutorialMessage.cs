/// <summary>
/// What the game reports to the first-play walkthrough (Tutorial.SendMessage).
/// </summary>
public enum TutorialMessage
{
    None,
    LevelLoaded,
    TapMovePad,
    SpawnActivated,
    UseRage,
    DestroyBarrel,
    UseHealth
}

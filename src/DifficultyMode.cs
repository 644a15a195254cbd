/// <summary>
/// Difficulty choices; GameData saves them as ints, so Normal (0) is the default.
/// </summary>
public enum DifficultyMode
{
    Normal,
    Hard,
    Hell
}

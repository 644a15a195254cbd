/// <summary>
/// There is no multiplayer in this game: rounds are played locally.
/// </summary>
public static class Multiplayer
{
    public static bool IsActive = false;
}

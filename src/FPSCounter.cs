/// <summary>
/// Holds only a public Disabled flag, which starts false.
/// </summary>
public static class FPSCounter
{
    public static bool Disabled = false;
}

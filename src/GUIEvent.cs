using UnityEngine;

/// <summary>
/// Marks a menu button. Inactive turns one button off, DisableInput all of them.
/// </summary>
public class GUIEvent : MonoBehaviour
{
    public static bool DisableInput = false;

    public bool Inactive = false;
}

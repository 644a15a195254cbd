/*
 * Holds the player's combat values and attack model, which the Player prefab in Scenes sets, and
 * reports the names of the equipped inventory items.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class Player : MonoBehaviour
{
    public static Player Instance;

    public int Damage;
    public int Rage;
    public int Health;
    public int MaxHealth;
    public string CurWeaponAnimPrefix = string.Empty;
    /// <summary>
    /// The model whose animation plays the attacks.
    /// </summary>
    public GameObject Anim;

    /// <summary>
    /// With items A and C equipped this gives { equipment: "A,C" }; with none equipped the value is
    /// an empty string.
    /// </summary>
    public Dictionary<string, object> GetEquipmentForStatistics()
    {
        return new Dictionary<string, object>() {
            { "equipment", string.Join(",", GameData.Inventory.Where(item => item.Equipped).Select(item => item.Name).ToArray()) }
        };
    }
}

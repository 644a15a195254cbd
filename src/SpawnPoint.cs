/*
 * Marks where SpawnActivator spawns a creature: it copies CreatureToSpawn at this object's
 * position and rotation.
 */
using UnityEngine;

public class SpawnPoint : MonoBehaviour
{
    public Creature CreatureToSpawn;
}

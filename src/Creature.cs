/*
 * Marks a spawnable creature; SpawnPoint names one and SpawnActivator instantiates it.
 */
using UnityEngine;

public class Creature : MonoBehaviour
{
}

using UnityEngine;

/// <summary>
/// Spawns its waves one after another: each wave is an object whose spawn points give the creatures.
/// </summary>
public class SpawnActivator : MonoBehaviour
{
    public GameObject[] Waves = new GameObject[0];

    int _NextWave = 0;

    void SpawnNextWave()
    {
        if (_NextWave >= Waves.Length)
            return;

        foreach (SpawnPoint spawnPoint in Waves[_NextWave++].transform.GetComponentsInChildren<SpawnPoint>())
        {
            Creature creature = (Creature)Instantiate(spawnPoint.CreatureToSpawn, spawnPoint.transform.position, spawnPoint.transform.rotation);
            RoundManager.Instance.AddCreature(creature);
        }
    }

    void OnTriggerEnter(Collider other)
    {
        if (other.GetComponent<Player>() == null)
            return;

        if (Tutorial.Active)
            Tutorial.SendMessage(TutorialMessage.SpawnActivated, this);
        else
            SpawnNextWave();
    }
}

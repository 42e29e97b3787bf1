/*
 * Create spawns through every SpawnPoint on the block or any descendant of it.
 */
using UnityEngine;

public class LevelBlock : MonoBehaviour
{
    public void Create()
    {
        foreach (SpawnPoint point in GetComponentsInChildren<SpawnPoint>())
        {
            point.Spawn();
        }
    }
}

/*
 * A spawn point that marks itself as loot before base setup.
 */
using UnityEngine;


public class LootSpawner : SpawnPoint
{

    public override void Awake()
    {
        type = SpawnType.Loot;
        base.Awake();
    }
}

/*
 * Builds in code the scene that an editor would hold. Placeholder prefabs go under an inactive
 * holder, the spawn catalogue is filed with Resources.Set, and an A* object is added. A level
 * generator is then created inactive, given its block prefabs, and only then activated, so the
 * engine wakes it with every field already set. Main prints each generated block with the children
 * it spawned, then the generator's balance counters and the size of the grid graph.
 */
using System;
using Pathfinding;
using UnityEngine;

// Does the engine's part: builds the scene that the editor would hold and lets the engine wake the
// level generator, then prints the level. The prefabs are blank placeholders for the missing art.
public static class Program
{
    public const string SpawnObjectsPath = "Prefabs/LevelGenerator/SpawnObjects";

    static void Main()
    {
        LevelGenerator generator = CreateScene();

        foreach (Transform block in generator.transform)
        {
            Console.WriteLine(block.gameObject.name + " at " + block.position + " facing " + block.forward);
            foreach (Transform child in block)
            {
                // Children that carry a SpawnPoint are skipped; what remains was spawned into the
                // block, because Spawn re-parents each clone to the point's parent.
                if (child.GetComponent<SpawnPoint>() == null)
                {
                    Console.WriteLine("    " + child.gameObject.name + " at " + child.position);
                }
            }
        }
        Console.WriteLine("globalBalanceLevel " + generator.globalBalanceLevel + ", obstacleCounter " + generator.obstacleCounter);
        GridGraph graph = AstarPath.active.astarData.gridGraph;
        Console.WriteLine("graph " + graph.width + " x " + graph.depth + " nodes of " + graph.nodeSize + " around " + graph.center);
    }

    // Prefabs are kept under an inactive holder, so the engine never wakes them; their clones wake.
    public static LevelGenerator CreateScene()
    {
        var prefabs = new GameObject("Prefabs");
        prefabs.SetActive(false);

        // Enemy and boss are filed as Undefined, yet the tests find them under Enemy and Boss, so
        // the controllers added to them matter.
        GameObject enemy = SpawnObjectPrefab(prefabs, "Enemy", SpawnType.Undefined, SpawnScale.Small);
        enemy.AddComponent<EnemyController>();
        GameObject boss = SpawnObjectPrefab(prefabs, "Boss", SpawnType.Undefined, SpawnScale.Large);
        boss.AddComponent<BossController>();
        Resources.Set(SpawnObjectsPath, enemy, boss,
            SpawnObjectPrefab(prefabs, "Trap", SpawnType.Trap, SpawnScale.Small),
            SpawnObjectPrefab(prefabs, "Loot", SpawnType.Loot, SpawnScale.Small));

        // The object is active, so AstarPath wakes at once and sets AstarPath.active before the
        // generator is woken below.
        new GameObject("A*").AddComponent<AstarPath>();

        var go = new GameObject("LevelGenerator");
        // Activating the object wakes the generator. Keeping it inactive until the prefab fields
        // are filled means Awake sees them.
        go.SetActive(false);
        LevelGenerator generator = go.AddComponent<LevelGenerator>();
        // Each slot holds a one-element array. Start and Straight carry an enemy point, Left and
        // Right a trap point, and only Stop a large boss point.
        generator.startPrefab = BlockPrefab(prefabs, "Start", SpawnType.Enemy, SpawnScale.Small);
        generator.straightPrefab = BlockPrefab(prefabs, "Straight", SpawnType.Enemy, SpawnScale.Small);
        generator.leftPrefab = BlockPrefab(prefabs, "Left", SpawnType.Trap, SpawnScale.Small);
        generator.rightPrefab = BlockPrefab(prefabs, "Right", SpawnType.Trap, SpawnScale.Small);
        generator.stopPrefab = BlockPrefab(prefabs, "Stop", SpawnType.Boss, SpawnScale.Large);
        go.SetActive(true);
        return generator;
    }

    /// <summary>
    /// The holder sits at the origin with no rotation, so the world position set here also equals
    /// the local position.
    /// </summary>
    static GameObject Prefab(GameObject parent, string name, Vector3 position)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform);
        go.transform.position = position;
        return go;
    }

    static GameObject SpawnObjectPrefab(GameObject prefabs, string name, SpawnType type, SpawnScale scale)
    {
        SpawnObject spawnObject = Prefab(prefabs, name, Vector3.zero).AddComponent<SpawnObject>();
        spawnObject.type = type;
        spawnObject.scale = scale;
        return spawnObject.gameObject;
    }

    // A block with a spawn point of the given slot and a loot spawner.
    static LevelBlock[] BlockPrefab(GameObject prefabs, string name, SpawnType type, SpawnScale scale)
    {
        GameObject block = Prefab(prefabs, name, Vector3.zero);
        // The spawn point and the loot spawner sit at different offsets, so the clones they spawn
        // do not share a position.
        SpawnPoint point = Prefab(block, "SpawnPoint", new Vector3(0.25f, 0, 0)).AddComponent<SpawnPoint>();
        point.type = type;
        point.scale = scale;
        Prefab(block, "LootSpawner", new Vector3(-0.25f, 0, 0.25f)).AddComponent<LootSpawner>();
        return new[] { block.AddComponent<LevelBlock>() };
    }
}

/*
 * xUnit tests that build the example scene with Program.CreateScene; activating it wakes the
 * generator, which lays out a level. The tests then check the result: block order and count,
 * placement inside the scanned grid, regeneration, Validate's refusals and corrections, the
 * balancing values per stage, the spawn catalogue, spawn weights and the array shuffle.
 * Random.InitState seeds make the runs that depend on random choices repeatable. The test that
 * raises GameManager.Stage restores it, because later scenes read that shared static.
 */
using System.Collections.Generic;
using System.Linq;
using Pathfinding;
using UnityEngine;
using Xunit;

public class LevelGeneratorTests
{
    /// <summary>
    /// Enumerating the generator's transform yields its direct children, the placed blocks, in the
    /// order they were attached.
    /// </summary>
    static Transform[] Blocks(LevelGenerator generator) => generator.transform.Cast<Transform>().ToArray();

    // What a block's points spawned: its children that are not spawn points.
    static Transform[] Spawned(Transform block) => block.Cast<Transform>().Where(child => child.GetComponent<SpawnPoint>() == null).ToArray();

    /// <summary>
    /// The example catalogue has one prefab per type, so the random pick returns that prefab
    /// whenever the slot is filled.
    /// </summary>
    static SpawnObject Catalogued(LevelGenerator generator, SpawnType type, SpawnScale scale) => generator.GetRndSpawnObject(type, scale, AmbientType.Default);

    [Fact]
    public void WakingTheGeneratorPlacesAStartToStopLevelInsideTheGraph()
    {
        UnityEngine.Random.InitState(1);
        LevelGenerator generator = Program.CreateScene();

        Transform[] blocks = Blocks(generator);
        Assert.Equal(11, blocks.Length);
        Assert.Equal(11, generator.countBlocks);
        Assert.Equal("Start(Clone)", blocks[0].gameObject.name);
        Assert.Equal("Stop(Clone)", blocks[^1].gameObject.name);
        Assert.All(blocks[1..^1], block => Assert.DoesNotContain(block.gameObject.name, new[] { "Start(Clone)", "Stop(Clone)" }));

        GridGraph graph = AstarPath.active.astarData.gridGraph;
        // The grid's node count matches its size, so the graph was scanned after it was sized.
        Assert.Equal(graph.width * graph.depth, graph.nodes.Length);
        foreach (Transform block in blocks)
        {
            // Each block must lie within the span of node positions along x and along z.
            Assert.InRange(block.position.x, graph.nodes.Min(node => node.x), graph.nodes.Max(node => node.x));
            Assert.InRange(block.position.z, graph.nodes.Min(node => node.z), graph.nodes.Max(node => node.z));
        }
    }

    [Fact]
    public void GeneratingAgainLeavesOnlyTheNewBlocks()
    {
        LevelGenerator generator = Program.CreateScene();
        Transform[] old = Blocks(generator);

        // Regenerating must remove the first level's blocks. Afterwards the children are exactly
        // countBlocks, and none of the old transforms remain among them.
        generator.GenerateLevel();

        Assert.Equal(generator.countBlocks, generator.transform.childCount);
        Assert.Empty(Blocks(generator).Intersect(old));
    }

    [Fact]
    public void ValidateRefusesMissingPrefabsEqualSidesAndOffsetsOutOfRange()
    {
        LevelGenerator generator = Program.CreateScene();
        LevelBlock[] straight = generator.straightPrefab;
        // An empty prefab array fails, and so does an array holding a null. Putting back the
        // original array passes.
        generator.straightPrefab = new LevelBlock[0];
        Assert.False(generator.Validate());
        generator.straightPrefab = new LevelBlock[] { straight[0], null };
        Assert.False(generator.Validate());
        generator.straightPrefab = straight;
        Assert.True(generator.Validate());

        generator.stopSide = generator.startSide;
        Assert.False(generator.Validate());
        generator.stopSide = Side.Right;
        // At level 2 an offset of 3 passes and 4 is refused, which fits the four segments per side
        // that the layout test describes for that level.
        generator.level = 2;
        generator.offsetStop = 4;
        Assert.False(generator.Validate());
        generator.offsetStop = 3;
        Assert.True(generator.Validate());
    }

    [Fact]
    public void ValidateForcesTheGridToAPowerOfTwoAndClampsTheLevel()
    {
        LevelGenerator generator = Program.CreateScene();
        // 48 is not a power of two. Validate still passes, logs a warning mentioning it and lowers
        // dimGrid to 32.
        generator.dimGrid = 48;
        Assert.Contains("power of two", RandomLevelTests.Logged(() => Assert.True(generator.Validate())));
        Assert.Equal(32, generator.dimGrid);

        // Level 9 with offset 40 is refused. With offset 0 it passes, keeps the grid at 64 and
        // clamps the level to 5, and generation then logs no error.
        generator.level = 9;
        generator.dimGrid = 64;
        generator.offsetStop = 40;
        Assert.False(generator.Validate());
        generator.offsetStop = 0;
        Assert.DoesNotContain("power of two", RandomLevelTests.Logged(() => Assert.True(generator.Validate())));
        Assert.Equal(64, generator.dimGrid);
        Assert.Equal(5, generator.level);

        Assert.DoesNotContain("Error", RandomLevelTests.Logged(generator.GenerateLevel));
        Assert.Equal(11, generator.countBlocks);
    }

    [Fact]
    public void ValidateWarnsWhenASmallerScaleWeighsMorePerSlot()
    {
        LevelGenerator generator = Program.CreateScene();
        Assert.DoesNotContain("stronger", RandomLevelTests.Logged(() => Assert.True(generator.Validate())));
        // A small-scale weight of 2 raises a warning containing stronger, but it does not make
        // Validate fail.
        generator.spawnWeight[SpawnScale.Small] = 2f;
        Assert.Contains("stronger", RandomLevelTests.Logged(() => Assert.True(generator.Validate())));
    }

    [Fact]
    public void DifficultyThreeSetsTheBalancingValues()
    {
        // The stage must be set before the scene is built, because the generator reads it when it
        // wakes. At stage 3, GetGoalAvgWeight equals goalAvgWeight, 5.5, divided by 3, checked to
        // five places.
        GameManager.Stage = 3;
        try
        {
            LevelGenerator generator = Program.CreateScene();
            Assert.Equal(5.5f, generator.goalAvgWeight);
            Assert.Equal(1f / 3, generator.obstacleBalanceWeight);
            Assert.Equal(10f / 3, generator.upgradeSteepness);
            Assert.Equal(5.5f / 3, generator.GetGoalAvgWeight(), 5);
            Assert.Equal(13, generator.countBlocks);
        }
        finally
        {
            GameManager.Stage = 1;
        }
    }

    [Fact]
    public void TheCatalogueSortsSpawnObjectsByTheirTypeAfterInit()
    {
        LevelGenerator generator = Program.CreateScene();
        Assert.Equal("Enemy", Catalogued(generator, SpawnType.Enemy, SpawnScale.Small).gameObject.name);
        Assert.Equal("Trap", Catalogued(generator, SpawnType.Trap, SpawnScale.Small).gameObject.name);
        SpawnObject boss = Catalogued(generator, SpawnType.Boss, SpawnScale.Large);
        Assert.Equal("Boss", boss.gameObject.name);

        // A boss that also carries an enemy controller stays a boss, and loading again adds no duplicates.
        boss.gameObject.AddComponent<EnemyController>();
        generator.LoadSpawnObjects();
        Assert.Single(generator.spawnObj[(int)SpawnType.Boss, (int)SpawnScale.Large, 0]);
        Assert.Empty(generator.spawnObj[(int)SpawnType.Enemy, (int)SpawnScale.Large, 0]);

        // none starts non-null, so the assertion below proves the lookup returned null for an
        // empty Deco slot after logging not available.
        SpawnObject none = boss;
        Assert.Contains("not available", RandomLevelTests.Logged(() => none = Catalogued(generator, SpawnType.Deco, SpawnScale.Small)));
        Assert.Null(none);
    }

    [Fact]
    public void ObstaclesWeighNegativelyScaledByTheObstacleWeight()
    {
        LevelGenerator generator = Program.CreateScene();
        // With an obstacle weight of 0.5, the small trap weighs -0.5 and the large boss -5. The
        // small enemy keeps its weight of 1, so only obstacles are scaled.
        generator.obstacleBalanceWeight = 0.5f;
        Assert.Equal(-0.5f, Catalogued(generator, SpawnType.Trap, SpawnScale.Small).GetWeight());
        Assert.Equal(-5f, Catalogued(generator, SpawnType.Boss, SpawnScale.Large).GetWeight());
        Assert.Equal(1f, Catalogued(generator, SpawnType.Enemy, SpawnScale.Small).GetWeight());

        Assert.Equal(0f, SpawnObject.GetWeight(SpawnScale.Large, SpawnType.Boss));
        Assert.Equal(0f, SpawnObject.GetWeight(SpawnScale.Large, SpawnType.Deco));
        Assert.Equal(-2f, SpawnObject.GetWeight(SpawnScale.Medium, SpawnType.Undefined));
        Assert.Equal(4f, SpawnObject.GetWeight(SpawnScale.Medium, SpawnType.Loot));
    }

    [Fact]
    public void EachBlockSpawnsFromTheCatalogueWithinTheRotationCone()
    {
        UnityEngine.Random.InitState(2);
        LevelGenerator generator = Program.CreateScene();

        var names = new List<string>();
        foreach (Transform block in Blocks(generator))
        {
            Transform[] spawned = Spawned(block);
            // Each block's spawn point and loot spawner both fire in this seeded run, giving two
            // spawned children, one of them Loot.
            Assert.Equal(2, spawned.Length);
            Assert.Contains("Loot(Clone)", spawned.Select(child => child.gameObject.name));
            // The spawned clones no longer carry a SpawnObject component.
            Assert.All(spawned, child => Assert.Null(child.GetComponent<SpawnObject>()));
            // The cone of 0.5 keeps the spawn within a quarter turn of the point's facing.
            Assert.All(spawned, child => Assert.True(child.forward.x * block.forward.x + child.forward.z * block.forward.z > -0.001f));
            names.AddRange(spawned.Select(child => child.gameObject.name));
        }

        // At stage 1 enemies and loot weigh 1, traps -1 and the large boss -10.
        int Count(string name) => names.Count(spawnedName => spawnedName == name + "(Clone)");
        // Only the Stop block has a Boss point, and exactly one Stop is placed.
        Assert.Equal(1, Count("Boss"));
        Assert.Equal(Count("Trap") + Count("Boss"), generator.obstacleCounter);
        // For example, 6 enemies, 11 loot, 4 traps and 1 boss give 6 + 11 - 4 - 10 = 3.
        Assert.Equal(Count("Enemy") + Count("Loot") - Count("Trap") - 10 * Count("Boss"), generator.globalBalanceLevel);
    }

    [Fact]
    public void APointWithNothingToPickOrAZeroProbabilitySpawnsNothing()
    {
        LevelGenerator generator = Program.CreateScene();
        SpawnObject[] catalogue = Resources.LoadAll<SpawnObject>(Program.SpawnObjectsPath);
        // Loot is removed from the catalogue, so the level generated below must contain no Loot
        // clone.
        Resources.Set(Program.SpawnObjectsPath, catalogue.Where(spawnObject => spawnObject.type != SpawnType.Loot).Select(spawnObject => spawnObject.gameObject).ToArray());
        // Random.value is never below 0, so a probability of 0 makes Spawn return before any trap
        // is instantiated.
        Catalogued(generator, SpawnType.Trap, SpawnScale.Small).instantiateProbability = 0;

        generator.GenerateLevel();

        foreach (Transform block in Blocks(generator))
        {
            string[] spawned = Spawned(block).Select(child => child.gameObject.name).ToArray();
            Assert.DoesNotContain("Loot(Clone)", spawned);
            Assert.DoesNotContain("Trap(Clone)", spawned);
        }
        // Only the boss is counted, so the counter starts afresh for the regenerated level.
        Assert.Equal(1, generator.obstacleCounter);
    }

    [Fact]
    public void RandomizeArrayShufflesIntoEveryOrder()
    {
        var orders = new HashSet<string>();
        // Shuffling three values under 200 seeds must always give a permutation, and all 3! = 6
        // orders must appear.
        for (int seed = 0; seed < 200; seed++)
        {
            UnityEngine.Random.InitState(seed);
            int[] array = { 1, 2, 3 };
            LevelGenerator.RandomizeArray(array);
            Assert.Equal(new[] { 1, 2, 3 }, array.OrderBy(value => value));
            orders.Add(string.Join(",", array));
        }
        Assert.Equal(6, orders.Count);
    }
}

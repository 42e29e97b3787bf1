/*
 * Builds a playable level at runtime. Awake checks the inspector setup with Validate, derives the
 * difficulty values from the game stage and calls GenerateLevel. GenerateLevel destroys the old
 * children and sorts the spawnable prefabs into buckets by type, scale and ambient. It then asks
 * RandomLevel for an ordered path of grid blocks, instantiates one prefab per block as a child,
 * fits the A* grid graph around those children and rescans it. The per-scale size and weight
 * tables are pushed into the SpawnPoint and SpawnObject statics before any block is created.
 * GetRndSpawnObject works only after LoadSpawnObjects has filled the buckets.
 */
using System;
using System.Collections.Generic;
using Pathfinding;
using Pathfinding.Util;
using UnityEngine;

public class LevelGenerator : Singleton<LevelGenerator>
{
    public const float GIZMO_HEIGHT = 0.01f;

    /// <summary>
    /// Side length of the generation grid. Validate lowers any value that is not a power of two to
    /// the power below it, so 40 becomes 32.
    /// </summary>
    public int dimGrid = 32;
    public int startBlockCount = 10;
    /// <summary>
    /// Cap on placed blocks, set by RefreshBalancingValues as startBlockCount + difficultyLevel *
    /// incrementationRateBlock, truncated. With the defaults and difficulty 3 it is 13.
    /// </summary>
    int maxBlocks;
    public float incrementationRateBlock = 1f;
    [HideInInspector]
    public int countBlocks;
    [HideInInspector]
    public float obstacleCounter;
    public LevelBlock[] straightPrefab;
    public LevelBlock[] leftPrefab;
    public LevelBlock[] rightPrefab;
    public LevelBlock[] startPrefab;
    public LevelBlock[] stopPrefab;

    /// <summary>
    /// Buckets of spawnable prefabs, indexed by the ordinals of SpawnType, SpawnScale and
    /// AmbientType. The elements stay null until LoadSpawnObjects replaces each one with a list, so
    /// a lookup before that call throws on the null list.
    /// </summary>
    public List<SpawnObject>[,,] spawnObj = new List<SpawnObject>[Enum.GetValues(typeof(SpawnType)).Length, Enum.GetValues(typeof(SpawnScale)).Length, Enum.GetValues(typeof(AmbientType)).Length];

    /// <summary>
    /// When set, the start and stop sides are chosen at random, and Validate and GenerateLevel
    /// ignore offsetStart, offsetStop, startSide, stopSide and level.
    /// </summary>
    public bool randomStartAndStop;

    /// <summary>
    /// Used only with randomStartAndStop. True puts the exit on the side opposite a random
    /// entrance; false leaves both openings to RandomLevel.
    /// </summary>
    [HideInInspector]
    public bool oppositeSide = true;
    [HideInInspector]
    public int offsetStart;
    [HideInInspector]
    public int offsetStop;
    [HideInInspector]
    public Side startSide = Side.Left;
    [HideInInspector]
    public Side stopSide = Side.NotDefined;
    /// <summary>
    /// Subdivision depth at which the start and stop edges are reserved. Validate keeps it below
    /// the base-2 logarithm of dimGrid.
    /// </summary>
    [HideInInspector]
    public int level;

    [Space(10)]
    public bool generateLevelOnStart = true;


    [Serializable]
    public class DictionaryOfSpawnScaleAndFloat : SerializableDictionary<SpawnScale, float> { }
    /// <summary>
    /// Per-scale spawn point sizes, handed to SpawnPoint.SetSpawnPointScaleWeight at every
    /// generation.
    /// </summary>
    public DictionaryOfSpawnScaleAndFloat spawnPointScale = new DictionaryOfSpawnScaleAndFloat {
        {SpawnScale.Small , 0.075f},
        {SpawnScale.Medium, 0.15f},
        {SpawnScale.Large , 0.20f}
    };


    [Serializable]
    public class DictionaryOfStringAndFloat : SerializableDictionary<string, float> { }

    [Serializable]
    public class DictionaryOfStringAndSpawnType : SerializableDictionary<string, SpawnType> { }

    /// <summary>
    /// Per-scale weights, handed to SpawnObject.SetSpawnWeight at every generation. Validate warns
    /// when a smaller scale weighs more per spawn slot than the next larger one.
    /// </summary>
    public DictionaryOfSpawnScaleAndFloat spawnWeight = new DictionaryOfSpawnScaleAndFloat {
        {SpawnScale.Small , 1f},
        {SpawnScale.Medium, 4f},
        {SpawnScale.Large , 10f}
    };

    [HideInInspector]
    public int difficultyLevel = 1;

    [HideInInspector]
    public float spawnControllerSteepness = 0.5f;

    [HideInInspector]
    public float localSpawnControllerSteepness = 1f;

    [HideInInspector]
    public float avgControllerSteepness = 2f;

    [HideInInspector]
    public float upgradeSteepness = 10f;

    [HideInInspector]
    public float obstacleBalanceWeight = 0.5f;

    [HideInInspector]
    public float goalAvgWeight = 1;

    [HideInInspector]
    public float globalBalanceLevel;

    public LevelGenerator()
    {
        // Reassigns the same defaults as the field initializers above.
        spawnObj = new List<SpawnObject>[Enum.GetValues(typeof(SpawnType)).Length, Enum.GetValues(typeof(SpawnScale)).Length, Enum.GetValues(typeof(AmbientType)).Length];

        spawnPointScale = new DictionaryOfSpawnScaleAndFloat {
                {SpawnScale.Small , 0.075f},
                {SpawnScale.Medium, 0.15f},
                {SpawnScale.Large , 0.20f}
        };

        spawnWeight = new DictionaryOfSpawnScaleAndFloat {
                {SpawnScale.Small , 1f},
                {SpawnScale.Medium, 4f},
                {SpawnScale.Large , 10f}
        };
    }

    /// <summary>
    /// Difficulty 2 gives goalAvgWeight 5 and obstacleBalanceWeight 0.5, so the result is 2.5.
    /// </summary>
    public float GetGoalAvgWeight()
    {
        return goalAvgWeight * obstacleBalanceWeight;
    }

    void SetDifficultyLevel(int stage)
    {
        difficultyLevel = stage;
        // Every value derived in RefreshBalancingValues depends on difficultyLevel, so they are
        // recomputed each time it changes.
        RefreshBalancingValues();
    }

    public void RefreshBalancingValues()
    {
        // Difficulty 1 gives 4.5; difficulty 4 gives 6.
        goalAvgWeight = 1f + 3f + difficultyLevel * 0.5f;
        // Higher difficulty shrinks obstacle weights: difficulty 2 halves them, because
        // SpawnObject multiplies its negative weights by this value. upgradeSteepness falls in the
        // same proportion.
        obstacleBalanceWeight = 1f / difficultyLevel;
        upgradeSteepness = 10f / difficultyLevel;
        // With startBlockCount 10, difficulty 3 and a rate of 1.5, the sum 14.5 truncates to 14.
        maxBlocks = (int)(startBlockCount + difficultyLevel * incrementationRateBlock);
    }

    void Awake()
    {
        base.Awake();

        // Generation runs only with a valid setup. Validate may also rewrite dimGrid and level in
        // place before GenerateLevel reads them.
        if (generateLevelOnStart && Validate())
        {
            // This must come before GenerateLevel, because InstantiateBlocks reads the maxBlocks
            // that it sets.
            SetDifficultyLevel(GameManager.Stage);

            GenerateLevel();
        }
    }

    /// <summary>
    /// Picks uniformly from one bucket. An empty bucket logs a warning and returns null, so callers
    /// must handle null.
    /// </summary>
    public SpawnObject GetRndSpawnObject(SpawnType type, SpawnScale scale, AmbientType ambient)
    {
        List<SpawnObject> list = spawnObj[(int)type, (int)scale, (int)ambient];

        if (list.Count == 0)
        {
            Debug.LogWarning("Spawn Object for " + type + " " + scale + " " + ambient + " not available!");
            return null;
        }

        int index = UnityEngine.Random.Range(0, list.Count);
        return list[index];
    }

    /// <summary>
    /// Shuffles in place with the Fisher–Yates method. Walking from the end, each position swaps
    /// with a random position at or before it.
    /// </summary>
    public static void RandomizeArray<T>(T[] arr)
    {
        for (int i = arr.Length - 1; i > 0; i--)
        {
            // The upper bound of the integer Range is exclusive, so i + 1 lets an element stay in
            // place.
            int r = UnityEngine.Random.Range(0, i + 1);
            T tmp = arr[i];
            arr[i] = arr[r];
            arr[r] = tmp;
        }
    }

    public void LoadSpawnObjects()
    {
        // Loads every SpawnObject component on the prefabs under this Resources path.
        SpawnObject[] objList = Resources.LoadAll<SpawnObject>("Prefabs/LevelGenerator/SpawnObjects");

        // Gives every combination a fresh empty list. Repeated generations therefore do not pile
        // up duplicates, and no bucket stays null.
        for (int i = 0; i < Enum.GetValues(typeof(SpawnType)).Length; i++)
        {
            for (int j = 0; j < Enum.GetValues(typeof(SpawnScale)).Length; j++)
            {
                for (int k = 0; k < Enum.GetValues(typeof(AmbientType)).Length; k++)
                {
                    spawnObj[i, j, k] = new List<SpawnObject>();
                }
            }
        }

        foreach (SpawnObject x in objList)
        {
            // Init may switch the type to Boss or Enemy based on attached controllers, so it must
            // run before the type is used as a bucket index.
            x.Init();
            spawnObj[(int)x.type, (int)x.scale, (int)x.ambient].Add(x);
        }
    }

    #region Generate Level Script
    public bool Validate()
    {
        // An empty prefab array rejects the setup, because InstantiateBlocks draws a random
        // element from each array.
        if (straightPrefab.Length == 0 || leftPrefab.Length == 0 || rightPrefab.Length == 0 || stopPrefab.Length == 0 || startPrefab.Length == 0)
        {
            Debug.LogError("You have to set all of the prefabs!");
            return false;
        }

        for (int i = 0; i < straightPrefab.Length; i++)
        {
            if (straightPrefab[i] == null)
            {
                Debug.LogError("You have to set all of the prefabs!");
                return false;
            }
        }

        for (int i = 0; i < leftPrefab.Length; i++)
        {
            if (leftPrefab[i] == null)
            {
                Debug.LogError("You have to set all of the prefabs!");
                return false;
            }
        }

        for (int i = 0; i < rightPrefab.Length; i++)
        {
            if (rightPrefab[i] == null)
            {
                Debug.LogError("You have to set all of the prefabs!");
                return false;
            }
        }

        for (int i = 0; i < stopPrefab.Length; i++)
        {
            if (stopPrefab[i] == null)
            {
                Debug.LogError("You have to set all of the prefabs!");
                return false;
            }
        }

        for (int i = 0; i < startPrefab.Length; i++)
        {
            if (startPrefab[i] == null)
            {
                Debug.LogError("You have to set all of the prefabs!");
                return false;
            }
        }

        // dimGrid 32 gives 5, and 40 gives 5 as well.
        int tempLog = (int)Mathf.Log(dimGrid, 2);
        // The exponent is the integer base-2 logarithm of dimGrid, so a power of two passes
        // unchanged and any other value is forced down to the power below it.
        int tempPow = (int)Mathf.Pow(2, tempLog);

        if (dimGrid != tempPow)
        {
            Debug.LogWarning("Dimension of Grid should be a power of two!");
            dimGrid = tempPow;
        }

        // The side, level and offset checks apply only when those values are actually used.
        if (!randomStartAndStop)
        {
            if (startSide == stopSide)
            {
                Debug.LogError("Start Side cannot be te same as Stop Side!");
                return false;
            }

            // Level must stay below the logarithm. With dimGrid 32, level may be at most 4, and
            // anything higher is clamped to 4.
            if (tempLog <= level)
            {
                Debug.LogWarning("Recursion Level was to high!");
                level = tempLog - 1;
            }

            // Level 2 gives 4 cells per side, so valid offsets are 0 to 3.
            int maxOffset = (int)Mathf.Pow(2, level);
            if (offsetStart < 0 || offsetStart >= maxOffset || offsetStop < 0 || offsetStop >= maxOffset)
            {
                Debug.LogError("Wrong values for Offset Start or Offset Stop!");
                return false;
            }
        }

        // Walks the scales from Large down to Small. Each scale's weight per spawn slot
        // (spawnWeight divided by SpawnPoint.MaxSpawnCount) is compared with that of the scale
        // checked just before. For example, if Large gives 2.5 and Medium gives 4, Medium triggers
        // the warning. This check only warns and never fails validation.
        float minWeight = float.MaxValue;
        for (SpawnScale i = SpawnScale.Large; (int)i >= 0; i--)
        {
            float scaleCount = SpawnPoint.MaxSpawnCount(i);
            if (minWeight < spawnWeight[i] / scaleCount)
            {
                Debug.LogWarning("Enemy with spawnscale " + i + " is stronger then larger enemies (according to his scale)! EnemyScaler assumes that it is proportional weeker.");
            }

            minWeight = spawnWeight[i] / scaleCount;
        }


        return true;
    }

    public void ClearLevel()
    {
        // Walks backward because DestroyImmediate removes each child at once, shrinking
        // childCount. Immediate removal also keeps old blocks out of the center and size helpers,
        // which walk the children later in the same call.
        int childCount = gameObject.transform.childCount;
        for (int i = childCount - 1; i >= 0; i--)
        {
            DestroyImmediate(gameObject.transform.GetChild(i).gameObject);
        }
    }

    void InstantiateBlocks(Block[] blocks)
    {
        var pos = new Vector3(0, 0, 0);
        // A path longer than maxBlocks is cut short. The last placed block still gets a stop
        // prefab.
        int amountOfBlocks = Mathf.Min(blocks.Length, maxBlocks);
        countBlocks = 0;
        obstacleCounter = 0;

        while (countBlocks < amountOfBlocks)
        {
            var curBlock = blocks[countBlocks];
            GameObject go = null;
            int i;
            if (countBlocks == 0)
            {
                // Sets a reference point so that the first block lands exactly at the generator's
                // position. Substituting into newPos gives x = position.x and z = position.z.
                pos = new Vector3((dimGrid - curBlock.x) * gameObject.transform.localScale.x - gameObject.transform.position.x, gameObject.transform.position.y, curBlock.y * gameObject.transform.localScale.z - gameObject.transform.position.z);
            }

            // Later blocks are offset by their grid distance from the first block times the scale,
            // with grid x mirrored. If the first block is at x 3, a block at x 2 lands one
            // localScale.x further along world x. Grid y maps to world z.
            var newPos = new Vector3((dimGrid - curBlock.x) * gameObject.transform.localScale.x - pos.x, pos.y, curBlock.y * gameObject.transform.localScale.z - pos.z);

            if (countBlocks == 0)
            {
                // curBlock is a struct copy, so changing dir here leaves the array untouched. In a
                // turning cell, the start prefab is turned one Side step, and each step is a
                // 90-degree rotation about y.
                if (curBlock.type == BlockType.Left)
                {
                    curBlock.dir--;
                }
                else if (curBlock.type == BlockType.Right)
                {
                    curBlock.dir++;
                }

                i = UnityEngine.Random.Range(0, startPrefab.Length);
                go = Instantiate(startPrefab[i].gameObject, newPos, Quaternion.Euler(new Vector3(0, 90 * (int)curBlock.dir, 0)));
            }
            else if (countBlocks == amountOfBlocks - 1)
            {
                i = UnityEngine.Random.Range(0, stopPrefab.Length);
                go = Instantiate(stopPrefab[i].gameObject, newPos, Quaternion.Euler(new Vector3(0, 90 * (int)curBlock.dir, 0)));
            }
            else
            {
                switch (curBlock.type)
                {
                    case BlockType.Left:
                        i = UnityEngine.Random.Range(0, leftPrefab.Length);
                        go = Instantiate(leftPrefab[i].gameObject, newPos, Quaternion.Euler(new Vector3(0, 90 * (int)curBlock.dir, 0)));
                        break;
                    case BlockType.Right:
                        i = UnityEngine.Random.Range(0, rightPrefab.Length);
                        go = Instantiate(rightPrefab[i].gameObject, newPos, Quaternion.Euler(new Vector3(0, 90 * (int)curBlock.dir, 0)));
                        break;
                    case BlockType.Straight:
                        i = UnityEngine.Random.Range(0, straightPrefab.Length);
                        go = Instantiate(straightPrefab[i].gameObject, newPos, Quaternion.Euler(new Vector3(0, 90 * (int)curBlock.dir, 0)));
                        break;
                }

            }

            // Blocks take the generator's scale and become its children, which is what ClearLevel
            // and the level-size helpers iterate over.
            go.transform.localScale = transform.localScale;
            go.transform.SetParent(transform);

            // Create runs only after the block is positioned, scaled and parented.
            go.GetComponent<LevelBlock>().Create();

            countBlocks++;
        }
    }

    public void GenerateLevel()
    {
        ClearLevel();
        LoadSpawnObjects();

        globalBalanceLevel = 0;

        // Both static tables are set before any block is instantiated and created.
        SpawnPoint.SetSpawnPointScaleWeight(spawnPointScale);
        SpawnObject.SetSpawnWeight(spawnWeight);


        // Each RandomLevel owns a fresh grid, so every generation starts from an empty layout.
        var randomLevel = new RandomLevel(dimGrid);
        Block[] blocks;

        if (randomStartAndStop)
        {
            if (oppositeSide)
            {
                // Picks a start from 0 to 3, which excludes NotDefined, and uses the opposite side
                // as the stop: Bottom (1) pairs with Up (3). Offsets and level of 0 reserve the
                // whole side of the single top-level cell.
                var start = (Side)UnityEngine.Random.Range(0, 4);
                blocks = randomLevel.GenerateLevelWithStartEnd(0, 0, start, (Side)(((int)start + 2) % 4), 0);
            }
            else
            {
                blocks = randomLevel.GenerateLevel(Side.NotDefined);
            }
        }
        else
        {
            blocks = randomLevel.GenerateLevelWithStartEnd(offsetStart, offsetStop, startSide, stopSide, level);
        }

        InstantiateBlocks(blocks);

        // Sizes the graph around the placed blocks. Width in nodes is (largest x distance from the
        // center, truncated, + 6) * ceil(1 / nodeSize) * 2. A farthest block 10.7 away with
        // nodeSize 0.5 gives 16 * 2 * 2 = 64.
        GridGraph gridGraph = AstarPath.active.astarData.gridGraph;

        Vector3 centerOfLevel = getCenterOfLevel();

        // Zeroing y centers the graph at height zero, whatever the heights of the blocks.
        centerOfLevel.y = 0;

        gridGraph.width = getWidthOfLevel(centerOfLevel) * Mathf.CeilToInt(1/gridGraph.nodeSize) * 2;
        gridGraph.depth = getDepthOfLevel(centerOfLevel) * Mathf.CeilToInt(1 / gridGraph.nodeSize) * 2;
        // The world size is updated from width and depth before the center is set, and the Scan
        // that follows rebuilds the graph with the new dimensions.
        gridGraph.UpdateSizeFromWidthDepth();
		gridGraph.center = centerOfLevel;

        AstarPath.active.Scan();
    }

    /// <summary>
    /// Returns the largest z distance of any child pivot from the center, truncated, plus 6.
    /// getWidthOfLevel does the same along x.
    /// </summary>
    int getDepthOfLevel(Vector3 center)
    {
        float depthMax = 0;

        foreach (Transform t in transform)
        {
            depthMax = Mathf.Max(Mathf.Abs(center.z - t.position.z), depthMax);
        }

        return ((int)depthMax)+6;
    }

    int getWidthOfLevel(Vector3 center)
    {
        float widthMax = 0;

        foreach (Transform t in transform)
        {
            widthMax = Mathf.Max(Mathf.Abs(center.x - t.position.x), widthMax);
        }

        return ((int)widthMax)+6;
    }

    /// <summary>
    /// Averages the child positions. It relies on at least one block having been created, since the
    /// child count is the divisor.
    /// </summary>
    Vector3 getCenterOfLevel()
    {
        Vector3 sum = Vector3.zero;
        int count = 0;
        foreach (Transform t in transform)
        {
            sum += t.position;
            count++;
        }

        sum /= count;

        return sum;
    }
    #endregion





}

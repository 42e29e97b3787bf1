/*
 * Tests RandomLevel's layout directly, without a scene. Paths drawn for 20 seeds must be connected
 * chains that run from one grid edge to another, and PrintLevelGrid must log one row per grid
 * line. Logged swaps Console.Out for a StringWriter while an action runs, so the tests can search
 * what Debug wrote, and it puts the console back even if the action throws.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// The engine's statics (the generator's Instance, AstarPath.active, Random, Resources) are shared.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class RandomLevelTests
{
    public static string Logged(Action action)
    {
        TextWriter console = Console.Out;
        var log = new StringWriter();
        Console.SetOut(log);
        try
        {
            action();
        }
        finally
        {
            Console.SetOut(console);
        }
        return log.ToString();
    }

    /// <summary>
    /// The exit side is the entry side dir turned by the block's type, modulo 4. For example, dir 1
    /// with type 3 gives (4 + 1 - 3) % 4 = 2.
    /// </summary>
    static Side Exit(Block block) => (Side)((4 + (int)block.dir - (int)block.type) % 4);

    static (int x, int y) Next(Block block, Side side)
    {
        // Right and Left step x by +1 and -1; Bottom and Up step y by +1 and -1, so y grows
        // downward.
        return (block.x + (side == Side.Right ? 1 : side == Side.Left ? -1 : 0), block.y + (side == Side.Bottom ? 1 : side == Side.Up ? -1 : 0));
    }

    static bool Inside((int x, int y) cell, int cells) => cell.x >= 0 && cell.x < cells && cell.y >= 0 && cell.y < cells;

    // Each block is entered through the side the one before left by, and the path runs from edge to edge.
    static void AssertPath(Block[] path, int cells)
    {
        Assert.NotEmpty(path);
        // No two blocks may share a cell.
        Assert.Equal(path.Length, path.Select(block => (block.x, block.y)).Distinct().Count());
        // The first block's entry side must face off the grid.
        Assert.False(Inside(Next(path[0], path[0].dir), cells));
        for (int i = 0; i + 1 < path.Length; i++)
        {
            Assert.Equal(Next(path[i], Exit(path[i])), (path[i + 1].x, path[i + 1].y));
            // The next block is entered through the side opposite the exit, (exit + 2) % 4.
            Assert.Equal((Side)(((int)Exit(path[i]) + 2) % 4), path[i + 1].dir);
        }
        Assert.False(Inside(Next(path[^1], Exit(path[^1])), cells));
    }

    [Fact]
    public void LayoutIsAConnectedPathFromTheStartSideToTheStopSide()
    {
        for (int seed = 0; seed < 20; seed++)
        {
            UnityEngine.Random.InitState(seed);
            Block[] free = null, given = null;
            string log = Logged(() =>
            {
                // A grid of 32 is checked as 16 cells per side in the AssertPath calls below.
                free = new RandomLevel(32).GenerateLevel(Side.NotDefined);
                given = new RandomLevel(32).GenerateLevelWithStartEnd(1, 2, Side.Up, Side.Left, 2);
            });
            Assert.DoesNotContain("Error", log);
            AssertPath(free, 16);
            AssertPath(given, 16);
            Assert.Equal(Side.Up, given[0].dir);
            Assert.Equal(Side.Left, Exit(given[^1]));
            // At level 2 a side has four segments of four cells; the offsets pick the segments.
            Assert.Equal(1, given[0].x / 4);
            Assert.Equal(2, given[^1].y / 4);
        }
    }

    [Fact]
    public void PrintLevelGridLogsOneRowPerGridLine()
    {
        var level = new RandomLevel(16);
        level.GenerateLevel();
        string log = Logged(level.PrintLevelGrid);
        // Empty lines, such as the one after the final newline, are not counted.
        Assert.Equal(17, log.Split('\n').Count(row => row.Length > 0));
    }
}

/*
 * Carves a path through a square grid by recursive subdivision and returns it as an ordered list
 * of blocks. levelGrid stores grid points; a cell at subdivision level L spans dim / 2^L points,
 * and each of its four edges reads as Empty, Wall, Passage or Reserved. GenerateLevel first fixes
 * two openings on the outer boundary. Then, level by level, it walks the path cell by cell, and
 * GenerateLevelRecursion splits each cell into four children, moves each parent opening onto one
 * child edge and routes the path through the children. InterpretLevelGrid finally follows the
 * openings at the deepest level from entrance to exit.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Even values move along x and odd values along y. Adding 2 modulo 4 gives the opposite side.
/// </summary>
public enum Side { Right, Bottom, Left, Up, NotDefined }

/// <summary>
/// The values match TransformBlockType_Side. Entering from Left (2) and leaving Right (0) gives (4
/// + 2 - 0) % 4 = 2, which is Straight.
/// </summary>
public enum BlockType { Right = 1, Straight = 2, Left = 3 }

/// <summary>
/// Reserved marks edge points pinned as the level's entrance or exit. GenerateWalls and
/// GetBlockType treat it as an opening.
/// </summary>
public enum Cell { Empty, Wall, Passage, Reserved }

[Serializable]
public struct Int2
{
    public int x;
    public int y;
    public Int2(int x, int y) { this.x = x; this.y = y; }
}

public struct IntLine
{
    public Int2 start;
    public Int2 stop;
    public IntLine(Int2 start, Int2 stop) { this.start = start; this.stop = stop; }
}

public struct Direction
{
    public Side in_dir;
    public Side out_dir;
    public Direction(Side in_dir, Side out_dir) { this.in_dir = in_dir; this.out_dir = out_dir; }
}

/// <summary>
/// x and y are cell coordinates at the deepest level. dir is the side the path enters the cell
/// through.
/// </summary>
public struct Block
{
    public int x;
    public int y;
    public Side dir;
    public BlockType type;
    public Block(int x, int y, Side dir, BlockType type) { this.x = x; this.y = y; this.dir = dir; this.type = type; }
}

public class RandomLevel
{
    /// <summary>
    /// Indexed [x, y] with dim + 1 points per axis, so boundary edges at 0 and at dim both fit
    /// inside the array.
    /// </summary>
    private Cell[,] levelGrid;
    private int dim;
    private int lvl;

    public RandomLevel(int dim)
    {
        this.dim = dim;
        // The recursion depth is the base-2 logarithm of dim minus one; dim 16 gives depth 3,
        // an 8x8 top cell grid.
        lvl = (int)Mathf.Log(dim, 2) - 1;
        levelGrid = new Cell[dim + 1, dim + 1];
    }

    public void PrintLevelGrid()
    {
        int size = dim / (int)Mathf.Pow(2, lvl);

        string s = string.Empty;

        // Prints one row per y and five characters per grid point, using the cell size of the
        // deepest level.
        for (int i = 0; i < dim + 1; i++)
        {
            for (int j = 0; j < dim + 1; j++)
            {
                switch (levelGrid[j, i])
                {
                    case Cell.Wall:
                        s += ",    ";
                        break;
                    case Cell.Passage:
                        if (j % size == 0 && (i + size / 2) % size == 0
                                || i % size == 0 && (j + size / 2) % size == 0)
                        {
                            s += "     ";
                        }
                        else
                        {
                            s += ".    ";
                        }
                        break;
                    case Cell.Reserved:
                        if (j % size == 0 && (i + size / 2) % size == 0
                                || i % size == 0 && (j + size / 2) % size == 0)
                        {
                            s += "     ";
                        }
                        else
                        {
                            s += ".    ";
                        }
                        break;
                    case Cell.Empty:
                        if (j % size == 0 || i % size == 0)
                        {
                            s += ".    ";
                        }
                        else
                        {
                            s += "     ";
                        }
                        break;
                }
            }
            s += "\n";
        }
        Debug.Log(s);
    }

    /// <summary>
    /// Marks every point of a line except points already set to Wall, which stay Wall. Both loops
    /// are do-while, so an axis where start equals stop still covers one point. The other axis runs
    /// from start to just before stop.
    /// </summary>
    private void FillGridLine(IntLine line, Cell value)
    {
        int i = line.start.y;
        do
        {
            int j = line.start.x;
            do
            {
                if (levelGrid[j, i] != Cell.Wall)
                    levelGrid[j, i] = value;
                j++;
            } while (j < line.stop.x);
            i++;
        } while (i < line.stop.y);
    }

    private IntLine GetLine(Int2 coord, Side side, int lvl)
    {
        // With dim 16 and lvl 1, size is 8. The Right edge of cell (0,0) then lies at x = 8 and
        // spans y 1 to 7. Corners are excluded, so edges never share a point, and at the deepest
        // level (size 2) each edge is the single midpoint.
        int size = dim / (int)Mathf.Pow(2, lvl);
        IntLine line = new IntLine();

        switch (side)
        {
            case Side.Right:
                line.start = new Int2(size * (coord.x + 1), size * coord.y + 1);
                line.stop = new Int2(size * (coord.x + 1), size * (coord.y + 1));
                break;
            case Side.Bottom:
                line.start = new Int2((size * coord.x) + 1, (size * (coord.y + 1)));
                line.stop = new Int2((size * (coord.x + 1)), (size * (coord.y + 1)));
                break;
            case Side.Left:
                line.start = new Int2(size * (coord.x), size * coord.y + 1);
                line.stop = new Int2(size * (coord.x), size * (coord.y + 1));
                break;
            case Side.Up:
                line.start = new Int2((size * coord.x) + 1, (size * (coord.y)));
                line.stop = new Int2((size * (coord.x + 1)), (size * (coord.y)));
                break;
        }

        return line;
    }

    /// <summary>
    /// Reserved returns at once; after that, Passage beats Wall and Wall beats Empty. Passage must
    /// beat Wall because after subdivision a parent edge with one walled half still reads as
    /// Passage through its other half.
    /// </summary>
    private Cell GetState(IntLine line)
    {
        bool foundPassage = false;
        bool foundWall = false;

        int i = line.start.y;
        do
        {
            int j = line.start.x;
            do
            {
                if (levelGrid[j, i] == Cell.Reserved)
                {
                    return Cell.Reserved;
                }
                else if (levelGrid[j, i] == Cell.Passage)
                {
                    foundPassage = true;
                }
                else if (levelGrid[j, i] == Cell.Wall)
                {
                    foundWall = true;
                }
                j++;
            } while (j < line.stop.x);
            i++;
        } while (i < line.stop.y);

        if (foundPassage)
        {
            return Cell.Passage;
        }

        if (foundWall)
        {
            return Cell.Wall;
        }

        return Cell.Empty;
    }

    /// <summary>
    /// Bottom adds 1 to y, Up subtracts 1, Right adds 1 to x and Left subtracts 1. coord is a
    /// struct copy, so the caller's value is unchanged.
    /// </summary>
    private Int2 GetNextCoord(Int2 coord, Side dir)
    {
        if ((int)dir % 2 == 1)
        {
            coord.y += (1 - 2 * ((int)dir / 2));
        }
        else
        {
            coord.x += (1 - 2 * ((int)dir / 2));
        }

        return coord;
    }

    /// <summary>
    /// Makes the cell end with two walls and two openings. Existing walls and openings are kept;
    /// the remaining empty sides first become random walls, then passages in list order. Any error
    /// returns a default Direction with both sides Right.
    /// </summary>
    private Direction GenerateWalls(Int2 coord, int lvl, Side entranceDir = Side.NotDefined)
    {
        List<Side> sideList = new List<Side>();
        Side[] outDir = new Side[2];
        int walls = 0;
        int passages = 0;
        for (int i = 0; i < 4; i++)
        {
            Cell res = GetState(GetLine(coord, (Side)i, lvl));
            switch (res)
            {
                case Cell.Empty:
                    sideList.Add((Side)i);
                    break;
                case Cell.Wall:
                    // The post-increment makes this check fire on the third wall.
                    if (walls++ >= 2)
                    {
                        Debug.LogError("Wall index out of bounds!");
                        return new Direction();
                    }
                    break;
                default:
                    if (passages >= 2)
                    {
                        Debug.LogError("Passages index out of bounds!");
                        return new Direction();
                    }
                    outDir[passages++] = (Side)i;
                    break;
            }
        }

        while (walls < 2)
        {
            if (sideList.Count == 0)
            {
                Debug.LogError("No more walls possible to set!");
                return new Direction();
            }

            int rnd = UnityEngine.Random.Range(0, sideList.Count);
            walls++;
            FillGridLine(GetLine(coord, sideList[rnd], lvl), Cell.Wall);
            sideList.RemoveAt(rnd);
        }

        while (passages < 2)
        {
            if (sideList.Count == 0)
            {
                Debug.LogError("No more passages possible to set!");
                return new Direction();
            }

            FillGridLine(GetLine(coord, sideList[0], lvl), Cell.Passage);
            outDir[passages++] = sideList[0];
            sideList.RemoveAt(0);
        }

        // Without an entrance, either opening may become the in side.
        if (entranceDir == Side.NotDefined)
        {
            int rnd = UnityEngine.Random.Range(0, 2);
            return new Direction(outDir[rnd], outDir[1 - rnd]);
        }
        // entranceDir is the travel direction into this cell, so the side entered through is its
        // opposite. Moving Right (0), the cell is entered from Left (2); if Left is outDir[1] the
        // pair is swapped, otherwise outDir[0] is taken as the entry.
        if (entranceDir != Side.NotDefined)
        {
            if (((int)entranceDir + 2) % 4 == (int)outDir[1])
            {
                return new Direction(outDir[1], outDir[0]);
            }
        }
        return new Direction(outDir[0], outDir[1]);
    }

    /// <summary>
    /// The opening on side of the parent covers edges of two children, with lvl being the child
    /// level. This keeps one child edge open, walls the other and returns the child that keeps the
    /// opening.
    /// </summary>
    private Int2 SubdividePassages(Int2 coord, Side side, int lvl)
    {
        // Doubling gives the top-left child. For Right or Bottom it steps to the far column or
        // row, because those children touch that side.
        Int2 nextCoord = new Int2(2 * coord.x, 2 * coord.y);
        if (side == Side.Right)
        {
            nextCoord.x++;
        }
        else if (side == Side.Bottom)
        {
            nextCoord.y++;
        }

        int rnd = UnityEngine.Random.Range(0, 2);
        int inv = (rnd + 1) % 2;

        IntLine rndLine;
        IntLine invLine;

        // For Bottom or Up the two candidate children differ in x; for Right or Left they differ
        // in y.
        bool isVertical = (int)side % 2 == 1;

        if (isVertical)
        {
            rndLine = GetLine(new Int2(nextCoord.x + rnd, nextCoord.y), side, lvl);
            invLine = GetLine(new Int2(nextCoord.x + inv, nextCoord.y), side, lvl);
        }
        else
        {
            rndLine = GetLine(new Int2(nextCoord.x, nextCoord.y + rnd), side, lvl);
            invLine = GetLine(new Int2(nextCoord.x, nextCoord.y + inv), side, lvl);
        }

        Cell rndRes = GetState(rndLine);
        Cell invRes = GetState(invLine);

        // If the inv edge is already open (from a neighbour's subdivision or a reservation) and
        // the rnd edge is not reserved, inv is kept so both cells agree on the shared edge;
        // otherwise rnd is kept. For example, coord (1,0) with side Right gives candidates (3,0)
        // and (3,1). With rnd 0 and (3,1)'s right edge already Passage, (3,0)'s edge is walled and
        // (3,1) is returned.
        if ((rndRes != Cell.Reserved) && ((invRes == Cell.Reserved) || (invRes == Cell.Passage)))
        {
            FillGridLine(rndLine, Cell.Wall);

            if (isVertical)
            {
                nextCoord.x += inv;
            }
            else
            {
                nextCoord.y += inv;
            }
        }
        else
        {
            if (invRes != Cell.Wall)
            {
                FillGridLine(invLine, Cell.Wall);
            }
            if (isVertical)
            {
                nextCoord.x += rnd;
            }
            else
            {
                nextCoord.y += rnd;
            }
        }
        return nextCoord;
    }

    /// <summary>
    /// Resolves the two openings of the cell at lvl, then routes through its 2x2 children from the
    /// in child toward the out child in at most four steps. entranceDir arrives as the travel
    /// direction into the cell and leaves as its out_dir, the direction to the next cell. Returns
    /// the child where the path enters.
    /// </summary>
    private Int2 GenerateLevelRecursion(Int2 coord, int lvl, ref Side entranceDir)
    {
        Direction dir = GenerateWalls(coord, lvl, entranceDir);
        lvl++;
        Int2 inCoord = SubdividePassages(coord, dir.in_dir, lvl);
        Int2 outCoord = SubdividePassages(coord, dir.out_dir, lvl);

        Int2 cur = inCoord;
        Side curEnt = entranceDir;

        for (int t = 0; t < 4; t++)
        {
            // Each child's walls respect the halves chosen by SubdividePassages, and its out_dir
            // gives the next step.
            curEnt = GenerateWalls(cur, lvl, curEnt).out_dir;

            if (cur.x == outCoord.x && cur.y == outCoord.y)
            {
                break;
            }
            cur = GetNextCoord(cur, curEnt);
        }
        entranceDir = dir.out_dir;
        return inCoord;
    }

    /// <summary>
    /// Reserves the outer edge of the boundary cell at position offset along side at level lvl.
    /// Right and Bottom use the last index, 2^lvl - 1, and Left and Up use index 0. With lvl 2,
    /// Bottom and offset 1, this reserves the bottom edge of cell (1,3).
    /// </summary>
    private void PresetLevelGrid(int offset, Side side, int lvl)
    {
        Int2 coord;
        int max_coord = (int)Mathf.Pow(2, lvl) - 1;
        if ((int)side % 2 == 1)
        {
            coord = new Int2(offset, (1 - (int)side / 2) * max_coord);
        }
        else
        {
            coord = new Int2((1 - (int)side / 2) * max_coord, offset);
        }

        FillGridLine(GetLine(coord, side, lvl), Cell.Reserved);
    }

    public Block[] GenerateLevelWithStartEnd(int startOffset, int stopOffset, Side startSide, Side stopSide, int lvl)
    {
        if (startSide != Side.NotDefined)
        {
            PresetLevelGrid(startOffset, startSide, lvl);
        }

        if (stopSide != Side.NotDefined)
        {
            PresetLevelGrid(stopOffset, stopSide, lvl);
        }


        // The level starts from the side opposite startSide, meaning the path enters through the
        // reserved start edge; with no start side the entrance is left to chance.
        return GenerateLevel(startSide == Side.NotDefined ? startSide : (Side)(((int)startSide + 2) % 4));
    }

    public Block[] GenerateLevel(Side startSide = Side.NotDefined)
    {
        // The level-0 cell is the whole grid, so its two openings lie on the outer boundary.
        // curEnt becomes the travel direction into the grid through the entrance.
        Direction dir = GenerateWalls(new Int2(0, 0), 0, startSide);
        Side curEnt = (Side)(((int)dir.in_dir + 2) % 4);

        Int2? startPos = new Int2(0, 0);

        // Each pass refines the path by one level. It walks cells at level i from the start cell
        // and subdivides each one, and the first child returned becomes the start for level i + 1.
        // A pass ends when a step leaves the grid or after factor² cells. With dim 16 (lvl 3),
        // passes run on 1x1, 2x2 and 4x4 grids, leaving the path on 8x8.
        for (int i = 0; i < lvl; i++)
        {
            Side initEnt = curEnt;
            Int2 initPos = startPos.Value;
            startPos = null;
            int factor = (int)Mathf.Pow(2, i);

            for (int j = 0; j < factor * factor; j++)
            {
                Int2 tmpPos = GenerateLevelRecursion(initPos, i, ref initEnt);
                if (startPos == null)
                {
                    startPos = tmpPos;
                }

                initPos = GetNextCoord(initPos, initEnt);

                if (initPos.x < 0 || initPos.x >= factor || initPos.y < 0 || initPos.y >= factor)
                {
                    break;
                }
            }
        }

        // startPos is the start cell at the deepest level, and curEnt is the travel direction into
        // it.
        return InterpretLevelGrid(startPos.Value, curEnt);
    }

    /// <summary>
    /// Works in both directions, giving a type from entry and exit or an exit from entry and type,
    /// because entry - a ≡ b mod 4 exactly when entry - b ≡ a. Adding 4 keeps the value
    /// non-negative.
    /// </summary>
    private int TransformBlockType_Side(int entrance, int exitOrType)
    {
        return (4 + entrance - exitOrType) % 4;
    }

    /// <summary>
    /// The exit is the first side, other than the entry side, whose edge is open. If there is none,
    /// this logs an error and falls back to Straight.
    /// </summary>
    private BlockType GetBlockType(Int2 coord, Side startDir, int lvl)
    {
        for (int i = 0; i < 4; i++)
        {
            if (i != (int)startDir)
            {
                Cell curRes = GetState(GetLine(coord, (Side)i, lvl));
                if (curRes == Cell.Passage || curRes == Cell.Reserved)
                {
                    return (BlockType)TransformBlockType_Side((int)startDir, i);
                }
            }
        }

        Debug.LogError("Cell was wrong formated!");
        return BlockType.Straight;
    }

    /// <summary>
    /// Follows the openings from the start cell until a step leaves the grid, recording each cell's
    /// entry side and type. Entering from Left (2) with type Left (3), the exit is (4 + 2 - 3) % 4
    /// = 3, Up, so the next cell is at y - 1.
    /// </summary>
    private Block[] InterpretLevelGrid(Int2 startPos, Side startDir)
    {
        List<Block> blocks = new List<Block>();
        int factor = (int)Mathf.Pow(2, lvl);
        while (startPos.x >= 0 && startPos.x < factor && startPos.y >= 0 && startPos.y < factor)
        {
            Side ent = (Side)((((int)startDir) + 2) % 4);
            Block curBl = new Block(startPos.x, startPos.y, ent, GetBlockType(startPos, ent, lvl));
            startDir = (Side)TransformBlockType_Side((int)ent, (int)curBl.type);
            startPos = GetNextCoord(startPos, startDir);

            blocks.Add(curBl);
        }
        Block[] output = new Block[blocks.Count];
        blocks.CopyTo(output);
        return output;
    }

}

/*
 * Grid-based A* pathfinding on a 2D integer map. SetData turns a jagged array into Grid nodes,
 * marking a cell as a wall when its value equals any blocks entry (1 and 2 unless SetBlocks was
 * called first). FindPath then searches with eight-way moves, using costs of 10 straight and 14
 * diagonal and the same octile distance as its heuristic. Paths come back as (row, column, type)
 * vectors in a list the component reuses between calls. The component also forwards its Update to
 * a callback set with SetUpdateFun.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Search node for one cell. x is the row index and y the column index, g is the cost from the
/// start, h is the estimate to the target, and parent is the node it was reached from, which is
/// followed back to build the path.
/// </summary>
public class Grid
{
    public bool isWall;
    public int x;
    public int y;
    public int g;
    public int h;
    public int f { get { return g + h; } }
    public GridType type;
    public Grid parent;
    public Grid(int x, int y)
    {
        this.x = x;
        this.y = y;
    }
    /// <summary>
    /// Resets only the costs; parent is left as it is.
    /// </summary>
    public void Cls()
    {
        g = 0;
        h = 0;
    }
};
public class MyAStar : MonoBehaviour
{
    /// <summary>
    /// Set in Awake; the object survives scene loads.
    /// </summary>
    public static MyAStar instance;

    Action<object> updateFun;
    object peerTable;
    public bool IsOpenCorner;
    private List<Grid> openList;
    private HashSet<Grid> closeList;
    private int targetX;
    private int targetY;
    private int startX;
    private int startY;
    private int row;
    private int colomn;
    /// <summary>
    /// Result buffer returned by FindPath. The same instance is cleared and refilled on each call,
    /// so a caller keeping a path must copy it.
    /// </summary>
    private List<Vector3> arrList;
    private Grid[,] grids;
    int[] blocks;
    /// <summary>
    /// Upper limit on nodes taken from the open list per search; SetMaxIndex changes it.
    /// </summary>
    private int maxIndex = 1000;

    /// <summary>
    /// Allocates a numW by numH map of zeros, which the default blocks treat as all walkable.
    /// </summary>
    public int[][] CreateBoxArr(int numW, int numH)
    {
        int[][] boxArr = new int[numW][];
        for (int k = 0; k < numW; k++)
        {
            boxArr[k] = new int[numH];
        }
        return boxArr;
    }
    /// <summary>
    /// Same shape, but every cell is 1, which the default blocks list treats as an obstacle.
    /// </summary>
    public  int[][] CreateBlocksBoxArr(int numW, int numH)
    {
        int[][] boxArr = new int[numW][];
        for (int k = 0; k < numW; k++)
        {
            boxArr[k] = new int[numH];
            for (int i = 0; i < numH; i++)
            {
                boxArr[k][i] = 1;
            }
        }
        return boxArr;
    }

    void Awake()
    {
        instance = this;
        DontDestroyOnLoad(gameObject);
    }

    void Start()
    {
    }
    public void SetUpdateFun(Action<object> updateFun, object peerTable)
    {
        this.updateFun = updateFun;
        this.peerTable = peerTable;
    }
    void Update()
    {
        // Invoked every frame with peerTable as its argument.
        if (updateFun != null)
            updateFun(peerTable);
    }

    /// <summary>
    /// Only SetData reads these values, so they must be set before SetData to take effect.
    /// </summary>
    public void SetBlocks(int[] blocks)
    {
        this.blocks = blocks;
    }

    public void SetMaxIndex(int index)
    {
        maxIndex = index;
    }

    public void SetData(int[][] boxArr)
    {
        if(blocks == null)
        {
            blocks = new int[2];
            blocks[0] = 1;
            blocks[1] = 2;
        }
        // The lists are created once on the first call and reused afterwards.
        if (arrList == null)
        {
            openList = new List<Grid>();
            closeList = new HashSet<Grid>();
            arrList = new List<Vector3>();
        }
        row = boxArr.Length;
        // Column count comes from the first row, so rows are expected to be equal in length; an
        // empty map throws here.
        colomn = boxArr[0].Length;
        // Every call rebuilds all nodes, so costs and parents from earlier maps are dropped.
        grids = new Grid[row, colomn];
        for (int i = 0; i < row; i++)
        {
            for (int j = 0; j < colomn; j++)
            {
                Grid grid = new Grid(i, j);
                grids[i, j] = grid;
                int[] x = boxArr[i];
                grid.isWall = false;
                GridType type = GridType.Normal;
                // A cell is a wall if its value matches any blocks entry. For example, with blocks
                // {1,2}, cells valued 1 or 2 are walls and 0 is walkable.
                for( int k = 0; k < blocks.Length; k ++)
                {
                    if (x[j] == blocks[k])
                    {
                        type = GridType.Obstacle;
                        grid.isWall = true;
                    }
                }
                grid.type = type;
            }
        }
    }

    public List<Vector3> FindPath(Vector3 startPos, Vector3 endPos)
    {
        // Coordinates are truncated toward zero, so (2.7, 3.9) becomes row 2, column 3; z is
        // ignored.
        return FindPath((int)startPos.x, (int)startPos.y, (int)endPos.x, (int)endPos.y);
    }

    /// <summary>
    /// Requires SetData first, since the grid and lists are made there. Returns null when either
    /// end is outside the map or on a wall, when start equals target, when more than maxIndex nodes
    /// are expanded, or when the open list empties with no route. Otherwise it returns arrList.
    /// </summary>
    public List<Vector3> FindPath(int startPosX, int startPosY, int endPosX, int endPosY)
    {
        startX = startPosX;
        startY = startPosY;
        targetX = endPosX;
        targetY = endPosY;
        arrList.Clear();
        openList.Clear();
        closeList.Clear();
        if (startX < 0 || startX >= row || startY < 0 || startY >= colomn)
        {
            Debug.Log("起点超出范围");
            return null;
        }
        if (targetX < 0 || targetX >= row || targetY < 0 || targetY >= colomn)
        {
            Debug.Log("终点超出范围");
            return null;
        }
        if (startX == targetX && startY == targetY)
        {
            Debug.Log("同一个点");
            return null;
        }
        int index = 0;
        Grid start = grids[startX, startY];
        Grid target = grids[targetX, targetY];

        if (start.isWall)
        {
            Debug.Log("起点不可走");
            return null;
        }
        if (target.isWall)
        {
            Debug.Log("终点不可走");
            return null;
        }
        openList.Add(start);
        while (openList.Count > 0)
        {
            index ++;
            if (index > maxIndex)
            {
                Debug.Log("寻路太久了");
                return  null;
            }
            // A linear scan for the open node with the lowest f, with ties going to the lower h.
            // When f and h are both equal, the earlier node in the list is kept.
            Grid tempNode = openList[0];
            for (int i = 0, count = openList.Count; i < count; i++)
            {
                if (openList[i].f <= tempNode.f)
                {
                    if (openList[i].f < tempNode.f || openList[i].h < tempNode.h)
                    {
                        tempNode = openList[i];
                    }
                }
            }
            openList.Remove(tempNode);
            // Closed nodes are never reconsidered.
            closeList.Add(tempNode);
            if (tempNode == target)
            {
                generatePath(start, target);
                if (arrList.Count == 0)
                {
                    return null;
                }
                else
                {
                    return arrList;
                }

            }
            List<Grid> neighbour = getNeibourhood(tempNode);
            foreach (var n in neighbour)
            {
                // Walls and closed nodes are skipped, and so is a diagonal step that IsCorner
                // forbids.
                if (!n.isWall && !closeList.Contains(n))
                {
                    if (!IsCorner(tempNode, n))
                    {
                        int g = tempNode.g + getDistanceNodes(tempNode, n);
                        // A node not yet open takes the new cost outright. An open node is updated
                        // only when this route is cheaper, and then its parent is redirected to
                        // tempNode.
                        if (g < n.g || !openList.Contains(n))
                        {
                            n.g = g;
                            n.h = getDistanceNodes(n, target);
                            n.parent = tempNode;
                            if (!openList.Contains(n))
                            {
                                openList.Add(n);
                            }
                        }
                    }
                }
            }
        }
        // A null end node adds nothing, so arrList stays empty.
        generatePath(start, null);
        return null;
    }
    /// <summary>
    /// Collects up to eight surrounding cells, fewer at the map edge; a corner cell has three.
    /// </summary>
    public List<Grid> getNeibourhood(Grid node)
    {
        List<Grid> neibourhood = new List<Grid>();
        for (int i = -1; i <= 1; i++)
        {
            for (int j = -1; j <= 1; j++)
            {
                if (i == 0 && j == 0) continue;
                int checkX = node.x + i;
                int checkY = node.y + j;
                if (!IsOut(checkX, checkY))
                {
                    neibourhood.Add(grids[checkX, checkY]);
                }
            }
        }
        return neibourhood;
    }
    public bool IsOut(int x, int y)
    {
        if (x < row && x >= 0 && y < colomn && y >= 0)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Returns true only for a diagonal step, and only when IsOpenCorner is off and either of the
    /// two cells orthogonally between the grids is a wall or off the map. This stops paths from
    /// cutting a wall's corner. Straight steps always return false.
    /// </summary>
    public bool IsCorner(Grid myGrid, Grid newGrid)
    {
        if (IsOpenCorner)
        {
            return false;
        }
        int x = myGrid.x - newGrid.x; int y = myGrid.y - newGrid.y;
        int tempX = 0; int tempY = 0;
        // For a step to (x-1, y+1), the shared neighbours are (x-1, y) and (x, y+1); the branches
        // below check the other three diagonals the same way.
        if (x == 1 && y == -1)
        {
            tempX = myGrid.x - 1; tempY = myGrid.y;
            if (IsOut(tempX, tempY))
            {
                return true;
            }
            else
            {
                if (grids[tempX, tempY].isWall)
                {
                    return true;
                }
            }
            tempX = myGrid.x; tempY = myGrid.y + 1;
            if (IsOut(tempX, tempY))
            {
                return true;
            }
            else
            {
                if (grids[tempX, tempY].isWall)
                {
                    return true;
                }
            }
        }
        else if (x == -1 && y == 1)
        {
            tempX = myGrid.x; tempY = myGrid.y - 1;
            if (IsOut(tempX, tempY))
            {
                return true;
            }
            else
            {
                if (grids[tempX, tempY].isWall)
                {
                    return true;
                }
            }
            tempX = myGrid.x + 1; tempY = myGrid.y;
            if (IsOut(tempX, tempY))
            {
                return true;
            }
            else
            {
                if (grids[tempX, tempY].isWall)
                {
                    return true;
                }
            }
        }
        else if (x == 1 && y == 1)
        {
            tempX = myGrid.x; tempY = myGrid.y - 1;
            if (IsOut(tempX, tempY))
            {
                return true;
            }
            else
            {
                if (grids[tempX, tempY].isWall)
                {
                    return true;
                }
            }
            tempX = myGrid.x - 1; tempY = myGrid.y;
            if (IsOut(tempX, tempY))
            {
                return true;
            }
            else
            {
                if (grids[tempX, tempY].isWall)
                {
                    return true;
                }
            }
        }
        else if (x == -1 && y == -1)
        {
            tempX = myGrid.x + 1; tempY = myGrid.y;
            if (IsOut(tempX, tempY))
            {
                return true;
            }
            else
            {
                if (grids[tempX, tempY].isWall)
                {
                    return true;
                }
            }
            tempX = myGrid.x; tempY = myGrid.y + 1;
            if (IsOut(tempX, tempY))
            {
                return true;
            }
            else
            {
                if (grids[tempX, tempY].isWall)
                {
                    return true;
                }
            }
        }
        return false;
    }
    /// <summary>
    /// Follows parent links from the end node back to the start, excluding the start, then reverses
    /// them, so arrList runs from the first step to the target. For example, start (0,0) to target
    /// (0,2) via (0,1) gives (0,1,t) and (0,2,t). z holds the cell type as an int, and it is Normal
    /// for every entry because walls are never entered.
    /// </summary>
    private void generatePath(Grid startNode, Grid endNode)
    {
        List<Grid> path = new List<Grid>();
        if (endNode != null)
        {
            Grid currentNode = endNode;
            while (currentNode != startNode)
            {
                path.Add(currentNode);
                currentNode = currentNode.parent;
            }
            path.Reverse();
            foreach (var node in path)
            {
                arrList.Add(new Vector3(node.x, node.y, (int)node.type));
            }
        }
    }
    /// <summary>
    /// Octile distance in tenths: 14 per diagonal step and 10 per straight one. For example, dx 3
    /// and dy 1 gives 14*1 + 10*2 = 34.
    /// </summary>
    int getDistanceNodes(Grid a, Grid b)
    {
        int dx = Mathf.Abs(a.x - b.x);
        int dy = Mathf.Abs(a.y - b.y);
        if (dx > dy)
            return 14 * dy + 10 * (dx - dy);
        return 14 * dx + 10 * (dy - dx);
    }
    /// <summary>
    /// Copies the map into new arrays, so the copy can be edited without changing the source; the
    /// row width is taken from the first row.
    /// </summary>
    public int[][] GetNewBoxArr(int[][] boxArr)
    {
        int row = boxArr.Length;
        int colomn = boxArr[0].Length;
        int[][] temp = new int[row][];
        for (int i = 0; i < row; i ++)
        {
            temp[i] = new int[colomn];
            for (int j = 0; j < colomn; j ++)
            {
                temp[i][j] = boxArr[i][j];
            }
        }
        return temp;
    }
}

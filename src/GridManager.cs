/*
 * Keeps one scene-wide grid of rows by columns cells in which even-numbered columns are wider,
 * converts between world positions and cell coordinates, and tracks which plant GameObject sits in
 * each cell. Occupancy flags and plant references live in two parallel arrays that Awake allocates
 * and SetGridDimensions reallocates, so every lookup assumes Awake has already run. All column
 * math sums GetColumnWidth from column 0 outward. PlacePlant checks validity and occupancy,
 * records the plant, snaps it to the cell, then plays sound and effect through their singletons
 * when they exist.
 */
using UnityEngine;

public class GridManager : MonoBehaviour
{
    // 单例实现
    public static GridManager Instance { get; private set; }

    [Header("网格设置")]
    public int rows = 5;           // 坐标y范围
    public int columns = 9;        // 坐标x范围
    public float cellWidth = 1f;   // 格子宽度
    public float cellHeight = 1f;  // 格子高度
    
    [Tooltip("宽格子比普通格子宽的额外宽度")]
    [SerializeField] private float _wideColumnExtraWidth = 0.1f;
    
    // 为了兼容性，使用属性而非直接公开字段
    public float wideColumnExtraWidth { 
        get { return _wideColumnExtraWidth; }
        set { _wideColumnExtraWidth = value; }
    }
    
    [Header("网格可视化")]
    public bool showGrid = true;
    public Color gridColor = Color.white;

    // 网格状态数据
    private bool[,] cellOccupied;  // 格子是否被占用
    /// <summary>
    /// Both arrays are indexed [y, x], row first, and change together: a cell's flag is set or
    /// cleared along with its plant reference.
    /// </summary>
    private GameObject[,] plantInCell; // 每个格子里的植物

    void Awake()
    {
        // 实现单例模式
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            // A duplicate returns before InitializeGridData, so only the surviving instance
            // allocates grid arrays.
            Destroy(gameObject);
            return;
        }

        InitializeGridData();
    }

    /// <summary>
    /// Allocates fresh arrays sized from the current rows and columns; earlier occupancy and plant
    /// references are dropped, not destroyed.
    /// </summary>
    private void InitializeGridData()
    {
        // 初始化网格数据
        cellOccupied = new bool[rows, columns];
        plantInCell = new GameObject[rows, columns];
        
        Debug.Log($"GridManager 初始化完成，网格大小: {columns}x{rows}");
    }

    /// <summary>
    /// Draws rows+1 horizontal lines spanning the summed column widths and columns+1 vertical
    /// lines, stepping x by each column's width so the wide columns show; it reads only the
    /// settings, not the occupancy arrays.
    /// </summary>
    void OnDrawGizmos()
    {
        if (!showGrid) return;
        
        Gizmos.color = gridColor;
        
        // 绘制水平线
        Vector3 start = transform.position;
        for (int i = 0; i <= rows; i++)
        {
            Vector3 lineStart = start + new Vector3(0, i * cellHeight, 0);
            Vector3 lineEnd = lineStart + new Vector3(GetTotalWidth(), 0, 0);
            Gizmos.DrawLine(lineStart, lineEnd);
        }
        
        // 绘制垂直线
        float currentX = 0;
        for (int i = 0; i <= columns; i++)
        {
            Vector3 lineStart = start + new Vector3(currentX, 0, 0);
            Vector3 lineEnd = lineStart + new Vector3(0, rows * cellHeight, 0);
            Gizmos.DrawLine(lineStart, lineEnd);
            
            // 更新当前X位置
            if (i < columns)
            {
                // After the final line there is no further column, so x stops advancing.
                currentX += GetColumnWidth(i);
            }
        }
    }

    // 计算指定列的宽度
    public float GetColumnWidth(int column)
    {
        // 偶数列比奇数列宽
        return column % 2 == 0 ? cellWidth + wideColumnExtraWidth : cellWidth;
    }
    
    // 获取网格总宽度
    private float GetTotalWidth()
    {
        // With 9 columns, cellWidth 1 and extra 0.1, the five even columns give 5.5 and the four
        // odd ones 4.0, for a total of 9.5.
        float totalWidth = 0;
        for (int i = 0; i < columns; i++)
        {
            totalWidth += GetColumnWidth(i);
        }
        return totalWidth;
    }
    
    // 获取指定列的起始X坐标
    private float GetColumnStartX(int column)
    {
        // Sums the widths of the columns before the given one; column 0 starts at 0, and column 3
        // with the defaults starts at 1.1 + 1.0 + 1.1 = 3.2.
        float startX = 0;
        for (int i = 0; i < column; i++)
        {
            startX += GetColumnWidth(i);
        }
        return startX;
    }

    // 真实世界坐标转网格坐标 - 支持不等宽格子
    public Vector2Int WorldToGridPosition(Vector2 worldPosition)
    {
        // 计算相对于网格起始点的偏移
        Vector2 relativePos = worldPosition - (Vector2)transform.position;
        
        // Y轴坐标计算比较简单，因为只有X轴有不等宽
        int y = Mathf.FloorToInt(relativePos.y / cellHeight);
        
        // X轴需要特殊处理，因为列宽不等
        int x = -1;
        // Columns are walked left to right, accumulating their start x, and the first half-open
        // range [start, start + width) that contains the point wins; with the defaults a relative
        // x of 2.5 lands in column 2, which spans 2.1 to 3.2.
        float currentX = 0;
        
        // 遍历每列，检查位置在哪一列
        for (int i = 0; i < columns; i++)
        {
            float colWidth = GetColumnWidth(i);
            
            // 如果位置在当前列范围内
            if (relativePos.x >= currentX && relativePos.x < currentX + colWidth)
            {
                x = i;
                break;
            }
            
            currentX += colWidth;
        }
        
        // 如果未找到合适的列（在边界外），但x坐标仍然大于总宽度，则设为最右侧一列
        if (x == -1 && relativePos.x >= currentX)
        {
            // Only points past the right edge are clamped: with total width 9.5, relative x 12
            // becomes column 8, while a negative x keeps -1.
            x = columns - 1;
        }
        
        // y is not clamped, so both coordinates of the result can fall outside what
        // IsValidGridPosition accepts.
        return new Vector2Int(x, y);
    }

    // 网格坐标转真实世界坐标（X为格子中心，Y偏向格子底部）- 支持不等宽格子
    public Vector2 GridToWorldPosition(Vector2Int gridPosition)
    {
        int x = gridPosition.x;
        int y = gridPosition.y;
        
        // 添加边界检查
        if (!IsValidGridPosition(gridPosition))
        {
            // Only a warning is logged; the calculation below still runs with the out-of-range
            // coordinates.
            Debug.LogWarning($"尝试获取无效网格坐标的世界位置: {gridPosition}");
        }
        
        // 计算X坐标，需要考虑每列的宽度不同
        float startX = GetColumnStartX(x);
        // X is the column centre and Y sits a fifth of a cell above the row bottom; for cell (2,
        // 1) with the defaults this gives 2.1 + 0.55 = 2.65 and 1 + 0.2 = 1.2, both offset by the
        // grid origin.
        float colWidth = GetColumnWidth(x);
        
        // 格子中心的X坐标 = 网格起始X + 列起始X + 列宽度/2
        float worldX = transform.position.x + startX + (colWidth / 2);
        
        // Y坐标 = 行起始Y + 0.2倍格子高度
        float worldY = transform.position.y + y * cellHeight + cellHeight * 0.2f;
        
        return new Vector2(worldX, worldY);
    }

    // 检查网格坐标是否有效
    public bool IsValidGridPosition(Vector2Int gridPosition)
    {
        return gridPosition.x >= 0 && gridPosition.x < columns && 
               gridPosition.y >= 0 && gridPosition.y < rows;
    }

    // 检查格子是否已被占用
    public bool IsCellOccupied(Vector2Int gridPosition)
    {
        // Because out-of-grid coordinates report as occupied, placement checks that use this also
        // refuse cells outside the grid.
        if (!IsValidGridPosition(gridPosition))
            return true; // 无效位置视为已占用
                
        return cellOccupied[gridPosition.y, gridPosition.x];
    }

    // 检查列是否为宽列
    public bool IsWideColumn(int column)
    {
        // Uses the same even-index rule as GetColumnWidth, but also returns false outside
        // 0..columns-1.
        return column >= 0 && column < columns && column % 2 == 0;
    }

    // 在指定位置放置植物
    public bool PlacePlant(Vector2Int gridPosition, GameObject plant)
    {
        if (!IsValidGridPosition(gridPosition))
        {
            Debug.LogWarning($"尝试在无效位置 {gridPosition} 放置植物");
            return false;
        }
        
        // Validity is already checked above, so here this reduces to reading the occupancy flag.
        if (IsCellOccupied(gridPosition))
        {
            Debug.Log($"格子 {gridPosition} 已被占用，无法放置");
            return false;
        }
        
        // 更新格子状态
        cellOccupied[gridPosition.y, gridPosition.x] = true;
        plantInCell[gridPosition.y, gridPosition.x] = plant;
        
        // 将植物移动到格子位置
        plant.transform.position = GridToWorldPosition(gridPosition);
        
        // 播放放置音效
        if (AudioManager.Instance != null)
        {
            // Sound and effect are optional; a missing AudioManager or EffectManager skips them
            // without changing the placement result.
            AudioManager.Instance.PlaySFX("plant");
        }
        
        // 放置植物时生成泥土特效
        if (EffectManager.Instance != null)
        {
            // Reads the plant's position after it was snapped to the cell, so the effect appears
            // at the cell.
            EffectManager.Instance.PlayEffect("rock", plant.transform.position, Quaternion.identity, null, true, 2f);
        }
        
        Debug.Log($"植物 {plant.name} 放置在格子 {gridPosition}");
        return true;
    }

    // 从指定位置移除植物
    public void RemovePlant(Vector2Int gridPosition)
    {
        if (!IsValidGridPosition(gridPosition))
        {
            Debug.LogWarning($"尝试从无效位置 {gridPosition} 移除植物");
            return;
        }
        
        // Only the bookkeeping is cleared; the plant GameObject is not destroyed here, and an
        // already empty cell is left as is.
        if (cellOccupied[gridPosition.y, gridPosition.x])
        {
            // 更新格子状态
            cellOccupied[gridPosition.y, gridPosition.x] = false;
            plantInCell[gridPosition.y, gridPosition.x] = null;
            
            Debug.Log($"从格子 {gridPosition} 移除植物");
        }
    }
    
    // 清除所有植物：消灭场地上所有植物
    public void RemoveAllPlants()
    {
        for (int y = 0; y < rows; y++)
        {
            for (int x = 0; x < columns; x++)
            {
                // Cells flagged occupied whose plant reference is null are skipped and keep their
                // flag.
                if (cellOccupied[y, x] && plantInCell[y, x] != null)
                {
                    // The reference is copied before the cell is cleared; Unity's Destroy takes
                    // effect at the end of the frame, so the object lingers until then.
                    GameObject plantToDestroy = plantInCell[y, x];
                    
                    // 更新格子状态
                    cellOccupied[y, x] = false;
                    plantInCell[y, x] = null;
                    
                    // 销毁植物
                    Destroy(plantToDestroy);
                }
            }
        }
        
        Debug.Log("已清除所有植物");
    }
    
    // 获取指定位置的植物
    public GameObject GetPlantAt(Vector2Int gridPosition)
    {
        // Returns null both for out-of-grid coordinates and for empty cells.
        if (!IsValidGridPosition(gridPosition))
            return null;
            
        return plantInCell[gridPosition.y, gridPosition.x];
    }

    // 检查指定网格格子是否有指定层的僵尸碰撞体
    public bool HasZombieColliderAt(Vector2Int gridPosition, LayerMask zombieLayer)
    {
        // Out-of-grid cells report no zombie. The probe is a circle centred on the point
        // GridToWorldPosition gives, with radius 0.45 times the smaller of cellWidth and
        // cellHeight (0.45 with the defaults); column width is not used, so wide columns get the
        // same radius.
        if (!IsValidGridPosition(gridPosition))
            return false;

        // 转换为世界坐标
        Vector2 worldPos = GridToWorldPosition(gridPosition);

        // 计算合适的检测半径（使用一个较小的值以确保只检测当前格子）
        float cellCheckRadius = Mathf.Min(cellWidth, cellHeight) * 0.45f;

        // 使用OverlapCircle检查该位置是否有指定层的碰撞体
        Collider2D zombieCollider = Physics2D.OverlapCircle(worldPos, cellCheckRadius, zombieLayer);

        // 返回是否检测到碰撞体
        return zombieCollider != null;
    }
    
    // 动态调整网格大小
    public void SetGridDimensions(int newRows, int newColumns)
    {
        // Reinitialising discards every recorded placement, while plants already placed are not
        // destroyed by this call.
        rows = newRows;
        columns = newColumns;
        
        // 重新初始化网格数据
        InitializeGridData();
        
        Debug.Log($"网格大小已动态调整为: {columns}x{rows}");
    }
}

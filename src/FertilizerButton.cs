/*
 * Runs a one-shot fertilizer tool that copies a planted plant into a free neighbouring grid cell.
 * Clicking the button toggles a mode in which a sprite copied from the button follows the mouse. A
 * left click on the grid, outside any UI, matches the plant under the cursor to a plant id by its
 * prefab name. It then picks the first free orthogonal neighbour and spawns a new instance there
 * through GridManager and PlantManager. Once a free neighbour is found the mode ends and a
 * cooldown starts, which Update counts down while filling a mask image and keeping the button
 * non-interactable. Arming the tool cancels the planting, shovel and glove modes.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections.Generic;

public class FertilizerButton : MonoBehaviour 
{
    /// <summary>
    /// Singleton handle set in Awake; a later duplicate destroys its own GameObject instead of
    /// replacing this one.
    /// </summary>
    public static FertilizerButton Instance { get; private set; }
    private Button button;
    
    /// <summary>
    /// A world-space object, not a UI element, built in Start from the button's sprite; it is shown
    /// only while the mode is on and is moved to the mouse each frame.
    /// </summary>
    private GameObject fertilizerCursor;
    
    /// <summary>
    /// True while the tool is armed. It is cleared by a second button click, a right click, a click
    /// on other UI, CancelFertilizerMode, or a found free cell.
    /// </summary>
    private bool isFertilizerActive = false;
    
    private SpriteRenderer cursorRenderer;
    
    /// <summary>
    /// Guards EnableButton so its state change and log happen at most once.
    /// </summary>
    private bool isButtonEnabled = false;
    
    [Header("冷却设置")]
    [SerializeField] private float cooldownTime = 25f;
    [SerializeField] [Tooltip("将冷却遮罩Image组件拖放到这里")] private Image cooldownMask;
    
    /// <summary>
    /// Seconds left in the cooldown; StartCooldown sets it to cooldownTime and Update subtracts
    /// Time.deltaTime until it reaches zero or below.
    /// </summary>
    private float currentCooldown = 0f;
    private bool isOnCooldown = false;

    private void Awake()
    {
        // Keeps the first instance; the duplicate returns before wiring any listener.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        
        Instance = this;
        
        button = GetComponent<Button>();
        if (button == null)
        {
            Debug.LogError("肥料按钮上没有Button组件");
            return;
        }
        
        // The button click is the path this file uses to arm the tool; ToggleFertilizerMode is
        // also public for other callers.
        button.onClick.AddListener(ToggleFertilizerMode);
    }

    private void Start()
    {
        CreateFertilizerCursor();
        
        // The fertilizer button starts usable, and the mask is hidden because no cooldown is
        // running yet.
        button.interactable = true;
        
        if (cooldownMask != null)
        {
            cooldownMask.fillAmount = 0f;
            cooldownMask.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Builds the cursor once. If the button has no Image sprite, the renderer stays empty and only
    /// a warning is logged.
    /// </summary>
    private void CreateFertilizerCursor()
    {
        fertilizerCursor = new GameObject("FertilizerCursor");
        
        cursorRenderer = fertilizerCursor.AddComponent<SpriteRenderer>();
        
        Image buttonImage = GetComponent<Image>();
        if (buttonImage != null && buttonImage.sprite != null)
        {
            cursorRenderer.sprite = buttonImage.sprite;
        }
        else
        {
            Debug.LogWarning("无法获取肥料按钮图像");
        }
        
        // Puts the cursor on the UIButton sorting layer at order 100, so it draws above lower
        // orders in that layer.
        cursorRenderer.sortingLayerName = "UIButton";
        cursorRenderer.sortingOrder = 100;
        
        fertilizerCursor.SetActive(false);
    }

    public void ToggleFertilizerMode()
    {
        // Ignored while cooling down, even when called from code rather than through the
        // non-interactable button.
        if (isOnCooldown)
        {
            return;
        }
        
        isFertilizerActive = !isFertilizerActive;
        
        if (isFertilizerActive)
        {
            ActivateFertilizer();
        }
        else
        {
            DeactivateFertilizer();
        }
    }

    private void ActivateFertilizer()
    {
        // The tools are mutually exclusive: arming fertilizer ends planting, shovel and glove
        // modes first, and any manager that is missing is skipped.
        if (PlantManager.Instance != null)
        {
            PlantManager.Instance.CancelPlanting();
        }
        
        if (ShovelButton.Instance != null)
        {
            ShovelButton.Instance.CancelShovelMode();
        }
        
        if (GloveButton.Instance != null)
        {
            GloveButton.Instance.CancelGloveMode();
        }
        
        if (fertilizerCursor != null)
        {
            if (cursorRenderer != null)
            {
                cursorRenderer.sortingLayerName = "UIButton";
                cursorRenderer.sortingOrder = 100;
            }
            
            fertilizerCursor.SetActive(true);
        }
        
        Debug.Log("肥料已激活");
    }

    private void DeactivateFertilizer()
    {
        if (fertilizerCursor != null)
        {
            fertilizerCursor.SetActive(false);
        }
        
        Debug.Log("肥料已停用");
    }
    
    public void CancelFertilizerMode()
    {
        if (isFertilizerActive)
        {
            isFertilizerActive = false;
            DeactivateFertilizer();
        }
    }
    
    /// <summary>
    /// Does nothing if no plant sits in the clicked cell; the mode stays on so the player can try
    /// another cell.
    /// </summary>
    private void TryDuplicatePlant(Vector2 worldPosition)
    {
        if (!isFertilizerActive || GridManager.Instance == null)
            return;
        
        Vector2Int gridPosition = GridManager.Instance.WorldToGridPosition(worldPosition);
        GameObject plantObject = GridManager.Instance.GetPlantAt(gridPosition);
        
        if (plantObject != null)
        {
            // If the clicked object's name matches no registered prefab, only a warning is logged
            // and the mode stays armed.
            string plantId = FindPlantId(plantObject);
            
            if (!string.IsNullOrEmpty(plantId))
            {
                Vector2Int newPosition = FindAdjacentEmptyCell(gridPosition);
                
                // FindAdjacentEmptyCell reports no free neighbour as (-1, -1), so a negative x is
                // the failure case; the player then hears the disabled sound and the mode stays
                // on.
                if (newPosition.x >= 0)
                {
                    if (AudioManager.Instance != null)
                    {
                        AudioManager.Instance.PlayRandomPitchSFX("fertilizer", 0.95f, 1.05f);
                    }
                
                    if (EffectManager.Instance != null)
                    {
                        EffectManager.Instance.PlayEffect("FertilizerToolSfx", plantObject.transform.position, Quaternion.identity, null, true, 2f);
                    }
                    
                    // Deactivation and cooldown follow the spawn attempt; DuplicatePlantToPosition
                    // reports its own failures only by logging.
                    DuplicatePlantToPosition(plantId, newPosition);
                    
                    isFertilizerActive = false;
                    DeactivateFertilizer();
                    
                    StartCooldown();
                    
                    Debug.Log($"已复制位于 {gridPosition} 的植物到位置 {newPosition}，肥料进入冷却状态");
                }
                else
                {
                    if (AudioManager.Instance != null)
                    {
                        AudioManager.Instance.PlayDisabledSound();
                    }
                    Debug.Log("无法复制植物：周围没有可用的空位置");
                }
            }
            else
            {
                Debug.LogWarning("无法确定植物类型，不能复制");
            }
        }
    }
    
    /// <summary>
    /// Locks the tool: the mask starts full and the button is made non-interactable, and Update
    /// undoes both when currentCooldown drops to zero.
    /// </summary>
    private void StartCooldown()
    {
        isOnCooldown = true;
        currentCooldown = cooldownTime;
        
        if (cooldownMask != null)
        {
            cooldownMask.fillAmount = 1.0f; 
            cooldownMask.gameObject.SetActive(true);
        }
        else
        {
            Debug.LogWarning("肥料按钮上未设置冷却遮罩Image组件，无法显示冷却效果");
        }
        
        if (button != null)
        {
            button.interactable = false;
        }
    }
    
    /// <summary>
    /// Checks the four orthogonal neighbours in the fixed grid order up, right, down, left, and
    /// returns the first that is inside the grid and unoccupied. Example: from (3, 2), with (3, 3)
    /// taken and (4, 2) free, the result is (4, 2).
    /// </summary>
    private Vector2Int FindAdjacentEmptyCell(Vector2Int currentPosition)
    {
        Vector2Int[] directions = new Vector2Int[]
        {
            new Vector2Int(0, 1),
            new Vector2Int(1, 0),
            new Vector2Int(0, -1),
            new Vector2Int(-1, 0)
        };
        
        foreach (Vector2Int dir in directions)
        {
            Vector2Int checkPosition = currentPosition + dir;
            
            if (GridManager.Instance.IsValidGridPosition(checkPosition) && 
                !GridManager.Instance.IsCellOccupied(checkPosition))
            {
                return checkPosition;
            }
        }
        
        return new Vector2Int(-1, -1);
    }
    
    private void DuplicatePlantToPosition(string plantId, Vector2Int targetPosition)
    {
        if (PlantManager.Instance == null)
        {
            Debug.LogError("无法复制植物：PlantManager未找到");
            return;
        }
        
        PlantManager.PlantData plantData = PlantManager.Instance.GetPlantById(plantId);
        if (plantData == null || plantData.prefab == null)
        {
            Debug.LogError("无法获取植物数据或预制体: " + plantId);
            return;
        }
        
        // Spawns the plant at the target cell's world position and then registers it. If
        // GridManager refuses the cell, the new instance is destroyed so no unregistered plant is
        // left in the scene.
        Vector2 worldPos = GridManager.Instance.GridToWorldPosition(targetPosition);
        
        GameObject newPlant = Instantiate(plantData.prefab, worldPos, Quaternion.identity);
        
        bool placed = GridManager.Instance.PlacePlant(targetPosition, newPlant);
        if (!placed)
        {
            Debug.LogError("无法在网格上放置植物，可能是位置无效或已被占用");
            Destroy(newPlant);
            return;
        }
        
        // PlantManager is notified only after the grid has accepted the plant.
        PlantManager.Instance.NotifyPlantDuplicated(plantId, worldPos);
    }
    
    /// <summary>
    /// Maps a scene object back to its plant id by name. Instantiate appends "(Clone)", so
    /// "X(Clone)" becomes "X" and is compared with each registered prefab name; the first match
    /// wins, and null means nothing matched.
    /// </summary>
    private string FindPlantId(GameObject plantObject)
    {
        if (plantObject == null || PlantManager.Instance == null)
            return null;
            
        string plantName = plantObject.name;
        
        if (plantName.Contains("(Clone)"))
        {
            plantName = plantName.Replace("(Clone)", "").Trim();
        }
        
        List<PlantManager.PlantData> allPlants = PlantManager.Instance.GetAllPlants();
        foreach (var plant in allPlants)
        {
            if (plant.prefab != null && plant.prefab.name == plantName)
            {
                return plant.plantId;
            }
        }
        
        Debug.LogWarning("无法确定植物ID: " + plantName);
        return null; 
    }

    private void Update()
    {
        if (isOnCooldown)
        {
            // Example with cooldownTime 25: after 10 s, currentCooldown is 15 and the mask fill is
            // 15 / 25 = 0.6. The cooldown ends on the frame the value reaches zero or below.
            currentCooldown -= Time.deltaTime;
            
            if (cooldownMask != null)
            {
                cooldownMask.fillAmount = currentCooldown / cooldownTime;
            }
            
            if (currentCooldown <= 0f)
            {
                isOnCooldown = false;
                
                if (cooldownMask != null)
                {
                    cooldownMask.gameObject.SetActive(false);
                }
                
                if (button != null)
                {
                    button.interactable = true;
                }
                
                Debug.Log("肥料冷却完成，可以再次使用");
            }
        }
        
        if (isFertilizerActive && fertilizerCursor != null && fertilizerCursor.activeSelf)
        {
            // Assigning to a Vector2 drops the converted z, so the cursor and the click point use
            // only x and y.
            Vector2 mousePosition = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            fertilizerCursor.transform.position = mousePosition;
            
            if (cursorRenderer != null)
            {
                // Restores the sorting layer and order if anything changed them while the cursor
                // is shown.
                if(cursorRenderer.sortingLayerName != "UIButton")
                {
                    cursorRenderer.sortingLayerName = "UIButton";
                    cursorRenderer.sortingOrder = 100;
                }
            }
            
            if (Input.GetMouseButtonDown(0))
            {
                // Clicks over UI never duplicate a plant. A click on this same button is left to
                // its onClick handler, which fires on release and toggles the mode off; cancelling
                // here as well would let that handler turn it back on. A click on any other UI
                // cancels the mode and skips the right-click check for this frame.
                if (EventSystem.current != null && EventSystem.current.IsPointerOverGameObject())
                {
                    PointerEventData pointerData = new PointerEventData(EventSystem.current);
                    pointerData.position = Input.mousePosition;
                    
                    List<RaycastResult> results = new List<RaycastResult>();
                    EventSystem.current.RaycastAll(pointerData, results);
                    
                    bool isClickingFertilizerButton = false;
                    foreach (RaycastResult result in results)
                    {
                        if (result.gameObject == this.gameObject)
                        {
                            isClickingFertilizerButton = true;
                            break;
                        }
                    }
                    
                    if (!isClickingFertilizerButton)
                    {
                        CancelFertilizerMode();
                        return;
                    }
                }
                else
                {
                    TryDuplicatePlant(mousePosition);
                }
            }
            
            // A right click disarms the tool without starting a cooldown.
            if (Input.GetMouseButtonDown(1))
            {
                isFertilizerActive = false;
                DeactivateFertilizer();
            }
        }
    }
    
    /// <summary>
    /// Makes the button interactable and marks it enabled; later calls do nothing.
    /// </summary>
    public void EnableButton()
    {
        if (!isButtonEnabled)
        {
            button.interactable = true;
            isButtonEnabled = true;
            Debug.Log("肥料按钮已启用");
        }
    }
}

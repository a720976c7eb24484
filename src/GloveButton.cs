/*
 * Runs a glove tool that moves an existing plant to another grid cell with two clicks. Toggling
 * the button arms a cursor that follows the mouse. The first left click on an occupied cell
 * records that plant and its cell, hides the plant, and spawns a collider-free drag copy that
 * follows the mouse plus a tinted preview snapped to the hovered cell. A second click on a valid
 * cell (the plant's own cell or an empty one) moves the plant in GridManager and resets its combat
 * state. A right click while dragging drops only the drag; a right click otherwise, a click on
 * other UI, or CancelGloveMode leaves the mode and shows the hidden plant again.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections.Generic;

public class GloveButton : MonoBehaviour 
{
    /// <summary>
    /// Singleton handle set in Awake; other tools such as the fertilizer button call
    /// CancelGloveMode through it.
    /// </summary>
    public static GloveButton Instance { get; private set; }
    private Button button;
    
    private GameObject gloveCursor;
    
    private bool isGloveActive = false;
    
    private SpriteRenderer cursorRenderer;
    
    /// <summary>
    /// The real plant being moved; it is hidden while dragging and shown again by
    /// CleanupDragObjects.
    /// </summary>
    private GameObject currentSelectedPlant;
    
    /// <summary>
    /// The cell the plant came from. It is removed from the grid only when a drop succeeds, and
    /// dropping back onto it counts as valid.
    /// </summary>
    private Vector2Int originalGridPosition;
    
    /// <summary>
    /// True from picking a plant up until dropping or cancelling it; it decides whether a left
    /// click selects a plant or drops one.
    /// </summary>
    private bool isDragging = false;
    
    /// <summary>
    /// The plant id matched from the prefab name, or null. When it is null, the drag visuals are
    /// clones of the real plant instead of its dragPrefab.
    /// </summary>
    private string currentPlantId;
    
    /// <summary>
    /// The copy that follows the mouse; its colliders are switched off in CreateDragObjects.
    /// </summary>
    private GameObject currentDragObject;
    
    /// <summary>
    /// A copy snapped to the hovered cell and tinted by validity; it is null when the copy has no
    /// SpriteRenderer.
    /// </summary>
    private GameObject gridPreviewObject;
    
    private SpriteRenderer gridPreviewRenderer;
    
    [HideInInspector]
    public bool isButtonEnabled = false;
    
    /// <summary>
    /// Half-transparent tints for the preview: greenish when the hovered cell accepts the drop,
    /// reddish otherwise.
    /// </summary>
    private Color validPlacementColor = new Color(0.5f, 1f, 0.5f, 0.5f);
    private Color invalidPlacementColor = new Color(1f, 0.5f, 0.5f, 0.5f);
    
    /// <summary>
    /// The last cell the preview was placed on. (-1, -1) means none, which forces a refresh as soon
    /// as the mouse is over a valid cell.
    /// </summary>
    private Vector2Int lastGridPosition = new Vector2Int(-1, -1);

    private void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        
        Instance = this;
        
        button = GetComponent<Button>();
        if (button == null)
        {
            Debug.LogError("手套按钮上没有Button组件");
            return;
        }
        
        button.onClick.AddListener(ToggleGloveMode);
    }

    private void Start()
    {
        CreateGloveCursor();
        
        // Unlike the fertilizer button, the glove starts non-interactable until EnableButton is
        // called.
        button.interactable = false;
    }

    /// <summary>
    /// Same cursor setup as the fertilizer tool: a world-space sprite copied from the button's
    /// Image, on the UIButton layer at order 100, and hidden until the mode is armed.
    /// </summary>
    private void CreateGloveCursor()
    {
        gloveCursor = new GameObject("GloveCursor");
        
        cursorRenderer = gloveCursor.AddComponent<SpriteRenderer>();
        
        Image buttonImage = GetComponent<Image>();
        if (buttonImage != null && buttonImage.sprite != null)
        {
            cursorRenderer.sprite = buttonImage.sprite;
        }
        else
        {
            Debug.LogWarning("无法获取手套按钮图像");
        }
        
        cursorRenderer.sortingLayerName = "UIButton";
        cursorRenderer.sortingOrder = 100;
        
        gloveCursor.SetActive(false);
    }

    public void ToggleGloveMode()
    {
        // There is no cooldown check, so every click on the button flips the mode.
        isGloveActive = !isGloveActive;
        
        if (isGloveActive)
        {
            ActivateGlove();
        }
        else
        {
            DeactivateGlove();
        }
    }

    private void ActivateGlove()
    {
        // Arming the glove ends planting and shovel modes first.
        if (PlantManager.Instance != null)
        {
            PlantManager.Instance.CancelPlanting();
        }
        
        if (ShovelButton.Instance != null)
        {
            ShovelButton.Instance.CancelShovelMode();
        }
        
        if (AudioManager.Instance != null)
        {
            AudioManager.Instance.PlayUISFX("tap");
        }
        else
        {
            Debug.LogWarning("无法播放手套音效，AudioManager未找到");
        }
        
        if (gloveCursor != null)
        {
            if (cursorRenderer != null)
            {
                cursorRenderer.sortingLayerName = "UIButton";
                cursorRenderer.sortingOrder = 100;
            }
            
            gloveCursor.SetActive(true);
        }
        
        Debug.Log("园艺手套已激活");
    }

    private void DeactivateGlove()
    {
        // Cancels any drag first, so a hidden picked-up plant is shown again before the cursor
        // goes away.
        CancelMovingPlant();
        
        if (gloveCursor != null)
        {
            gloveCursor.SetActive(false);
        }
        
        Debug.Log("园艺手套已停用");
    }
    
    public void CancelGloveMode()
    {
        if (isGloveActive)
        {
            isGloveActive = false;
            DeactivateGlove();
        }
    }
    
    /// <summary>
    /// Makes the button usable once; later calls do nothing.
    /// </summary>
    public void EnableButton()
    {
        if (!isButtonEnabled)
        {
            button.interactable = true;
            isButtonEnabled = true;
            Debug.Log("园艺手套按钮已启用");
        }
    }
    
    /// <summary>
    /// Runs on a left click outside UI and works as a two-step switch on isDragging: the first
    /// click picks up the plant in the clicked cell, and the second drops it.
    /// </summary>
    private void TrySelectOrMovePlant(Vector2 worldPosition)
    {
        if (!isGloveActive || GridManager.Instance == null)
            return;
        
        Vector2Int gridPosition = GridManager.Instance.WorldToGridPosition(worldPosition);
        
        if (isDragging && currentSelectedPlant != null)
        {
            // Same test as the preview colour in Update: the cell must be inside the grid and
            // either be the original cell or be unoccupied. Example: picking up at (2, 1) and
            // clicking (2, 1) again is valid and puts the plant back.
            bool isValidPosition = GridManager.Instance.IsValidGridPosition(gridPosition) && 
                                 (gridPosition == originalGridPosition || !GridManager.Instance.IsCellOccupied(gridPosition));
            
            if (isValidPosition)
            {
                // The old cell is freed before placing, so a drop onto the original cell is a
                // remove followed by a re-place rather than a clash with itself.
                GridManager.Instance.RemovePlant(originalGridPosition);
                
                Vector2 newWorldPos = GridManager.Instance.GridToWorldPosition(gridPosition);
                currentSelectedPlant.transform.position = newWorldPos;
                GridManager.Instance.PlacePlant(gridPosition, currentSelectedPlant);
                
                Debug.Log($"已将植物从 {originalGridPosition} 移动到 {gridPosition}");
                
                // Cleanup must run before currentSelectedPlant is cleared, because cleanup is what
                // reactivates the hidden plant. lastGridPosition is reset so the next drag
                // refreshes its preview at once.
                CleanupDragObjects();
                
                currentSelectedPlant = null;
                currentPlantId = null;
                isDragging = false;
                lastGridPosition = new Vector2Int(-1, -1);
                
                // Reads the plant back from its new cell and restarts its behaviour there.
                ResetPlantShooterState(gridPosition);
            }
            else
            {
                // An invalid drop keeps the drag going; the player only hears the disabled sound.
                if (AudioManager.Instance != null)
                {
                    AudioManager.Instance.PlayDisabledSound();
                }
            }
        }
        else
        {
            // Clicking an empty cell while not dragging does nothing.
            GameObject plantToMove = GridManager.Instance.GetPlantAt(gridPosition);
            if (plantToMove != null)
            {
                currentSelectedPlant = plantToMove;
                originalGridPosition = gridPosition;
                isDragging = true;
                
                // Fills currentPlantId as a side effect, which CreateDragObjects relies on, so
                // this call must come first.
                FindPlantId(plantToMove);
                
                CreateDragObjects();
                
                if (AudioManager.Instance != null)
                {
                    AudioManager.Instance.PlayUISFX("seedlift");
                }
                
                Debug.Log($"已选中位于 {gridPosition} 的植物，准备移动");
            }
        }
    }

    /// <summary>
    /// Clears position-bound combat state after a move. Each PlantShooter in the hierarchy leaves
    /// its attacking state and re-detects zombies. An absorber plant's GameObject is deactivated
    /// and reactivated, and BasePlant is disabled and re-enabled, so their OnDisable and OnEnable
    /// handlers run again. OnPlantMoved is then sent to scripts on the root object, with no error
    /// if none handles it.
    /// </summary>
    private void ResetPlantShooterState(Vector2Int gridPosition)
    {
        GameObject plantObject = GridManager.Instance.GetPlantAt(gridPosition);
        if (plantObject != null)
        {
            PlantShooter[] shooters = plantObject.GetComponentsInChildren<PlantShooter>();
            foreach (PlantShooter shooter in shooters)
            {
                if (shooter != null)
                {
                    shooter.SetAttackingState(false);
                    shooter.ForceDetectZombies();
                }
            }
            
            BulletAbsorberPlant absorber = plantObject.GetComponent<BulletAbsorberPlant>();
            if (absorber != null)
            {
                plantObject.SetActive(false);
                plantObject.SetActive(true);
            }
            
            BasePlant basePlant = plantObject.GetComponent<BasePlant>();
            if (basePlant != null)
            {
                basePlant.enabled = false;
                basePlant.enabled = true;
            }
            
            plantObject.SendMessage("OnPlantMoved", SendMessageOptions.DontRequireReceiver);
            
            Debug.Log($"已重置植物 {plantObject.name} 的状态");
        }
    }
    
    /// <summary>
    /// Uses the same name matching as the fertilizer tool: it strips "(Clone)", compares the name
    /// with each registered prefab name and stores the first match's id. No match leaves
    /// currentPlantId null, which selects the clone fallback in CreateDragObjects.
    /// </summary>
    private void FindPlantId(GameObject plantObject)
    {
        currentPlantId = null;
        
        string plantName = plantObject.name;
        
        if (plantName.Contains("(Clone)"))
        {
            plantName = plantName.Replace("(Clone)", "").Trim();
        }
        
        if (PlantManager.Instance != null)
        {
            List<PlantManager.PlantData> allPlants = PlantManager.Instance.GetAllPlants();
            
            foreach (var plant in allPlants)
            {
                if (plant.prefab != null && plant.prefab.name == plantName)
                {
                    currentPlantId = plant.plantId;
                    Debug.Log("找到植物ID: " + currentPlantId + "，名称: " + plant.plantName);
                    return;
                }
            }
        }
        
        Debug.LogWarning("无法确定植物ID: " + plantName + "，将使用克隆方式移动");
    }
    
    /// <summary>
    /// Builds two copies, from the plant's dragPrefab when one is registered and otherwise from the
    /// live plant itself. The drag copy follows the mouse, while the preview starts hidden and
    /// tinted as invalid until Update places it.
    /// </summary>
    private void CreateDragObjects()
    {
        PlantManager.PlantData plantData = null;
        
        if (!string.IsNullOrEmpty(currentPlantId) && PlantManager.Instance != null)
        {
            plantData = PlantManager.Instance.GetPlantById(currentPlantId);
        }
        
        if (plantData != null && plantData.dragPrefab != null)
        {
            Debug.Log("使用植物 " + plantData.plantName + " 的拖动预制体");
            
            currentDragObject = Instantiate(plantData.dragPrefab);
            
            // Colliders are turned off on the copies so they take no part in collider checks
            // alongside the real plants.
            Collider2D[] cols = currentDragObject.GetComponentsInChildren<Collider2D>();
            foreach (Collider2D col in cols)
            {
                col.enabled = false;
            }
            
            gridPreviewObject = Instantiate(plantData.dragPrefab);
            
            gridPreviewRenderer = gridPreviewObject.GetComponentInChildren<SpriteRenderer>();
            // Without a SpriteRenderer the preview cannot be tinted, so it is dropped; Update then
            // only moves the drag copy.
            if (gridPreviewRenderer == null)
            {
                Debug.LogWarning("拖动/预览预制体上找不到SpriteRenderer，无法提供预览效果");
                Destroy(gridPreviewObject);
                gridPreviewObject = null;
            }
            else
            {
                gridPreviewRenderer.color = invalidPlacementColor;
                
                gridPreviewObject.SetActive(false);
                
                Collider2D[] previewCols = gridPreviewObject.GetComponentsInChildren<Collider2D>();
                foreach (Collider2D col in previewCols)
                {
                    col.enabled = false;
                }
            }
        }
        else
        {
            Debug.Log("使用克隆原始植物作为拖动和预览对象");
            
            currentDragObject = Instantiate(currentSelectedPlant);
            
            Collider2D[] cols = currentDragObject.GetComponentsInChildren<Collider2D>();
            foreach (Collider2D col in cols)
            {
                col.enabled = false;
            }
            
            // A clone carries the plant's own scripts, so they are disabled to keep the copy from
            // acting like a second live plant.
            MonoBehaviour[] behaviors = currentDragObject.GetComponentsInChildren<MonoBehaviour>();
            foreach (MonoBehaviour behavior in behaviors)
            {
                if (behavior.GetType() != typeof(SpriteRenderer))
                {
                    behavior.enabled = false;
                }
            }
            
            gridPreviewObject = Instantiate(currentSelectedPlant);
            gridPreviewRenderer = gridPreviewObject.GetComponentInChildren<SpriteRenderer>();
            
            if (gridPreviewRenderer == null)
            {
                Debug.LogWarning("无法找到植物的SpriteRenderer组件，无法提供预览效果");
                Destroy(gridPreviewObject);
                gridPreviewObject = null;
            }
            else
            {
                gridPreviewRenderer.color = invalidPlacementColor;
                
                gridPreviewObject.SetActive(false);
                
                Collider2D[] previewCols = gridPreviewObject.GetComponentsInChildren<Collider2D>();
                foreach (Collider2D col in previewCols)
                {
                    col.enabled = false;
                }
                
                MonoBehaviour[] previewBehaviors = gridPreviewObject.GetComponentsInChildren<MonoBehaviour>();
                foreach (MonoBehaviour behavior in previewBehaviors)
                {
                    if (behavior.GetType() != typeof(SpriteRenderer))
                    {
                        behavior.enabled = false;
                    }
                }
            }
        }
        
        // Hides the real plant while it is carried; it stays registered in its original cell until
        // a drop succeeds.
        currentSelectedPlant.SetActive(false);
    }
    
    /// <summary>
    /// Destroys both copies and shows the real plant again; both a successful drop and a cancel use
    /// this.
    /// </summary>
    private void CleanupDragObjects()
    {
        if (currentDragObject != null)
        {
            Destroy(currentDragObject);
            currentDragObject = null;
        }
        
        if (gridPreviewObject != null)
        {
            Destroy(gridPreviewObject);
            gridPreviewObject = null;
        }
        
        if (currentSelectedPlant != null)
        {
            currentSelectedPlant.SetActive(true);
        }
    }
    
    /// <summary>
    /// Ends only the current drag and resets all drag state, leaving the mode on; it does nothing
    /// when no drag is in progress.
    /// </summary>
    private void CancelMovingPlant()
    {
        if (isDragging)
        {
            CleanupDragObjects();
            
            isDragging = false;
            currentSelectedPlant = null;
            currentPlantId = null;
            lastGridPosition = new Vector2Int(-1, -1);
            Debug.Log("已取消移动植物");
        }
    }

    private void Update()
    {
        if (isGloveActive && gloveCursor != null && gloveCursor.activeSelf)
        {
            // Only x and y of the converted point are kept.
            Vector2 mousePosition = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            gloveCursor.transform.position = mousePosition;
            
            if (cursorRenderer != null)
            {
                if (cursorRenderer.sortingLayerName != "UIButton")
                {
                    cursorRenderer.sortingLayerName = "UIButton";
                    cursorRenderer.sortingOrder = 100;
                }
            }
            
            // The drag copy tracks the mouse every frame, but the preview is only moved and
            // recoloured when the hovered cell changes. Example: moving within cell (2, 1) leaves
            // the preview untouched, while moving to (3, 1) snaps it there and tints it green or
            // red.
            if (isDragging && currentSelectedPlant != null && currentDragObject != null)
            {
                currentDragObject.transform.position = mousePosition;
                
                Vector2Int newGridPos = GridManager.Instance.WorldToGridPosition(mousePosition);
                
                bool isValidPlacement = GridManager.Instance.IsValidGridPosition(newGridPos) && 
                                      (newGridPos == originalGridPosition || !GridManager.Instance.IsCellOccupied(newGridPos));
                
                if (newGridPos != lastGridPosition)
                {
                    if (GridManager.Instance.IsValidGridPosition(newGridPos))
                    {
                        Vector2 gridWorldPos = GridManager.Instance.GridToWorldPosition(newGridPos);
                        
                        if (gridPreviewRenderer != null)
                        {
                            gridPreviewObject.transform.position = gridWorldPos;
                            gridPreviewRenderer.color = isValidPlacement ? validPlacementColor : invalidPlacementColor;
                            gridPreviewObject.SetActive(true);
                        }
                        
                        lastGridPosition = newGridPos;
                    }
                    else
                    {
                        // Off the grid, the preview is hidden and lastGridPosition is reset, so
                        // re-entering any valid cell, even the same one, shows it again.
                        if (gridPreviewObject != null && gridPreviewObject.activeSelf)
                        {
                            gridPreviewObject.SetActive(false);
                        }
                        
                        lastGridPosition = new Vector2Int(-1, -1);
                    }
                }
            }
            
            if (Input.GetMouseButtonDown(0))
            {
                // Clicks over UI never select or drop a plant. A click on this button is left to
                // its onClick toggle; cancelling here as well would let that toggle re-arm the
                // glove on release. A click on other UI cancels the whole mode, including any
                // drag.
                if (EventSystem.current != null && EventSystem.current.IsPointerOverGameObject())
                {
                    PointerEventData pointerData = new PointerEventData(EventSystem.current);
                    pointerData.position = Input.mousePosition;
                    
                    List<RaycastResult> results = new List<RaycastResult>();
                    EventSystem.current.RaycastAll(pointerData, results);
                    
                    bool isClickingGloveButton = false;
                    foreach (RaycastResult result in results)
                    {
                        if (result.gameObject == this.gameObject)
                        {
                            isClickingGloveButton = true;
                            break;
                        }
                    }
                    
                    if (!isClickingGloveButton)
                    {
                        CancelGloveMode();
                        return;
                    }
                }
                else
                {
                    TrySelectOrMovePlant(mousePosition);
                }
            }
            
            // A right click steps back one level: it first returns a carried plant to its cell,
            // and a further right click leaves glove mode.
            if (Input.GetMouseButtonDown(1))
            {
                if (isDragging)
                {
                    CancelMovingPlant();
                }
                else
                {
                    isGloveActive = false;
                    DeactivateGlove();
                }
            }
        }
    }
}

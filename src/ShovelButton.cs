/*
 * A singleton toggle button for a shovel mode in which a world-space copy of the button's sprite
 * follows the mouse. A left click on the lawn removes the plant in the grid cell under the pointer
 * and ends the mode. A left click on other UI, or a right click, cancels the mode. Activating the
 * shovel cancels the planting, glove and fertilizer modes, so only one tool is active at a time,
 * and other tools end this one through CancelShovelMode.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections.Generic;

/// <summary>
/// 铲子按钮 - 激活后点击已种植的格子即可铲除该植物
/// </summary>
public class ShovelButton : MonoBehaviour 
{
    /// <summary>
    /// Set by the first instance to run Awake; any later copy destroys its own GameObject.
    /// </summary>
    public static ShovelButton Instance { get; private set; }
    private Button button;
    
    private GameObject shovelCursor;
    
    /// <summary>
    /// The cursor's active state mirrors this flag; Update does nothing while it is false.
    /// </summary>
    private bool isShovelActive = false;
    
    private SpriteRenderer cursorRenderer;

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
            Debug.LogError("铲子按钮上没有Button组件");
            // Without a Button the instance stays registered, but only external calls can toggle
            // the mode.
            return;
        }
        
        button.onClick.AddListener(ToggleShovelMode);
    }

    private void Start()
    {
        CreateShovelCursor();
    }

    // 创建跟随鼠标的铲子光标
    private void CreateShovelCursor()
    {
        // A new root object with no parent, so its position is a plain world position that Update
        // can set directly.
        shovelCursor = new GameObject("ShovelCursor");
        
        cursorRenderer = shovelCursor.AddComponent<SpriteRenderer>();
        
        Image buttonImage = GetComponent<Image>();
        if (buttonImage != null && buttonImage.sprite != null)
        {
            // The cursor reuses the button's sprite so that it looks like the shovel.
            cursorRenderer.sprite = buttonImage.sprite;
        }
        else
        {
            Debug.LogWarning("无法获取铲子按钮图像");
        }
        
        cursorRenderer.sortingLayerName = "UIButton";
        // It draws above renderers with lower orders on the UIButton sorting layer.
        cursorRenderer.sortingOrder = 100;
        
        shovelCursor.SetActive(false);
    }

    public void ToggleShovelMode()
    {
        // Pressing the button while the mode is active turns it off; Update deliberately leaves
        // clicks on this button to this toggle.
        isShovelActive = !isShovelActive;
        
        if (isShovelActive)
        {
            ActivateShovel();
        }
        else
        {
            DeactivateShovel();
        }
    }

    private void ActivateShovel()
    {
        // 激活铲子时取消种植、手套和肥料，保证同时只有一种模式
        if (PlantManager.Instance != null)
        {
            PlantManager.Instance.CancelPlanting();
        }
        
        if (GloveButton.Instance != null)
        {
            GloveButton.Instance.CancelGloveMode();
        }
        
        if (FertilizerButton.Instance != null)
        {
            FertilizerButton.Instance.CancelFertilizerMode();
        }
        
        if (AudioManager.Instance != null)
        {
            AudioManager.Instance.PlayUISFX("tap");
        }
        
        if (shovelCursor != null)
        {
            shovelCursor.SetActive(true);
        }
        
        Debug.Log("铲子已激活");
    }

    private void DeactivateShovel()
    {
        if (shovelCursor != null)
        {
            shovelCursor.SetActive(false);
        }
        
        Debug.Log("铲子已停用");
    }
    
    // 取消铲子模式（未激活时无操作）
    public void CancelShovelMode()
    {
        // Checking the flag first means other tools can call this freely without touching the
        // cursor or logging.
        if (isShovelActive)
        {
            isShovelActive = false;
            DeactivateShovel();
        }
    }
    
    // 铲除点击格子上的植物
    private void TryRemovePlant(Vector2 worldPosition)
    {
        if (!isShovelActive || GridManager.Instance == null)
            return;
        
        Vector2Int gridPosition = GridManager.Instance.WorldToGridPosition(worldPosition);
        GameObject plantObject = GridManager.Instance.GetPlantAt(gridPosition);
        
        // 点击空格子时保持铲子模式
        if (plantObject == null)
            return;
        
        GridManager.Instance.RemovePlant(gridPosition);
        Destroy(plantObject);
        
        if (AudioManager.Instance != null)
        {
            AudioManager.Instance.PlaySFX("plant");
        }
        
        Debug.Log($"已铲除位于 {gridPosition} 的植物 {plantObject.name}");
        
        // 铲除一次后退出铲子模式
        isShovelActive = false;
        // One removal per activation; the button must be pressed again to remove another plant.
        DeactivateShovel();
    }

    private void Update()
    {
        if (isShovelActive && shovelCursor != null && shovelCursor.activeSelf)
        {
            // Assigning a Vector2 sets the cursor's z to 0.
            Vector2 mousePosition = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            shovelCursor.transform.position = mousePosition;
            
            // 点击铲子按钮以外的UI时退出铲子模式
            if (Input.GetMouseButtonDown(0))
            {
                // When the pointer is over UI, the hits are raycast to tell the shovel button
                // apart from other UI.
                if (EventSystem.current != null && EventSystem.current.IsPointerOverGameObject())
                {
                    PointerEventData pointerData = new PointerEventData(EventSystem.current);
                    pointerData.position = Input.mousePosition;
                    
                    List<RaycastResult> results = new List<RaycastResult>();
                    EventSystem.current.RaycastAll(pointerData, results);
                    
                    bool isClickingShovelButton = false;
                    foreach (RaycastResult result in results)
                    {
                        // Only the button's own GameObject counts as the shovel button. Without
                        // this check, a click on it would cancel the mode here and then the
                        // onClick toggle would turn it straight back on.
                        if (result.gameObject == this.gameObject)
                        {
                            isClickingShovelButton = true;
                            break;
                        }
                    }
                    
                    if (!isClickingShovelButton)
                    {
                        CancelShovelMode();
                        // The return skips the right-click check for this frame.
                        return;
                    }
                }
                else
                {
                    // A click with no UI under the pointer is treated as a lawn click at the
                    // cursor's world position.
                    TryRemovePlant(mousePosition);
                }
            }
            
            // 右键退出铲子模式
            if (Input.GetMouseButtonDown(1))
            {
                CancelShovelMode();
            }
        }
    }
}

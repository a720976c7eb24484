/*
 * Ends the game once a collider on the zombie layer reaches a box around this object. Detection
 * works either by polling Physics2D.OverlapBoxAll every detectionInterval seconds from Update, or
 * through OnTriggerEnter2D when useTrigger is set. Both paths call TriggerGameOver, which pauses
 * time and calls GameManager.EndGame(false) only once, until ResetTrigger clears the flag.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// 僵尸抵家门检测器 - 检测僵尸是否进入家门区域，触发游戏结束
/// </summary>
public class ZombieEndGameDetector : MonoBehaviour
{
    [Header("检测设置")]
    [Tooltip("检测区域大小")]
    [SerializeField] private Vector2 detectorSize = new Vector2(0.5f, 5f);
    [Tooltip("检测区域偏移")]
    [SerializeField] private Vector2 detectorOffset = Vector2.zero;
    [Tooltip("僵尸层掩码")]
    [SerializeField] private LayerMask zombieLayer;
    [Tooltip("检测频率（秒）")]
    [SerializeField] private float detectionInterval = 0.2f;
    [Tooltip("使用触发器检测而非物理检测")]
    [SerializeField] private bool useTrigger = false;
    
    // 上次检测时间
    private float lastDetectionTime = 0f;
    // 是否已触发游戏结束
    private bool gameEndTriggered = false;
    
    private void Awake()
    {
        // 如果未设置僵尸层，尝试自动查找名为"Zombie"的层
        if (zombieLayer == 0)
        {
            // A mask of 0 means no layer was chosen in the Inspector, so the layer named Zombie is
            // used instead.
            zombieLayer = LayerMask.GetMask("Zombie");
        }
    }
    
    private void Update()
    {
        // In trigger mode the polling is skipped entirely, and detectorSize and detectorOffset
        // then play no part in detection.
        if (gameEndTriggered || useTrigger) 
            return;
        
        // 检查是否达到检测间隔
        if (Time.time - lastDetectionTime >= detectionInterval)
        {
            lastDetectionTime = Time.time;
            // 使用OverlapBox进行实时检测
            CheckForZombies();
        }
    }
    
    // 检查是否有僵尸进入检测范围
    private void CheckForZombies()
    {
        Vector2 detectorCenter = (Vector2)transform.position + detectorOffset;
        Collider2D[] hits = Physics2D.OverlapBoxAll(detectorCenter, detectorSize, 0f, zombieLayer);
        
        if (hits.Length > 0)
        {
            TriggerGameOver();
        }
    }
    
    // 使用触发器进入事件
    private void OnTriggerEnter2D(Collider2D other)
    {
        // The layer index becomes a single bit tested against the mask; for example, layer 8 gives
        // 256.
        if (!useTrigger) 
            return;
            
        // 检查进入的物体是否为僵尸
        if ((1 << other.gameObject.layer & zombieLayer) > 0)
        {
            TriggerGameOver();
        }
    }
    
    // 触发游戏结束
    private void TriggerGameOver()
    {
        if (gameEndTriggered)
            return;
            
        // Set first so that repeated detections from either path reach EndGame only once.
        gameEndTriggered = true;
        
        // 输出日志
        Debug.Log("僵尸已入侵，游戏结束！");
        
        // A timeScale of 0 halts scaled time; neither this class nor ResetTrigger restores it.
        Time.timeScale = 0; // 暂停游戏
        
        // 加载游戏结束场景或显示游戏结束UI
        if (GameManager.Instance != null)
        {
            GameManager.Instance.EndGame(false);
        }
        else
        {
            Debug.LogError("GameManager实例不可用，无法触发游戏结束逻辑");
        }
    }
    
    // 用于在Scene视图中可视化检测范围
    private void OnDrawGizmos()
    {
        // 设置Gizmo颜色
        Gizmos.color = new Color(1f, 0f, 0f, 0.5f);
        
        // 计算检测区域中心点
        Vector3 detectorCenter = transform.position + new Vector3(detectorOffset.x, detectorOffset.y, 0);
        
        // 绘制检测区域
        Gizmos.DrawCube(detectorCenter, new Vector3(detectorSize.x, detectorSize.y, 0.1f));
    }
    
    // 外部调用重置触发器状态（比如更换关卡时）
    public void ResetTrigger()
    {
        // Clears only the flag, so detection resumes at the next check.
        gameEndTriggered = false;
    }
}

/*
 * Switches an Animator's IsAttacking flag according to whether a zombie is in range, and fires
 * projectiles through ProjectileManager when Shoot is called. Awake and Start resolve the plant,
 * animator, camera and default points. Update then runs DetectZombies each frame with the strategy
 * chosen by detectionMethod, and every strategy is filtered by IsZombieVisible. Detection and
 * SetAttackingState share isAttacking and touch the animator only when its value changes. Within
 * this class Shoot is reached only through ForceShoot, so firing depends on outside callers.
 */
using UnityEngine;

/// <summary>
/// 植物射手类 - 控制植物发射子弹和动画
/// </summary>
public class PlantShooter : MonoBehaviour
{
    public string projectileType = "";
    [Header("发射器配置")]
    public Transform shootPoint;
    public string shootSoundName = "shoot";
    public string shootEffectName = "";
    public bool enableShootEffect = false;
    
    [Header("散弹配置")]
    public bool isShotgun = false;
    /// <summary>
    /// projectileCount, spreadAngle and randomSpread are read only when isShotgun is set.
    /// </summary>
    [Range(1, 10)] public int projectileCount = 3;
    [Range(10, 90)] public float spreadAngle = 30f;
    [Range(0, 1)] public float randomSpread = 0.2f;
    
    /// <summary>
    /// The radius for the circle and sector queries, and the length of the single ray.
    /// </summary>
    public float detectionRange = 10f;
    public bool autoDetectZombies = true;
    public bool onlyDetectVisibleZombies = true;
    [Header("检测配置")]
    public DetectionMethod detectionMethod = DetectionMethod.OverlapCircle;
    /// <summary>
    /// The origin for the ray and sector methods; OverlapCircle always centers on this object's own
    /// position instead.
    /// </summary>
    public Transform detectionPoint;
    
    [Header("扇形射线检测配置")]
    [Range(5, 20)] public int sectorRayCount = 8;
    [Range(10, 120)] public float sectorAngle = 60f;
    public Color sectorColor = new Color(1f, 0.5f, 0f, 0.3f); // 橙色半透明
    
    /// <summary>
    /// When no BasePlant is found, the enabled checks pass, so detection and firing still proceed.
    /// </summary>
    private BasePlant plantReference;
    private Animator animator;
    /// <summary>
    /// Mirrors the last value pushed to the animator, so SetBool runs only on changes.
    /// </summary>
    private bool isAttacking = false;
    private int zombieLayer;
    private LayerMask zombieLayerMask;
    private Camera mainCamera;
    
    public enum DetectionMethod
    {
        OverlapCircle,
        Raycast,
        SectorRaycast // 扇形射线检测
    }
    
    /// <summary>
    /// 初始化组件引用
    /// </summary>
    private void Awake()
    {
        // 获取植物引用
        plantReference = GetComponent<BasePlant>() ?? GetComponentInParent<BasePlant>();
        
        // 获取动画控制器
        animator = GetComponent<Animator>() ?? GetComponentInParent<Animator>();
        
        // 获取僵尸图层
        zombieLayer = LayerMask.NameToLayer("Zombie");
        // OverlapCircle compares zombieLayer directly, while this bit mask filters the ray and
        // sector queries.
        zombieLayerMask = 1 << zombieLayer;
        
        // 获取主相机
        mainCamera = Camera.main;
        if (mainCamera == null && onlyDetectVisibleZombies)
        {
            Debug.LogWarning("未找到主相机，屏幕内检测功能将无法使用");
            // Falls back to accepting every zombie, because IsZombieVisible needs a camera.
            onlyDetectVisibleZombies = false;
        }
    }
    
    /// <summary>
    /// 开始时确认必要组件
    /// </summary>
    private void Start()
    {
        // 确保设置了射击点
        if (shootPoint == null)
        {
            // 尝试使用自身作为射击点
            shootPoint = transform;
            Debug.LogWarning("未设置射击点，使用当前物体作为射击点");
        }
        
        // 如果没有设置检测点，使用当前物体
        if (detectionPoint == null)
        {
            // Assigned before the first Update, so the ray method can use detectionPoint directly.
            detectionPoint = transform;
            Debug.LogWarning("未设置射线检测点，使用当前物体作为检测点");
        }
        
        // 确保有动画控制器
        if (animator == null)
        {
            Debug.LogWarning("未找到动画控制器，动画切换功能将无法使用");
        }
    }
    
    /// <summary>
    /// 更新时检测僵尸
    /// </summary>
    private void Update()
    {
        // 如果植物无效或被禁用，则不执行检测
        if (plantReference != null && !plantReference.enabled)
            return;
        
        // 检测僵尸并更新动画状态
        if (autoDetectZombies && animator != null)
        {
            // Detection is skipped entirely without an Animator, because its only output is the
            // IsAttacking flag.
            DetectZombies();
        }
    }
    
    /// <summary>
    /// 检测范围内的僵尸
    /// </summary>
    private void DetectZombies()
    {
        bool zombieFound = false;
        
        // 根据设置的检测方法选择不同的检测策略
        switch (detectionMethod)
        {
            case DetectionMethod.OverlapCircle:
                // 使用重叠圆检测 - 适用于光环效果
                Collider2D[] hits = Physics2D.OverlapCircleAll(transform.position, detectionRange);
                // This query has no layer mask, so it returns every collider in range and they are
                // filtered by layer here. The first visible zombie ends the scan.
                foreach (var hit in hits)
                {
                    // 检查是否为僵尸并且在屏幕内可见
                    if (hit.gameObject.layer == zombieLayer && IsZombieVisible(hit.transform))
                    {
                        zombieFound = true;
                        break;
                    }
                }
                break;
                
            case DetectionMethod.Raycast:
                // 使用射线检测 - 一条直线
                Vector2 rayDirection = transform.right; // 使用植物朝向
                // Only the first zombie-layer collider along transform.right is tested. If it is
                // off screen, the result is false even when another zombie lies further along the
                // ray.
                RaycastHit2D raycastHit = Physics2D.Raycast(detectionPoint.position, rayDirection, detectionRange, zombieLayerMask);
                if (raycastHit.collider != null && IsZombieVisible(raycastHit.collider.transform))
                {
                    zombieFound = true;
                }
                break;
                
            case DetectionMethod.SectorRaycast:
                // 使用扇形射线检测 - 优化版本
                zombieFound = DetectZombiesInSector();
                break;
        }
        
        // 如果检测结果改变，更新动画状态
        if (zombieFound != isAttacking)
        {
            isAttacking = zombieFound;
            // Because SetBool runs only when the result flips, a zombie staying in range sets the
            // flag just once.
            animator.SetBool("IsAttacking", isAttacking);
        }
    }
    
    /// <summary>
    /// 在扇形区域内检测僵尸 - 优化版本
    /// </summary>
    /// <returns>是否检测到僵尸</returns>
    private bool DetectZombiesInSector()
    {
        if (detectionPoint == null) return false;
        
        Vector2 origin = detectionPoint.position;
        Vector2 forward = transform.right;
        
        // 获取范围内的所有潜在僵尸
        Collider2D[] potentialZombies = Physics2D.OverlapCircleAll(origin, detectionRange, zombieLayerMask);
        foreach (var zombie in potentialZombies)
        {
            // The collider overlap can include zombies whose transform lies beyond detectionRange,
            // so the distance is rechecked from the transform position. The angle from forward
            // must also be within half of sectorAngle; 60 gives ±30°.
            Vector2 toZombie = (Vector2)zombie.transform.position - origin;
            float distance = toZombie.magnitude;
            
            // 如果在度数和视野范围内
            if (distance <= detectionRange && 
                Vector2.Angle(forward, toZombie) <= sectorAngle * 0.5f &&
                IsZombieVisible(zombie.transform))
            {
                // 在场景视图中绘制检测到的射线
                Debug.DrawLine(origin, zombie.transform.position, Color.green, 0.1f);  
                // Returns on the first match; the green line shows in the Scene view for 0.1 s.
                return true;
            }
        }
        
        return false;
    }
    
    /// <summary>
    /// 检查僵尸是否在屏幕内可见
    /// </summary>
    /// <param name="zombieTransform">僵尸Transform</param>
    /// <returns>是否可见</returns>
    private bool IsZombieVisible(Transform zombieTransform)
    {
        // Only x and y of the viewport position are checked, and each must lie in [0, 1]; a zombie
        // at x = 1.02, just past the right edge, is rejected.
        if (!onlyDetectVisibleZombies || mainCamera == null)
            return true;
        
        // 获取僵尸在屏幕上的位置
        Vector3 viewportPos = mainCamera.WorldToViewportPoint(zombieTransform.position);
        
        // 检查是否在屏幕范围内 (考虑视口空间在[0,1]范围内)
        bool isVisible = viewportPos.x >= 0 && viewportPos.x <= 1 && 
                         viewportPos.y >= 0 && viewportPos.y <= 1;
                         
        return isVisible;
    }
    
    /// <summary>
    /// 发射子弹
    /// </summary>
    public void Shoot()
    {
        // 如果植物无效或被禁用，则不执行射击
        if (plantReference != null && !plantReference.enabled)
            return;
        
        // Without a projectile type or shoot point nothing fires. Sound and effect are skipped
        // too, since they sit inside the ProjectileManager check.
        if (string.IsNullOrEmpty(projectileType) || shootPoint == null)
            return;
        
        // 使用子弹管理器发射子弹
        if (ProjectileManager.Instance != null)
        {
            // 如果是散弹枪类型，发射多枚子弹
            if (isShotgun)
            {
                ShootShotgun();
            }
            else
            {
                ProjectileManager.Instance.FireProjectile(projectileType, shootPoint.position, shootPoint.rotation);
            }
            
            // 播放射击音效
            if (AudioManager.Instance != null && !string.IsNullOrEmpty(shootSoundName))
            {
                AudioManager.Instance.PlaySFX(shootSoundName);
            }
            
            // 播放射击特效
            if (enableShootEffect && !string.IsNullOrEmpty(shootEffectName) && EffectManager.Instance != null)
            {
                EffectManager.Instance.PlayEffect(shootEffectName, shootPoint.position, shootPoint.rotation, null, true, 2f);
            }
        }
    }
    
    /// <summary>
    /// 发射散弹
    /// </summary>
    private void ShootShotgun()
    {
        if (ProjectileManager.Instance == null)
            return;
        
        int count = Mathf.Max(1, projectileCount);
        // With 3 projectiles and spreadAngle 30, the step is 15° and the start is −15°, giving
        // −15°, 0° and 15°. A count of 1 divides by zero into infinity, which the next check
        // replaces with 0.
        float angleStep = spreadAngle / (count - 1);
        
        if (count == 1)
            angleStep = 0;
        
        // 计算起始角度以实现对称散射
        float startAngle = count == 1 ? 0f : -spreadAngle * 0.5f;
        
        // Each offset is a rotation about the world Z axis applied on top of shootPoint.rotation.
        for (int i = 0; i < count; i++)
        {
            // 计算基础角度
            float angle = startAngle + angleStep * i;
            
            // 应用随机扰动
            if (randomSpread > 0)
            {
                // Jitter is a fraction of the step: randomSpread 0.2 with a 15° step adds up to
                // ±3°. A single projectile has a step of 0 and so gets no jitter.
                angle += UnityEngine.Random.Range(-randomSpread * angleStep, randomSpread * angleStep);
            }
            
            // 计算散射方向
            Quaternion rotation = Quaternion.Euler(0, 0, angle) * shootPoint.rotation;
            
            // 发射子弹
            ProjectileManager.Instance.FireProjectile(projectileType, shootPoint.position, rotation);
        }
    }
    
    /// <summary>
    /// 强制攻击动画（可供animationEvents调用）
    /// </summary>
    public void ForceShoot()
    {
        // Behaves exactly like Shoot, including the disabled-plant and projectile-type checks.
        Shoot();
    }
    
    /// <summary>
    /// 设置攻击状态（可由植物类调用）
    /// </summary>
    /// <param name="attacking">是否处于攻击状态</param>
    public void SetAttackingState(bool attacking)
    {
        // Shares isAttacking with DetectZombies, so while autoDetectZombies is on, the next Update
        // can overwrite a state set here.
        if (animator != null && isAttacking != attacking)
        {
            isAttacking = attacking;
            animator.SetBool("IsAttacking", isAttacking);
        }
    }
    
    /// <summary>
    /// 手动检测僵尸并更新状态
    /// </summary>
    public void ForceDetectZombies()
    {
        // 如果植物无效或被禁用，则不执行检测
        if (plantReference != null && !plantReference.enabled)
            return;
        
        // Unlike Update, this runs whether or not autoDetectZombies is set.
        DetectZombies();
    }
    
    /// <summary>
    /// 在编辑器中可视化检测范围和射线
    /// </summary>
    private void OnDrawGizmosSelected()
    {
        switch (detectionMethod)
        {
            case DetectionMethod.OverlapCircle:
                // 显示重叠圆的检测范围
                Gizmos.color = Color.yellow;
                // Matches the OverlapCircle query, which centers on this object rather than
                // detectionPoint.
                Gizmos.DrawWireSphere(transform.position, detectionRange);
                break;
                
            case DetectionMethod.Raycast:
                // 显示射线
                Gizmos.color = Color.red;
                // Falls back to this object's position so the ray is still drawn when no detection
                // point is set in the Inspector.
                if (detectionPoint != null)
                {
                    Vector2 rayDir = transform.right;
                    Gizmos.DrawRay(detectionPoint.position, rayDir * detectionRange);
                }
                else
                {
                    Vector2 rayDir = transform.right;
                    Gizmos.DrawRay(transform.position, rayDir * detectionRange);
                }
                break;
                
            case DetectionMethod.SectorRaycast:
                DrawSectorGizmo();
                break;
        }
    }
    
    /// <summary>
    /// 绘制扇形Gizmo以便在编辑器中可视化
    /// </summary>
    private void DrawSectorGizmo()
    {
        // Nothing is drawn for the sector method while detectionPoint is unset, which in edit mode
        // means it must be assigned in the Inspector.
        if (detectionPoint == null)
            return;
        
        Vector3 center = detectionPoint.position;
        Vector3 forward = transform.right; // 植物朝向
        
        // 设置绘制参数
        Gizmos.color = Color.red;
        
        // 绘制扇形的边界线
        float halfAngle = sectorAngle * 0.5f;
        
        Vector3 boundaryA = Quaternion.Euler(0, 0, -halfAngle) * forward;
        Gizmos.DrawRay(center, boundaryA * detectionRange);
        
        Vector3 boundaryB = Quaternion.Euler(0, 0, halfAngle) * forward;
        Gizmos.DrawRay(center, boundaryB * detectionRange);
        
        // 绘制中间射线
        Gizmos.color = Color.yellow;
        Gizmos.DrawRay(center, forward * detectionRange);
        
        // 绘制扇形弧线
        int segments = 30; // 扇形线段数量
        // Slot 0 holds the center, slots 1 to 30 hold the arc points, and the last slot repeats
        // slot 1.
        Vector3[] points = new Vector3[segments + 2];
        points[0] = center;
        
        // Dividing by segments − 1 makes the 30 points span exactly −halfAngle to +halfAngle; with
        // 60°, each step is about 2.07°.
        float angleStep = sectorAngle / (segments - 1);
        float startAngle = -halfAngle;
        
        for (int i = 0; i < segments; i++)
        {
            float angle = startAngle + angleStep * i;
            Vector3 direction = Quaternion.Euler(0, 0, angle) * forward;
            points[i + 1] = center + direction * detectionRange;
        }
        
        points[points.Length - 1] = points[1];
        
        // 绘制扇形边缘
        Gizmos.color = new Color(sectorColor.r, sectorColor.g, sectorColor.b, 0.7f);
        // Starts at 1, so the center is never joined. The last line runs from the final arc point
        // to the copy of slot 1, forming a chord between the arc ends.
        for (int i = 1; i < points.Length - 1; i++)
        {
            Gizmos.DrawLine(points[i], points[i + 1]);
        }
        
        // 绘制扇形内部几条弧线以增加可视性
        Gizmos.color = Color.cyan;
        float segmentDistance = detectionRange / 4f;
        
        // Draws four arcs at quarter distances, for example 2.5, 5, 7.5 and 10 for a range of 10,
        // each spanning the full sector.
        for (int i = 1; i <= 4; i++)
        {
            float distance = segmentDistance * i;
            DrawArcGizmo(center, distance, startAngle, halfAngle, 20);
        }
    }
    
    /// <summary>
    /// 绘制一段弧线
    /// </summary>
    private void DrawArcGizmo(Vector3 center, float radius, float startAngleDegrees, float endAngleDegrees, int segments)
    {
        Vector3 forward = transform.right;
        // 20 segments give 21 points, and each angle is an offset from transform.right about the Z
        // axis.
        float angleStep = (endAngleDegrees - startAngleDegrees) / segments;
        
        Vector3 previousPoint = center + Quaternion.Euler(0, 0, startAngleDegrees) * forward * radius;
        
        for (int i = 1; i <= segments; i++)
        {
            float angle = startAngleDegrees + angleStep * i;
            Vector3 point = center + Quaternion.Euler(0, 0, angle) * forward * radius;
            
            Gizmos.DrawLine(previousPoint, point);
            previousPoint = point;
        }
    }
} 

/*
 * Periodically restores hit points of BasePlant components found on the Plant layer within a
 * circle around this object, and drives the visuals that go with each heal. Start builds every
 * visual in code as inactive children: a radial-gradient area sprite, a pool of ring sprites and a
 * pool of plus-shaped particles. It records the generated textures and sprites in generatedAssets
 * so OnDestroy can release them. Update adds to healTimer and calls HealNearbyPlants once per
 * healInterval. That call shows the area, launches ripple coroutines, heals each plant up to the
 * cap, borrows one idle particle per healed plant and schedules the area to hide again.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// 植物治疗类 - 周期性恢复范围内植物的生命值
/// </summary>
public class PlantHealer : MonoBehaviour
{
    /// <summary>
    /// The physics query and ripple scaling read healRadius live each time. healYOffset also shapes
    /// each query, but it places the area and ripple objects only once, in Start.
    /// </summary>
    [Header("治疗设置")]
    [Tooltip("治疗范围")]
    public float healRadius = 3f;
    [Tooltip("每次治疗量")]
    public int healAmount = 10;
    [Tooltip("治疗间隔(秒)")]
    public float healInterval = 3f;
    [Tooltip("治疗范围Y轴偏移")]
    public float healYOffset = 0f;
    
    /// <summary>
    /// healAreaColor, rippleThickness, rippleCount and showHealArea are used only while Start
    /// builds the visuals, so later changes have no effect on them. rippleSpeed, pulseSpeed,
    /// pulseAmount and rippleColor's alpha are read every frame.
    /// </summary>
    [Header("视觉效果设置")]
    [Tooltip("治疗区域颜色")]
    public Color healAreaColor = new Color(0, 1f, 0.5f, 0.15f);
    [Tooltip("治疗波纹颜色")]
    public Color rippleColor = new Color(0, 1f, 0.5f, 0.6f);
    [Tooltip("是否在治疗时显示范围提示")]
    public bool showHealArea = true;
    [Tooltip("是否显示波纹效果")]
    public bool showRippleEffect = true;
    [Tooltip("波纹数量")]
    [Range(1, 5)]
    public int rippleCount = 3;
    [Tooltip("波纹扩散速度")]
    [Range(0.5f, 5f)]
    public float rippleSpeed = 2f;
    [Tooltip("波纹厚度")]
    [Range(0.05f, 0.3f)]
    public float rippleThickness = 0.1f;
    [Tooltip("治疗区域脉动效果")]
    public bool pulsingEffect = true;
    [Tooltip("脉动速度")]
    [Range(0.5f, 5f)]
    public float pulseSpeed = 1.5f;
    [Tooltip("脉动幅度")]
    [Range(0.05f, 0.3f)]
    public float pulseAmount = 0.1f;
    
    /// <summary>
    /// particleCount sets the fixed pool size at Start. With zero, the pool is empty and heals show
    /// no particles.
    /// </summary>
    [Header("特效设置")]
    [Tooltip("治疗特效名称")]
    public string healEffectName = "glow";
    [Tooltip("治疗音效名称")]
    public string healSoundName = "plant";
    [Tooltip("粒子效果数量")]
    [Range(0, 20)]
    public int particleCount = 5;
    [Tooltip("粒子上升速度")]
    [Range(0.1f, 5f)]
    public float particleSpeed = 1f;
    
    [Header("调试设置")]
    [Tooltip("是否显示调试信息")]
    public bool debugMode = false;
    
    // 治疗范围可视化对象
    private GameObject healAreaVisual;
    
    // 植物图层掩码
    private LayerMask plantLayerMask;
    
    // 治疗计时器
    private float healTimer = 0f;
    
    // 波纹动画对象
    private List<GameObject> ripples = new List<GameObject>();
    
    // 脉动动画计时器
    private float pulseTimer = 0f;
    
    // 粒子效果对象
    private List<GameObject> healingParticles = new List<GameObject>();
    
    // 当前是否正在治疗
    private bool isHealing = false;
    
    // 治疗区域精灵渲染器
    private SpriteRenderer areaRenderer;
    
    // 运行时生成的纹理和精灵，销毁时释放
    private List<Object> generatedAssets = new List<Object>();
    
    /// <summary>
    /// Builds the visuals before the first Update, because HealNearbyPlants and the pulse both
    /// expect the objects and renderers to exist or to be null.
    /// </summary>
    private void Start()
    {
        // 初始化植物图层掩码
        plantLayerMask = LayerMask.GetMask("Plant");
        
        // 创建治疗范围可视化对象
        if (showHealArea)
        {
            CreateHealAreaVisual();
        }
        
        // 创建波纹效果预制件
        if (showRippleEffect)
        {
            CreateRipples();
        }
        
        // 创建治疗粒子效果
        CreateHealingParticles();
        
        // 初始化治疗计时器，随机分配初始时间避免同步
        healTimer = Random.Range(0, healInterval * 0.5f);
    }
    
    /// <summary>
    /// With healInterval 3, the random start in [0, 1.5) makes the first heal land 1.5 to 3 seconds
    /// after Start. After each heal the timer resets to zero rather than keeping the overshoot, so
    /// each cycle can run up to one frame longer than healInterval.
    /// </summary>
    private void Update()
    {
        // 更新治疗计时器
        healTimer += Time.deltaTime;
        
        // 如果达到治疗间隔，执行治疗
        if (healTimer >= healInterval)
        {
            HealNearbyPlants();
            healTimer = 0;
        }
        
        // 更新脉动效果
        if (pulsingEffect && healAreaVisual != null && areaRenderer != null)
        {
            // Runs whenever the area object exists, even while it is inactive, so scale and alpha
            // keep cycling between heals.
            UpdatePulsingEffect();
        }
    }
    
    /// <summary>
    /// 更新治疗区域的脉动效果
    /// </summary>
    private void UpdatePulsingEffect()
    {
        // 计算脉动偏移
        pulseTimer += Time.deltaTime * pulseSpeed;
        // The sine is mapped to 0..1. The area sprite is exactly one unit wide, so with
        // pulseAmount 0.1 and healRadius 3 the diameter swings between 6 and 6.6 units.
        float pulse = Mathf.Sin(pulseTimer) * 0.5f + 0.5f; // 0到1之间的脉动值
        
        // 调整脉动区域大小
        float pulseScale = 1f + (pulse * pulseAmount);
        healAreaVisual.transform.localScale = new Vector3(healRadius * 2f * pulseScale, healRadius * 2f * pulseScale, 1);
        
        // 调整透明度
        Color newColor = areaRenderer.color;
        // The texture already carries the configured alpha, so the renderer keeps it between 70%
        // and 100% and the area never fades out entirely mid-pulse.
        newColor.a = 0.7f + pulse * 0.3f; // 保持基本可见性，但不要太暗
        areaRenderer.color = newColor;
    }
    
    /// <summary>
    /// 创建治疗范围可视化对象
    /// </summary>
    private void CreateHealAreaVisual()
    {
        // 创建基本的治疗范围视觉效果
        healAreaVisual = new GameObject("HealArea");
        // Parented so the area follows the healer and is destroyed with it; healYOffset is applied
        // here only once.
        healAreaVisual.transform.SetParent(transform);
        healAreaVisual.transform.localPosition = new Vector3(0, healYOffset, 0);
        
        // 添加精灵渲染器用于显示
        areaRenderer = healAreaVisual.AddComponent<SpriteRenderer>();
        
        // 创建一个圆形渐变纹理
        Texture2D texture = new Texture2D(128, 128);
        texture.filterMode = FilterMode.Bilinear;
        
        // Alpha falls with the square root of the normalized distance. With a healAreaColor alpha
        // of 0.15, the center gets 0.15, distance 0.25 gets 0.15 × (1 − 0.5 × 0.7) ≈ 0.098 and the
        // rim gets 0.045. Corners outside the circle stay transparent.
        for (int y = 0; y < texture.height; y++)
        {
            for (int x = 0; x < texture.width; x++)
            {
                // 计算到中心的距离
                float distance = Vector2.Distance(new Vector2(x, y), new Vector2(texture.width/2, texture.height/2)) / (texture.width/2);
                
                // 创建球形渐变效果（中心较亮，边缘逐渐透明）
                float alpha = 0;
                if (distance <= 1.0f)
                {
                    // 中心亮，边缘逐渐透明
                    float falloff = Mathf.Pow(distance, 0.5f); // 效果变化曲线
                    alpha = healAreaColor.a * (1.0f - falloff * 0.7f); // 中心亮度
                }
                
                texture.SetPixel(x, y, new Color(healAreaColor.r, healAreaColor.g, healAreaColor.b, alpha));
            }
        }
        
        // Apply uploads the SetPixel edits. Without it, the sprite would not show the drawn
        // gradient.
        texture.Apply();
        
        // 创建精灵
        Sprite areaSprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f), texture.width); // 精灵宽1单位
        // Textures and sprites made at runtime are separate assets that destroying the GameObject
        // does not release, so they are kept here for OnDestroy.
        generatedAssets.AddRange(new Object[] { texture, areaSprite });
        // Pixels-per-unit equals the texture width, so the sprite is one world unit across and a
        // localScale of 2 × healRadius equals the heal diameter.
        areaRenderer.sprite = areaSprite;
        areaRenderer.sortingOrder = -1; // 在植物后面显示
        
        // 设置范围大小
        healAreaVisual.transform.localScale = new Vector3(healRadius * 2, healRadius * 2, 1);
        
        // 初始时隐藏
        if (!isHealing)
        {
            // isHealing is true only while HealNearbyPlants is running, so at Start the area
            // always stays hidden until the first heal.
            healAreaVisual.SetActive(false);
        }
    }
    
    /// <summary>
    /// 创建波纹效果
    /// </summary>
    private void CreateRipples()
    {
        for (int i = 0; i < rippleCount; i++)
        {
            GameObject ripple = new GameObject($"Ripple_{i}");
            ripple.transform.SetParent(transform);
            ripple.transform.localPosition = new Vector3(0, healYOffset, 0);
            
            // 添加精灵渲染器
            SpriteRenderer renderer = ripple.AddComponent<SpriteRenderer>();
            
            // 创建波纹纹理
            Texture2D texture = new Texture2D(128, 128);
            texture.filterMode = FilterMode.Bilinear;
            
            for (int y = 0; y < texture.height; y++)
            {
                for (int x = 0; x < texture.width; x++)
                {
                    // 计算到中心的距离
                    float distance = Vector2.Distance(
                        new Vector2(x, y), 
                        new Vector2(texture.width/2, texture.height/2)
                    ) / (texture.width/2);
                    
                    // 创建波纹环效果
                    float alpha = 0;
                    // Draws a ring band centered at 80% of the half-width. With rippleThickness
                    // 0.1, pixels from 0.7 to 0.9 are drawn, peaking at rippleColor alpha at 0.8
                    // and falling linearly to zero; for example, 0.6 × 0.5 = 0.3 at 0.85.
                    if (Mathf.Abs(distance - 0.8f) < rippleThickness)
                    {
                        alpha = rippleColor.a * (1.0f - (Mathf.Abs(distance - 0.8f) / rippleThickness));
                    }
                    
                    texture.SetPixel(x, y, new Color(rippleColor.r, rippleColor.g, rippleColor.b, alpha));
                }
            }
            
            texture.Apply();
            
            // 创建精灵
            Sprite rippleSprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f), texture.width); // 精灵宽1单位
            generatedAssets.AddRange(new Object[] { texture, rippleSprite });
            renderer.sprite = rippleSprite;
            renderer.sortingOrder = -1; // 在植物后面显示
            
            // 初始大小为零
            ripple.transform.localScale = Vector3.zero;
            // Stays inactive at zero scale until AnimateRipple reveals it.
            ripple.SetActive(false);
            
            ripples.Add(ripple);
        }
    }
    
    /// <summary>
    /// 播放波纹效果
    /// </summary>
    private void PlayRippleEffect()
    {
        if (!showRippleEffect) return;
        
        for (int i = 0; i < ripples.Count; i++)
        {
            // Ripples start 0.2 s apart, so with three ripples the last one begins 0.4 s after the
            // first.
            StartCoroutine(AnimateRipple(ripples[i], i * 0.2f));
        }
    }
    
    /// <summary>
    /// 动画化单个波纹
    /// </summary>
    private IEnumerator AnimateRipple(GameObject ripple, float delay)
    {
        // WaitForSeconds uses scaled time, as does the Time.deltaTime advance below.
        yield return new WaitForSeconds(delay);
        
        // 重设大小并显示
        ripple.transform.localScale = Vector3.zero;
        ripple.SetActive(true);
        
        // 获取渲染器
        SpriteRenderer renderer = ripple.GetComponent<SpriteRenderer>();
        Color startColor = rippleColor;
        
        // 动画参数
        float duration = 1.5f;
        float timer = 0;
        
        while (timer < duration)
        {
            // Dividing by 0.8 brings the ring band, drawn at 0.8 of the sprite's half-width, onto
            // the heal circle at the end. With healRadius 3 the final scale nears 7.5, and 0.8 ×
            // 7.5 / 2 = 3.
            float progress = timer / duration;
            
            // 缩放波纹
            float scale = Mathf.Lerp(0, healRadius * 2, progress) / 0.8f; // 使波纹环至治疗范围的末端
            ripple.transform.localScale = new Vector3(scale, scale, 1);
            
            // 淡出
            if (renderer != null)
            {
                Color newColor = startColor;
                // Alpha fades as 1 − progress^1.5, about 65% of the start alpha at halfway, and
                // multiplies with the alpha baked into the texture.
                newColor.a = startColor.a * (1 - Mathf.Pow(progress, 1.5f)); // 逐渐淡出
                renderer.color = newColor;
            }
            
            // timer counts in animation units, so the 1.5-unit duration lasts 1.5 / rippleSpeed
            // seconds, which is 0.75 s at the default speed of 2.
            timer += Time.deltaTime * rippleSpeed;
            yield return null;
        }
        
        // 结束时隐藏
        ripple.SetActive(false);
    }
    
    /// <summary>
    /// 创建治疗粒子效果
    /// </summary>
    private void CreateHealingParticles()
    {
        for (int i = 0; i < particleCount; i++)
        {
            GameObject particle = new GameObject($"HealParticle_{i}");
            particle.transform.SetParent(transform);
            
            // 添加精灵渲染器
            SpriteRenderer renderer = particle.AddComponent<SpriteRenderer>();
            
            // 创建+形状的纹理
            Texture2D texture = new Texture2D(16, 16);
            texture.filterMode = FilterMode.Point;
            
            for (int y = 0; y < texture.height; y++)
            {
                for (int x = 0; x < texture.width; x++)
                {
                    // 绘制+形状
                    bool inPlus = (x >= 6 && x <= 9 && y >= 2 && y <= 13) || 
                                 (y >= 6 && y <= 9 && x >= 2 && x <= 13);
                    
                    // Two 4-pixel-wide bars, columns 6–9 and rows 6–9, each spanning 2–13, form a
                    // plus; every other pixel is fully transparent. Point filtering keeps the
                    // edges hard.
                    texture.SetPixel(x, y, inPlus ? new Color(0.2f, 1f, 0.5f, 1f) : new Color(0, 0, 0, 0));
                }
            }
            
            texture.Apply();
            
            // 创建精灵
            Sprite particleSprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f), 100);
            generatedAssets.AddRange(new Object[] { texture, particleSprite });
            // At 100 pixels per unit the 16-pixel sprite is 0.16 units wide before localScale.
            renderer.sprite = particleSprite;
            renderer.sortingOrder = 5; // 确保在植物前面
            
            // 初始隐藏
            particle.SetActive(false);
            
            healingParticles.Add(particle);
        }
    }
    
    /// <summary>
    /// 播放治疗粒子效果
    /// </summary>
    private void PlayHealingParticles(Vector3 targetPosition)
    {
        // 找到一个未激活的粒子
        for (int i = 0; i < healingParticles.Count; i++)
        {
            // Takes the first inactive particle. If every pooled particle is still animating, this
            // plant gets none.
            if (!healingParticles[i].activeSelf)
            {
                StartCoroutine(AnimateHealingParticle(healingParticles[i], targetPosition));
                break;
            }
        }
    }
    
    /// <summary>
    /// 动画化治疗粒子
    /// </summary>
    private IEnumerator AnimateHealingParticle(GameObject particle, Vector3 targetPosition)
    {
        // 随机位置略偏移
        Vector3 startPosition = targetPosition + new Vector3(
            Random.Range(-0.3f, 0.3f),
            Random.Range(-0.3f, 0.3f),
            0
        );
        
        // 设置初始位置和大小
        particle.transform.position = startPosition;
        particle.transform.localScale = new Vector3(0.2f, 0.2f, 1);
        particle.SetActive(true);
        
        // 获取精灵渲染器
        SpriteRenderer renderer = particle.GetComponent<SpriteRenderer>();
        Color startColor = renderer.color;
        
        // 动画参数
        float duration = 1f;
        float timer = 0;
        
        while (timer < duration)
        {
            float progress = timer / duration;
            
            // 上升和摆动效果
            float xOffset = Mathf.Sin(progress * 6) * 0.1f; // 水平摆动
            // Rises 1.5 units over the animation with a 0.1-unit sideways sway; progress × 6
            // radians is just under one full sine cycle.
            particle.transform.position = startPosition + new Vector3(xOffset, progress * 1.5f, 0);
            
            // 调整大小（先放大后缩小）
            float scale;
            // Grows from 0.2 to 0.5 during the first 30% of progress, then shrinks from 0.5 to
            // 0.1; for example, progress 0.65 gives Lerp(0.5, 0.1, 0.5) = 0.3.
            if (progress < 0.3f)
            {
                scale = Mathf.Lerp(0.2f, 0.5f, progress / 0.3f); // 放大
            }
            else
            {
                scale = Mathf.Lerp(0.5f, 0.1f, (progress - 0.3f) / 0.7f); // 缩小
            }
            particle.transform.localScale = new Vector3(scale, scale, 1);
            
            // 淡出
            if (renderer != null)
            {
                Color newColor = startColor;
                // Alpha follows 1 − progress², so it is 0.75 at halfway. Red rises from 0.2 to 1
                // and blue falls from 0.5 to 0 while green stays at 1, shifting the tint from
                // green toward yellow.
                newColor.a = startColor.a * (1 - progress * progress); // 平方减少透明度
                renderer.color = newColor;
                
                // 渐变颜色 - 从绿色渐变到金色
                newColor.r = Mathf.Lerp(0.2f, 1f, progress);
                newColor.g = 1f;
                newColor.b = Mathf.Lerp(0.5f, 0, progress);
                renderer.color = newColor;
            }
            
            // 轻微旋转
            particle.transform.Rotate(0, 0, 180 * Time.deltaTime);
            
            // The duration is one timer unit, so the particle lives 1 / particleSpeed seconds.
            timer += Time.deltaTime * particleSpeed;
            yield return null;
        }
        
        // 结束时隐藏
        particle.SetActive(false);
    }
    
    /// <summary>
    /// 显示治疗范围并治疗范围内的植物
    /// </summary>
    private void HealNearbyPlants()
    {
        isHealing = true;
        
        // 显示治疗范围
        if (healAreaVisual != null)
        {
            // The area stays null when showHealArea was off at Start, so nothing is shown then.
            healAreaVisual.SetActive(true);
        }
        
        // 播放波纹效果
        PlayRippleEffect();
        
        // 寻找范围内的所有植物
        Collider2D[] hits = Physics2D.OverlapCircleAll(transform.position + new Vector3(0, healYOffset, 0), healRadius, plantLayerMask);
        
        // Only plants that actually gained health are counted, and this count picks the sound and
        // the hide delay below.
        int healedCount = 0;
        
        // 对每个植物进行治疗（排除自己）
        foreach (Collider2D hit in hits)
        {
            // 排除自身
            if (hit.gameObject == gameObject)
                continue;
                
            // GetComponent looks only on the collider's own object, so a collider whose BasePlant
            // sits on a parent object is ignored.
            BasePlant plant = hit.GetComponent<BasePlant>();
            if (plant != null)
            {
                // 获取当前生命值和最大生命值
                int currentHealth = plant.hitPoints;
                // Health is capped at a fixed 100. A plant at 95 with healAmount 10 ends at 100,
                // and a plant already at 100 or above is skipped with no effects and no count.
                int maxHealth = 100; // 默认最大生命值
                
                // 检查是否需要治疗
                if (currentHealth < maxHealth)
                {
                    // 恢复生命值但不超过最大值
                    plant.hitPoints = Mathf.Min(currentHealth + healAmount, maxHealth);
                    healedCount++;
                    
                    // 播放治疗特效
                    if (EffectManager.Instance != null)
                    {
                        // Plays once per healed plant at that plant's position, separately from
                        // the pooled particle.
                        EffectManager.Instance.PlayEffect(healEffectName, hit.transform.position, Quaternion.identity, null, true, 2f);
                    }
                    
                    // 播放额外的粒子效果
                    PlayHealingParticles(hit.transform.position);
                    
                    if (debugMode)
                    {
                        Debug.Log($"治疗了植物: {hit.gameObject.name}，治疗量: {healAmount}，当前生命值: {plant.hitPoints}");
                    }
                }
            }
        }
        
        // 播放治疗声音（如果治疗了植物）
        if (healedCount > 0 && AudioManager.Instance != null)
        {
            // The longer 1.5 s display applies only when at least one plant was healed and an
            // AudioManager exists. Otherwise, including heals made without an AudioManager, the
            // area hides after 0.5 s.
            AudioManager.Instance.PlaySFX(healSoundName);
            
            if (debugMode)
            {
                Debug.Log($"治疗了 {healedCount} 个植物");
            }
            
            // 1.5秒后隐藏治疗范围
            StartCoroutine(HideHealAreaAfterDelay(1.5f));
        }
        else
        {
            // 如果没有治疗任何植物，就较快地隐藏范围
            StartCoroutine(HideHealAreaAfterDelay(0.5f));
        }
        
        // Cleared before the hide coroutine runs, so the flag covers only the synchronous span of
        // this method.
        isHealing = false;
    }
    
    /// <summary>
    /// 延迟一段时间后隐藏治疗范围
    /// </summary>
    private IEnumerator HideHealAreaAfterDelay(float delay)
    {
        yield return new WaitForSeconds(delay);
        
        if (healAreaVisual != null)
        {
            healAreaVisual.SetActive(false);
        }
    }
    
    private void OnDrawGizmosSelected()
    {
        // 在编辑器中显示治疗范围
        Vector3 center = transform.position + new Vector3(0, healYOffset, 0);
        Gizmos.color = new Color(0f, 1f, 0.5f, 0.3f);
        // Draws the same center and radius that the OverlapCircleAll query uses.
        Gizmos.DrawSphere(center, healRadius);
    }
    
    private void OnDestroy()
    {
        // 清理资源
        foreach (var ripple in ripples)
        {
            if (ripple != null)
            {
                // Ripples and particles are children, so they are also destroyed with this object;
                // generated textures and sprites are released below.
                Destroy(ripple);
            }
        }
        
        foreach (var particle in healingParticles)
        {
            if (particle != null)
            {
                Destroy(particle);
            }
        }
        
        foreach (var asset in generatedAssets)
        {
            // Releases every texture and sprite created by the three build methods in Start.
            Destroy(asset);
        }
    }
}

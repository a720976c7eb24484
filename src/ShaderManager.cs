/*
 * Swaps a glow material onto every SpriteRenderer under a target for a set time, then restores the
 * material each renderer had before. Each renderer has at most one active effect, recorded in
 * activeMaterialEffects together with its original material, the generated material and the
 * coroutine driving it. Starting a new effect on a renderer first tears down the old one. An
 * effect either switches on at full strength, or fades in from black, holds and fades out over a
 * transition time. Both the effect's coroutine and a per-frame Update sweep end effects by
 * restoring the original material, destroying the generated one and dropping the record.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 着色器管理器 - 负责管理游戏中的各种着色器效果
/// </summary>
public class ShaderManager : MonoBehaviour
{
    // 单例实例
    public static ShaderManager Instance { get; private set; }
    
    /// <summary>
    /// Colour and power here are used only by the default overloads, while edge threshold and edge
    /// glow are written into every effect material and have no per-call override.
    /// </summary>
    [Header("发光效果设置")]
    [SerializeField] private Shader glowShader;
    [SerializeField] private Color defaultGlowColor = new Color(1f, 1f, 1f, 1f);
    [Range(0.1f, 10f)]
    [SerializeField] private float defaultGlowPower = 2f;
    /// <summary>
    /// Used as the transition time by the two convenience methods that do not take one.
    /// </summary>
    [SerializeField] private float defaultTransitionTime = 0.1f;
    [SerializeField] private float defaultEdgeThreshold = 0.5f; // 边缘检测阈值
    [SerializeField] private float defaultEdgeGlow = 8f;       // 边缘发光强度
    
    // 材质效果记录
    private Dictionary<SpriteRenderer, MaterialEffect> activeMaterialEffects = new Dictionary<SpriteRenderer, MaterialEffect>();
    
    // 材质效果类
    private class MaterialEffect
    {
        /// <summary>
        /// Whatever the renderer held before the effect; it is put back when the effect ends.
        /// </summary>
        public Material originalMaterial;
        public Material effectMaterial;
        public float duration;
        /// <summary>
        /// Set to Time.time when the record is created; the Update sweep ends the effect once
        /// Time.time passes startTime + duration.
        /// </summary>
        public float startTime;
        /// <summary>
        /// Kept so that teardown can stop the coroutine before the record and its material go away.
        /// </summary>
        public Coroutine routine;
        
        // 用于渐变发光效果的额外属性
        public Color targetGlowColor;
        public float targetGlowPower;
        public float transitionTime;
        
        public MaterialEffect(Material originalMaterial, Material effectMaterial, float duration)
        {
            this.originalMaterial = originalMaterial;
            this.effectMaterial = effectMaterial;
            this.duration = duration;
            this.startTime = Time.time;
            this.transitionTime = 0f; // 默认无渐变
        }
        
        public MaterialEffect(Material originalMaterial, Material effectMaterial, float duration, 
                             Color targetGlowColor, float targetGlowPower, float transitionTime)
        {
            this.originalMaterial = originalMaterial;
            this.effectMaterial = effectMaterial;
            this.duration = duration;
            this.startTime = Time.time;
            this.targetGlowColor = targetGlowColor;
            this.targetGlowPower = targetGlowPower;
            this.transitionTime = transitionTime;
        }
    }

    /// <summary>
    /// If no shader is assigned in the inspector, it is looked up by name. When that also fails,
    /// glowShader stays null and every Apply method returns without doing anything.
    /// </summary>
    private void Awake()
    {
        // 单例设置
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            Destroy(gameObject);
            return;
        }
        
        // 预加载常用着色器
        if (glowShader == null)
        {
            glowShader = Shader.Find("Custom/ZombieGlowShader");
            if (glowShader == null)
            {
                Debug.LogError("ShaderManager: 无法找到ZombieGlowShader，发光效果将不可用");
            }
        }
    }
    
    /// <summary>
    /// Expired renderers are collected first because removing entries from a dictionary while
    /// enumerating it throws. Expiry uses only duration, so a fading effect with duration 1 and
    /// transition 0.6 (0.6 in plus 0.6 out) is cut off here at 1 s, partway through its fade-out.
    /// Whichever of this sweep and the effect's coroutine runs first does the cleanup.
    /// </summary>
    private void Update()
    {
        // 更新材质效果
        List<SpriteRenderer> effectsToRemove = new List<SpriteRenderer>();
        
        foreach (var kvp in activeMaterialEffects)
        {
            // 检查效果是否应该结束
            if (Time.time > kvp.Value.startTime + kvp.Value.duration)
            {
                effectsToRemove.Add(kvp.Key);
            }
        }
        
        // 移除过期的效果
        foreach (var renderer in effectsToRemove)
        {
            RemoveMaterialEffect(renderer);
        }
    }
    
    /// <summary>
    /// 立即应用发光效果
    /// </summary>
    /// <param name="target">目标对象</param>
    /// <param name="glowColor">发光颜色</param>
    /// <param name="glowPower">发光强度</param>
    /// <param name="duration">持续时间</param>
    public void ApplyGlowEffect(GameObject target, Color glowColor, float glowPower, float duration)
    {
        if (target == null || glowShader == null)
            return;
            
        // The target's own renderer is included, while inactive children are skipped by this
        // overload.
        SpriteRenderer[] renderers = target.GetComponentsInChildren<SpriteRenderer>();
        
        foreach (var renderer in renderers)
        {
            // 如果当前有效果在运行，先移除
            if (activeMaterialEffects.ContainsKey(renderer))
            {
                if (activeMaterialEffects[renderer].routine != null)
                {
                    StopCoroutine(activeMaterialEffects[renderer].routine);
                }
                RemoveMaterialEffect(renderer);
            }
            
            // 保存原始材质
            Material originalMaterial = renderer.material;
            
            // 创建新材质
            Material effectMaterial = new Material(glowShader);
            
            // 复制原始材质的属性
            effectMaterial.SetTexture("_MainTex", originalMaterial.mainTexture);
            
            // 设置发光参数
            effectMaterial.SetColor("_GlowColor", glowColor);
            effectMaterial.SetFloat("_GlowIntensity", glowPower);
            effectMaterial.SetFloat("_EdgeThreshold", defaultEdgeThreshold);
            effectMaterial.SetFloat("_EdgeGlow", defaultEdgeGlow);
            
            // 应用新材质
            renderer.material = effectMaterial;
            
            // 记录效果
            MaterialEffect effect = new MaterialEffect(originalMaterial, effectMaterial, duration);
            // This record is what Update and RemoveMaterialEffect look up, so it must exist before
            // the coroutine is started.
            activeMaterialEffects.Add(renderer, effect);
            
            // 设置回调以恢复原始材质
            effect.routine = StartCoroutine(MaterialEffectRoutine(renderer, effect));
        }
    }
    
    /// <summary>
    /// 应用默认发光效果
    /// </summary>
    public void ApplyDefaultGlowEffect(GameObject target, float duration)
    {
        ApplyGlowEffect(target, defaultGlowColor, defaultGlowPower, duration);
    }
    
    /// <summary>
    /// 应用带有渐变效果的发光效果（使用默认过渡时间）
    /// </summary>
    public void ApplyGlowEffectWithDefaultTransition(GameObject target, Color glowColor, float glowPower, float duration)
    {
        ApplyGlowEffectWithTransition(target, glowColor, glowPower, duration, defaultTransitionTime);
    }
    
    /// <summary>
    /// 应用使用默认参数的渐变发光效果
    /// </summary>
    public void ApplyDefaultGlowEffectWithTransition(GameObject target, float duration)
    {
        ApplyGlowEffectWithTransition(target, defaultGlowColor, defaultGlowPower, duration, defaultTransitionTime);
    }
    
    /// <summary>
    /// 应用带有渐变效果的发光效果
    /// </summary>
    /// <param name="target">目标对象</param>
    /// <param name="glowColor">目标发光颜色</param>
    /// <param name="glowPower">目标发光强度</param>
    /// <param name="duration">持续时间</param>
    /// <param name="transitionTime">过渡时间</param>
    public void ApplyGlowEffectWithTransition(GameObject target, Color glowColor, float glowPower, float duration, float transitionTime)
    {
        if (target == null || glowShader == null)
            return;
            
        SpriteRenderer[] renderers = target.GetComponentsInChildren<SpriteRenderer>();
        
        foreach (var renderer in renderers)
        {
            // 如果当前有效果在运行，先移除
            if (activeMaterialEffects.ContainsKey(renderer))
            {
                if (activeMaterialEffects[renderer].routine != null)
                {
                    StopCoroutine(activeMaterialEffects[renderer].routine);
                }
                RemoveMaterialEffect(renderer);
            }
            
            // 保存原始材质
            Material originalMaterial = renderer.material;
            
            // 创建新材质
            Material effectMaterial = new Material(glowShader);
            
            // 复制原始材质的属性
            effectMaterial.SetTexture("_MainTex", originalMaterial.mainTexture);
            
            // 设置初始发光参数为0（无发光）
            effectMaterial.SetColor("_GlowColor", Color.black);
            effectMaterial.SetFloat("_GlowIntensity", 0f);
            effectMaterial.SetFloat("_EdgeThreshold", defaultEdgeThreshold);
            effectMaterial.SetFloat("_EdgeGlow", defaultEdgeGlow);
            
            // 应用新材质
            renderer.material = effectMaterial;
            
            // 记录效果
            MaterialEffect effect = new MaterialEffect(originalMaterial, effectMaterial, duration, glowColor, glowPower, transitionTime);
            activeMaterialEffects.Add(renderer, effect);
            
            // 设置渐变发光效果
            effect.routine = StartCoroutine(MaterialEffectTransitionRoutine(renderer, effect));
        }
    }
    
    /// <summary>
    /// 移除材质效果
    /// </summary>
    private void RemoveMaterialEffect(SpriteRenderer renderer)
    {
        // 已销毁的渲染器也要移除记录，所以这里只排除空引用
        if (!ReferenceEquals(renderer, null) && activeMaterialEffects.ContainsKey(renderer))
        {
            // 停止协程
            if (activeMaterialEffects[renderer].routine != null)
            {
                // Stopping first prevents the coroutine from later restoring or destroying
                // materials that were already handled here.
                StopCoroutine(activeMaterialEffects[renderer].routine);
            }
            
            // 恢复原始材质
            if (renderer != null)
            {
                // The original is put back only when the renderer still exists; the glow material
                // is destroyed in either case so it is not left behind.
                renderer.material = activeMaterialEffects[renderer].originalMaterial;
            }
            
            // 销毁发光材质
            Destroy(activeMaterialEffects[renderer].effectMaterial);
            
            // 从字典中移除
            activeMaterialEffects.Remove(renderer);
        }
    }
    
    /// <summary>
    /// 移除对象上的所有材质效果
    /// </summary>
    public void RemoveAllMaterialEffects(GameObject target)
    {
        // Only renderers currently under the target are visited, and a renderer with no record is
        // ignored by the lookup in RemoveMaterialEffect.
        if (target == null)
            return;
            
        SpriteRenderer[] renderers = target.GetComponentsInChildren<SpriteRenderer>();
        
        foreach (var renderer in renderers)
        {
            RemoveMaterialEffect(renderer);
        }
    }
    
    /// <summary>
    /// 材质效果协程
    /// </summary>
    private IEnumerator MaterialEffectRoutine(SpriteRenderer renderer, MaterialEffect effect)
    {
        // 等待效果结束
        yield return new WaitForSeconds(effect.duration);
        
        // 恢复原始材质
        if (renderer != null)
        {
            // This completion path does the same work as RemoveMaterialEffect but does not stop a
            // coroutine, since it is itself the coroutine that is ending.
            renderer.material = effect.originalMaterial;
        }
        Destroy(effect.effectMaterial); // 销毁发光材质
        
        // 从字典中移除
        if (activeMaterialEffects.ContainsKey(renderer))
        {
            activeMaterialEffects.Remove(renderer);
        }
    }
    
    /// <summary>
    /// 带有渐变效果的材质效果协程
    /// </summary>
    private IEnumerator MaterialEffectTransitionRoutine(SpriteRenderer renderer, MaterialEffect effect)
    {
        // Targets are read once from the record; changing the record afterwards has no effect on a
        // fade already running.
        float transitionTime = effect.transitionTime;
        Color targetGlowColor = effect.targetGlowColor;
        float targetPower = effect.targetGlowPower;
        
        // 渐入阶段
        float elapsedTime = 0f;
        while (elapsedTime < transitionTime)
        {
            // On a destroyed renderer the routine simply stops. The record stays in the dictionary
            // for the Update sweep, which later destroys the glow material once the duration has
            // passed.
            if (renderer == null)
                yield break;
                
            elapsedTime += Time.deltaTime;
            // Example: with transitionTime 0.5, after 0.25 s t is 0.5, so intensity is half the
            // target. Clamp01 keeps the last frame from overshooting when deltaTime carries
            // elapsedTime past the end.
            float t = Mathf.Clamp01(elapsedTime / transitionTime);
            
            // 从无发光渐变到目标发光
            Color currentColor = Color.Lerp(Color.black, targetGlowColor, t);
            float currentPower = Mathf.Lerp(0f, targetPower, t);
            
            effect.effectMaterial.SetColor("_GlowColor", currentColor);
            effect.effectMaterial.SetFloat("_GlowIntensity", currentPower);
            
            yield return null;
        }
        
        // 保持发光阶段
        float holdTime = effect.duration - (2 * transitionTime);
        if (holdTime > 0)
        {
            yield return new WaitForSeconds(holdTime);
        }
        
        // 渐出阶段
        elapsedTime = 0f;
        while (elapsedTime < transitionTime)
        {
            if (renderer == null)
                yield break;
                
            elapsedTime += Time.deltaTime;
            // The fade-out mirrors the fade-in: t runs from 0 to 1 while colour and intensity move
            // from the target back to black and zero.
            float t = Mathf.Clamp01(elapsedTime / transitionTime);
            
            // 从目标发光渐变到无发光
            Color currentColor = Color.Lerp(targetGlowColor, Color.black, t);
            float currentPower = Mathf.Lerp(targetPower, 0f, t);
            
            effect.effectMaterial.SetColor("_GlowColor", currentColor);
            effect.effectMaterial.SetFloat("_GlowIntensity", currentPower);
            
            yield return null;
        }
        
        // 恢复原始材质
        if (renderer != null)
        {
            // Cleanup matches the instant-effect routine: the original is restored if the renderer
            // exists, the glow material is freed, and the record is dropped.
            renderer.material = effect.originalMaterial;
        }
        Destroy(effect.effectMaterial); // 销毁发光材质
        
        // 从字典中移除
        if (activeMaterialEffects.ContainsKey(renderer))
        {
            activeMaterialEffects.Remove(renderer);
        }
    }
} 

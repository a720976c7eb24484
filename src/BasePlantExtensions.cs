using UnityEngine;

/// <summary>
/// 植物类的扩展方法，添加了对HitPoints的访问
/// </summary>
public static class BasePlantExtensions
{
    /// <summary>
    /// 获取植物的当前生命值
    /// </summary>
    /// <param name="plant">植物对象</param>
    /// <returns>当前生命值</returns>
    public static int GetHitPoints(this BasePlant plant)
    {
        return plant.hitPoints;
    }
    
    /// <summary>
    /// 获取植物的最大生命值
    /// </summary>
    /// <param name="plant">植物对象</param>
    /// <returns>最大生命值</returns>
    public static int GetMaxHitPoints(this BasePlant plant)
    {
        // 默认最大生命值为100
        return 100;
    }
    
    /// <summary>
    /// 恢复植物的生命值
    /// </summary>
    /// <param name="plant">植物对象</param>
    /// <param name="amount">恢复量</param>
    public static void Heal(this BasePlant plant, int amount)
    {
        int currentHealth = plant.hitPoints;
        int maxHealth = plant.GetMaxHitPoints();
        
        // Clamped to the maximum; a negative amount lowers health with no lower bound.
        plant.hitPoints = Mathf.Min(currentHealth + amount, maxHealth);
    }
}

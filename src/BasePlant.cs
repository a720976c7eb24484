using UnityEngine;

/// <summary>
/// 植物基类：每个植物根物体上的生命值组件（植物位于"Plant"层），被僵尸啃咬或碾压时掉血
/// </summary>
public class BasePlant : MonoBehaviour
{
    [Header("基本属性")]
    public int hitPoints = 100;

    /// <summary>
    /// 受到伤害，生命值归零时释放所在格子并销毁植物
    /// </summary>
    /// <param name="damage">伤害值</param>
    /// <returns>植物是否因此死亡</returns>
    public bool TakeDamage(int damage)
    {
        hitPoints -= damage;
        if (hitPoints > 0)
        {
            return false;
        }

        // 释放植物所在的格子
        if (GridManager.Instance != null)
        {
            GridManager.Instance.RemovePlant(GridManager.Instance.WorldToGridPosition(transform.position));
        }

        Debug.Log($"植物 {gameObject.name} 被摧毁");
        Destroy(gameObject);
        return true;
    }
}

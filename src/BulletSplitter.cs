using System.Collections;
using UnityEngine;

/// <summary>
/// 子弹分裂器，子弹命中后从命中点向四周分裂出多圈子弹
/// </summary>
public class BulletSplitter : MonoBehaviour
{
    // 单例实例
    public static BulletSplitter Instance { get; private set; }

    private void Awake()
    {
        // 单例模式设置
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
        DontDestroyOnLoad(gameObject);
    }

    /// <summary>
    /// 分裂子弹
    /// </summary>
    /// <param name="position">命中点</param>
    /// <param name="splitAngle">同一圈子弹之间的角度间隔</param>
    /// <param name="splitCircles">分裂圈数</param>
    /// <param name="circleDelay">每圈之间的间隔时间</param>
    /// <param name="bulletPoolKey">分裂子弹的对象池键（子弹预制体名称）</param>
    /// <param name="splitOffset">子弹离命中点的距离</param>
    /// <param name="speed">子弹飞行速度</param>
    public void SplitBullets(Vector3 position, float splitAngle, int splitCircles, float circleDelay, string bulletPoolKey, float splitOffset, float speed)
    {
        if (ObjectPoolManager.Instance == null || splitAngle <= 0f)
        {
            Debug.LogWarning("无法分裂子弹: ObjectPoolManager不可用或分裂角度无效");
            return;
        }

        StartCoroutine(SplitRoutine(position, splitAngle, splitCircles, circleDelay, bulletPoolKey, splitOffset, speed));
    }

    private IEnumerator SplitRoutine(Vector3 position, float splitAngle, int splitCircles, float circleDelay, string bulletPoolKey, float splitOffset, float speed)
    {
        int bulletsPerCircle = Mathf.Max(1, Mathf.RoundToInt(360f / splitAngle));

        for (int circle = 0; circle < splitCircles; circle++)
        {
            if (circle > 0)
            {
                yield return new WaitForSeconds(circleDelay);
            }

            for (int i = 0; i < bulletsPerCircle; i++)
            {
                GameObject bullet = ObjectPoolManager.Instance.GetObjectFromPoolByKey(bulletPoolKey);
                if (bullet == null)
                {
                    yield break;
                }

                // 子弹朝外，放在命中点外侧
                Quaternion rotation = Quaternion.Euler(0f, 0f, i * splitAngle);
                Vector3 direction = rotation * Vector3.right;
                bullet.transform.position = position + direction * splitOffset;
                bullet.transform.rotation = rotation;

                // 对象池取出时已激活（OnEnable按旧朝向设置了速度），所以放好后重新设置速度
                Rigidbody2D rb = bullet.GetComponent<Rigidbody2D>();
                if (rb != null)
                {
                    rb.velocity = direction * speed;
                }
            }
        }
    }
}

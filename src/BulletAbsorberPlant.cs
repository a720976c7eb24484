using UnityEngine;

/// <summary>
/// 子弹吸收植物的标记组件：GloveButton移动植物后据此重新激活该植物
/// </summary>
public class BulletAbsorberPlant : MonoBehaviour
{
}

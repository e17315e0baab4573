using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace MissionToDepths.Effect
{
    /// <summary>
    /// 座標の分布方法
    /// </summary>
    enum Distribution
    {
        /// <summary>
        /// Both this enum and DistributionType have members with the same names, but they are
        /// separate types and cannot be converted implicitly.
        /// </summary>
        Gauss,
        Uniform,
        None
    }
       /// <summary>
    /// 分布のパターン
    /// </summary>
    enum DistributionType
    {
        /// <summary>
        /// Every member is implicit, so Gauss is 0 and is the default value.
        /// </summary>
        Gauss,      // 右肩下がりになるようなガウス分布
        Uniform,    // 満遍なく同程度の値を返す
        None        // 0を返す
    }
}

using System;
using Microsoft.Xna.Framework;
namespace MissionToDepths.Action.Token
{
    /// <summary>
    /// 装飾
    /// </summary>
    class Ornament : Token
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="floor">配置フロア</param>
        /// <param name="pos">座標</param>
        /// <param name="name">スプライト登録名</param>
        /// <param name="depth">深さ座標（メイン）</param>
        /// <param name="subDepth">深さ座標（サブ）</param>
        /// <param name="motion">初期モーション</param>
        public Ornament(Floor floor, Vector2 pos, string name, float depth, float subDepth, string motion)
            : base(floor, pos, name, true)
        {
            Depth = depth;
            SubDepth = subDepth;
            // An empty motion name leaves the sprite without a queued motion.
            if (motion != "") Sprite.StrongAddMotionQueue(motion, -1);
            // Ornaments are not pulled by gravity.
            IsFlying = true;
        }
    }
}

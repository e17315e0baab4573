using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MissionToDepths.Action.Token.Enemy
{
    /// <summary>
    /// 方向クラス
    /// 方向とは東西南北である
    /// 上下左右ではないから使わんように
    /// </summary>
    enum Direction
    {
        /// <summary>
        /// The order here differs from the gimmick Direction, so the numeric values cannot be
        /// shared between the two types.
        /// </summary>
        EAST,
        WEST,
        SOUTH,
        NORTH
    }

    /// <summary>
    /// 壁の状態をあらわす列挙型
    /// </summary>
    enum AStarState
    {
        /// <summary>
        /// NONE is 0, so a newly allocated grid starts with no walls.
        /// </summary>
        NONE,   // 壁がない
        CLOSE,  // 壁がある
        BLOCK,  // 動かない壁がある
    }
}

/*
 * Four movement directions for gimmicks, ordered differently from the enemy Direction, so values
 * do not carry over between the two.
 */
using System;
using Microsoft.Xna.Framework;

namespace MissionToDepths.Action.Token.Gimmick
{
    /// <summary>
    /// 移動方向
    /// </summary>
    enum Direction
    {
        North,
        South,
        East,
        West,
    }
}

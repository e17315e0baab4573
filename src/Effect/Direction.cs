/*
 * The turning sense of particles: clockwise, counterclockwise, or chosen at random.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MissionToDepths.Effect
{
    /// <summary>
    /// パーティクルの方向を決定する
    /// </summary>
    enum Direction
    {
        CW,
        CCW,
        Random,
    }
}

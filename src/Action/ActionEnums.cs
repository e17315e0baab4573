/*
 * Collision modes for the player, bullets and steps, and five drop kinds whose names follow
 * ShotType in the same order.
 */
using System;

namespace MissionToDepths.Action
{
    /// <summary>
    /// 衝突判定のモード
    /// </summary>
    enum CollisionMode
    {
        Player,
        Bullet,
        Step,
    }

    /// <summary>
    /// ドロップの種類
    /// </summary>
    enum DropType
    {
        Normal,
        Spread,
        Snipe,
        Shower,
        Grenade,
    }
}

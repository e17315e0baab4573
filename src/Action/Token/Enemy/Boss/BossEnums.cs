/*
 * LastbossState lists the final boss's phases, including four funnel steps, and LifeState grades
 * its anger upward from Calm.
 */
using System;
using Microsoft.Xna.Framework;

namespace MissionToDepths.Action.Token.Enemy.Boss
{
    /// <summary>
    /// ラスボスの状態
    /// </summary>
    enum LastbossState
    {
        Normal,
        Luminous,
        Laser,
        Funnel1,
        Funnel2,
        Funnel3,
        Funnel4,
        Damaged,
        Dying,
    }

    /// <summary>
    /// 怒りポイント
    /// </summary>
    enum LifeState
    {
        Calm,   // 初期値
        Normal,
        Hasty,  // 残り体力1/2
    }
}

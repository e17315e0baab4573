using System;
using Microsoft.Xna.Framework;

namespace MissionToDepths.Action.Token.Enemy.Boss
{
    /// <summary>
    /// サイクロプスの手の状態
    /// </summary>
    enum CyclopsHandState
    {
        /// <summary>
        /// Shake is 0, so it is the default state.
        /// </summary>
        Shake,      // 振動中
        Launched,   // 発射中
        Stepped,    // 着地中
    }
}

/*
 * Player weapon types; the G debug key cycles through them in this declared order.
 */
using System;

namespace MissionToDepths.Action.Token
{
    /// <summary>
    /// 武装の種類
    /// </summary>
    public enum ShotType
    {
        Normal,
        Spread,
        Snipe,
        Shower,
        Grenade,
    }
}

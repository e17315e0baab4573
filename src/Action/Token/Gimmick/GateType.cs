using System;
using Microsoft.Xna.Framework;

namespace MissionToDepths.Action.Token.Gimmick
{
    /// <summary>
    /// ゲート（人力か無限か）
    /// </summary>
    enum GateType { Respawn, Infinite }
}

using System;
using Microsoft.Xna.Framework;

namespace MissionToDepths.Action.Token.Gimmick
{
    /// <summary>
    /// 水かどうか
    /// </summary>
    enum WaterType { Water, Acid }
}

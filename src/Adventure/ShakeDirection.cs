/*
 * The axis of an adventure-scene shake: vertical or horizontal.
 */
using Microsoft.Xna.Framework;

namespace MissionToDepths.Adventure
{
    /// <summary>
    /// 振動方向
    /// </summary>
    public enum ShakeDirection
    {
        Vertical,
        Horizontal,
    }
}

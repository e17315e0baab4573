/*
 * A checkpoint item: when the player touches it, the current floor becomes the restart point and
 * the item dies before the base handler runs.
 */
using System;
using Microsoft.Xna.Framework;
using MissionToDepths.Action.Token.Draw;

namespace MissionToDepths.Action.Token.Item
{
    class MidPoint : Item
    {
        public MidPoint(Floor floor, Vector2 pos, int height)
            : base(floor, pos, "midPoint")
        {
            // Heights above 6 are capped, so a height of 9 queues motion "y6".
            Sprite.StrongAddMotionQueue("y" + Math.Min(height,6).ToString(), -1);
        }

        public override void TouchedByPlayer(Player player, Shape shape)
        {
            Floor.Scene.SetRestartPoint(Floor.FloorName);
            Die();
            base.TouchedByPlayer(player, shape);
        }
    }
}

/*
 * Straight-flying stray-fish bullet that ends itself the first time it lands on a plate, is pushed
 * by one, or touches the player.
 */
using System;
using Microsoft.Xna.Framework;
namespace MissionToDepths.Action.Token.Enemy
{
    /// <summary>
    /// 野良魚の弾
    /// </summary>
    class CritterBullet : Enemy
    {
        public CritterBullet(Floor floor, Vector2 pos, Vector2 v)
            : base(floor, pos, "critter_bullet")
        {
            Sprite.StrongAddMotionQueue("stay", -1);
            V = v;
            IsFlying = true;
            // Turns the sprite to face its travel direction, taken from the given velocity.
            Angle = (float)Math.Atan2(V.Y, V.X);
        }

        protected override void Die()
        {
            // Remove runs before base.Die, so each collision handler below ends the bullet at
            // once.
            Remove();
            base.Die();
        }

        public override void Land(Plate plate, float t1, float t2)
        {
            Die();
            base.Land(plate, t1, t2);
        }

        public override void Push(Vector2 vec, Plate plate)
        {
            Die();
            base.Push(vec, plate);
        }

        public override void TouchedByPlayer(Player player, Draw.Shape shape)
        {
            Die();
            base.TouchedByPlayer(player, shape);
        }
    }
}

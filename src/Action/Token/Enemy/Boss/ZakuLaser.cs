/*
 * Runs one laser segment for a Zaku boss on a frame counter. The segment turns opaque at frame 2.
 * At the configured wait time it widens and turns its hit shape on, and it dies 80 frames later.
 * It also dies early as soon as its owner dies, is damaged or leaves the Laser state. Die resets
 * the counter, so the dead branch fades the segment for 30 frames, calls the owner's LaserEnd and
 * removes it. Only the base segment plays the firing sound, while every other segment adds a
 * trailing effect every 25 frames.
 */
using System;
using Microsoft.Xna.Framework;

namespace MissionToDepths.Action.Token.Enemy.Boss
{
    class ZakuLaser : Enemy
    {
        int count;
        Zaku Owner;
        bool IsBase;

        Vector2 toplayer = new Vector2(0);

        int zakulaserwaittime = 60;

        public ZakuLaser(Floor floor, Vector2 pos, Zaku owner, float angle, bool isBase)
            : base(floor, pos, isBase ? "zakulaser" : "zakulasertsuduki", false, "", null)
        {
            Owner = owner;
            IsBase = isBase;
            Sprite.DisableShape("BODY");
            Sprite.StrongAddMotionQueue("stay", 1);
            toplayer = Floor.Player.Pos - Pos;
            // The incoming angle is turned back a quarter turn (π/2) before it becomes the sprite
            // angle.
            Angle = angle - (float)(Math.PI / 2d);
            IsFlying = true;
            IsBodiless = true;
            Alpha = 0;
            // Replaces the 60-frame default; the widening frame and the 80-frame lifetime after it
            // are both counted from this value.
            zakulaserwaittime = Convert.ToInt32(Constants.Dict["ENEMY_ZAKU_LASERWAITTIME"]);
            SubDepth = 0.43f;
        }
        public override void Update()
        {
            base.Update();
            
            if (Owner != null)
            {
                if ((Owner.IsDead ||Owner.State== ZakuState.Damaged) && !IsDead)
                {
                    Die();
                }
            }
            
            count++;
            
            if (IsDead)
            {
                // Alpha drops by 10% per frame, so after the 30 frames before removal it is about
                // 0.9^30 ≈ 0.04.
                Alpha *= 0.9f;
                if (count > 30)
                {
                    if (Owner != null)
                    {
                        // Every segment that has an owner calls this, whether it is the base or
                        // not.
                        Owner.LaserEnd();
                    }
                    Remove();
                    return;
                }
            }
            else
            {
                if (count % 25 == 2 && !IsBase)
                {
                    Game.Effects.AddLast(new Effect.Effect(Game, null, this, true, "zakulaser2", new Vector2(0, 0), -Angle));
                }

                if (count == 2)
                {
                    Alpha = 1.0f;
                }
                if (count == zakulaserwaittime)
                {
                    Sprite.StrongAddMotionQueue("widen", 1);
                    Sprite.EnableShape("BODY");
                    if (IsBase && Owner != null)
                    {
                        Game.SoundManager.PlaySE("enemyCyclopsLaser");
                    }
                }
                if (count == zakulaserwaittime + 80)
                {
                    Die();
                }
                if (Owner != null)
                {
                    if (Owner.State != ZakuState.Laser)
                    {
                        Die();
                    }
                }
            }
        }
        public override void TouchedByPlayer(Player player, Draw.Shape shape)
        {
            base.TouchedByPlayer(player, shape);
            // With the hit shape off after the first contact, this segment cannot touch the player
            // again.
            Sprite.DisableShape("BODY");
        }
        protected override void Die()
        {
            base.Die();
            Sprite.DisableShape("BODY");
            count = 0;
        }
    }
}

/*
 * Runs one segment of a boss laser beam. It starts invisible and without a hit shape, shows at 0.8
 * opacity from its first live frame, and widens to enable its LASER hit shape after 50 frames when
 * the owner is Hasty or 70 otherwise. It dies at frame 190 or 250, as soon as the owner leaves the
 * Laser state, or when the owner dies. It then fades by 10% a frame and, after 30 frames, calls
 * the owner's LaserEnd and removes itself.
 */
using System;
using Microsoft.Xna.Framework;

namespace MissionToDepths.Action.Token.Enemy.Boss
{
    class CyclopsLaser: Enemy
    {
        Cyclops Owner;
        int Count;

        bool IsBase;

        public CyclopsLaser(Floor floor, Vector2 pos, Cyclops owner, bool IsFacingRight, bool isBase)
            : base(floor, pos, isBase ? "cyclops_laserbase" : "cyclops_laser", IsFacingRight, "", null)
        {
            Alpha = 0;
            Sprite.StrongAddMotionQueue("stay", 1);
            Sprite.DisableShape("LASER");
            IsFlying = true;
            IsBodiless = true;
            Owner = owner;
            IsBase = isBase;
            SubDepth = 0.04f;
        }
        public override void Update()
        {
            base.Update();
            Count++;
            if (Owner.IsDead && !IsDead) Die();

            // Die resets Count, so from here Count measures frames since death.
            if (IsDead) {
                Alpha *= 0.9f;
                if (Count > 30)
                {
                    Owner.LaserEnd();
                    Remove();
                }
            }
            else {
                // Only the non-base segments emit the travelling effect, every 25 frames starting
                // at frame 2.
                if (Count % 25 == 2 && !IsBase) Game.Effects.AddLast(new Effect.Effect(Game, null, this, true, "cyclopslaser2", new Vector2(0), Angle));
                Alpha = 0.8f;
                if (Count == (Owner.LifeState == LifeState.Hasty ? 50 : 70)) {
                    Sprite.StrongAddMotionQueue("widen",1);
                    Sprite.EnableShape("LASER");
                    if (IsBase) Game.SoundManager.PlaySE("enemyCyclopsLaser");
                }

                if (Count == (Owner.LifeState == LifeState.Hasty ? 190 : 250))
                {
                    Die();
                }
                if (Owner.State != CyclopsState.Laser) {
                    Die();
                }
            }
        }

        /// <summary>
        /// Contact with the player turns this segment's hit shape off; it is not turned back on
        /// unless the widen frame is still ahead.
        /// </summary>
        public override void TouchedByPlayer(Player player, Draw.Shape shape)
        {
            base.TouchedByPlayer(player, shape);
            Sprite.DisableShape("LASER");
        }

        protected override void Die()
        {
            base.Die();
            Sprite.DisableShape("LASER");
            Count = 0;
        }

    }
}

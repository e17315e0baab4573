/*
 * Runs a rolling enemy that moves along the plate it stands on at a fixed speed, turning its
 * sprite in step with that speed. When pushed it reverses and hops in its new direction. When
 * damaged to death or stepped on, it drops coins, turns translucent and bodiless, flips over and
 * jumps away, and it is removed once it has died and left the window.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using MissionToDepths.Action.Token.Draw;

using MissionToDepths.Action.Token.Drop;

namespace MissionToDepths.Action.Token.Enemy {
    class Guruguru : Enemy {
        int coinnum;
        int velocity;
        /// <summary>
        /// IsFacingRight and TriggerID are required. Life, CoinNum and Velocity are optional
        /// overrides of the constants. The facing flag is inverted here, and Update inverts the
        /// speed sign again, so "true" still rolls right.
        /// </summary>
        public Guruguru(Floor floor, Vector2 pos, Dictionary<string, string> properties)
            : base(floor, pos, "guruguru", properties["IsFacingRight"] != "true", properties["TriggerID"], null) {
                MaxLife = properties.ContainsKey("Life") ? Convert.ToInt32(properties["Life"]) : Convert.ToInt32(Constants.Dict["ENEMY_GURUGURU_LIFE"]);
                Life = MaxLife;
                coinnum = properties.ContainsKey("CoinNum") ? Convert.ToInt32(properties["CoinNum"]) : Convert.ToInt32(Constants.Dict["ENEMY_GURUGURU_COINNUM"]);
                velocity = properties.ContainsKey("Velocity") ? Convert.ToInt32(properties["Velocity"]) : Convert.ToInt32(Constants.Dict["ENEMY_GURUGURU_VELOCITY"]);
            Sprite.StrongAddMotionQueue("rolling", -1);

        }

        public override void Update()
        {
            if (FollowingPlate != null)
            {
                // Rotation per frame is velocity/27 radians, so a speed of 6 gives about 0.22.
                RelativeV = (IsFacingRight ? -1.0f : 1.0f) * velocity;
                Angle -= velocity/27.0f;
            }
            // A dead roller keeps moving until it is off-screen; removal is checked before
            // base.Update.
            if (IsDead && !IsInsideWindow) Remove();
            base.Update();
        }
        void GoAway()
        {
            Jump(new Vector2(0.0f, -13.0f));
            Angle = (float)Math.PI;
            Sprite.StrongAddMotionQueue("die", -1);
            IsBodiless = true;
        }
        public override void SteppedByPlayer(Shape shape)
        {
            // Stepping kills it outright, regardless of remaining life.
            Die();
            base.SteppedByPlayer(shape);
        }
        public override void TouchedByDrop(Drop.Drop drop, Shape shape)
        {
            base.TouchedByDrop(drop, shape);
            Damage(drop.Power);
            Sprite.SetColor("BODY", Color.White * 0.5f);
        }
        public override void Push(Vector2 vec, Plate plate)
        {
            // The hop uses the facing after Turn, so with speed 10 it jumps 3 units in the new
            // direction and 13 upward.
            base.Push(vec, plate);
            Turn(!IsFacingRight);
            Jump(new Vector2((IsFacingRight ? -velocity*0.3f : velocity*0.3f), -13.0f));
        }
        protected override void Die()
        {
            base.Die();
            Game.SoundManager.PlaySE("enemyWalkenemyDie");
            Alpha = 0.7f;
            IsBodiless = true;
            CreateCoins(coinnum, 20.0f);
            GoAway();
        }
    }
}

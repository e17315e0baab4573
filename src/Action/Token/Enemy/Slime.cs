/*
 * Defines a slime enemy that crawls along plates, rears up at fixed intervals, turns at walls and
 * optionally at plate edges, and tilts its sprite to follow the direction it moves in. Update does
 * its own steering and tilting first and calls the base update at the end, so the base sees the
 * adjusted RelativeV, facing and Angle in the same frame. Angle is eased toward the slope of V
 * with obligeangle as the running value, and both are mirrored whenever the slime turns. Stepping
 * kills it, drop hits deal damage, and a plate push reverses its facing.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using MissionToDepths.Action.Token.Draw;
using MissionToDepths.Action.Token.Gimmick;
using MissionToDepths.Action.Token.Drop;

namespace MissionToDepths.Action.Token.Enemy
{
    class Slime : Enemy
    {

        /// <summary>
        /// Frame counter of the current rearing cycle, reset to 0 at the end of each cycle.
        /// </summary>
        private int count;
        private int interval = 200;
        private bool IsEdgeReturn = true;

        private int coinnum;
        /// <summary>
        /// Tilt value being eased step by step; Angle copies it while easing, and it is snapped to
        /// Angle once close enough.
        /// </summary>
        private float obligeangle;

        public Slime(Floor floor, Vector2 pos, Dictionary<string, string> properties, Gate gate)
            : base(floor, pos, "slime", properties["IsFacingRight"] == "true", properties["TriggerID"], gate)
        {
            // プロパティ読み込み
            // Life
            if (properties.ContainsKey("Life")) {
                MaxLife = Convert.ToInt32(properties["Life"]);
            } else {
                MaxLife = Convert.ToInt32(Constants.Dict["ENEMY_SLIME_LIFE"]);
            }
            Life = MaxLife;
            // CoinNum
            if (properties.ContainsKey("CoinNum")) {
                coinnum = Convert.ToInt32(properties["CoinNum"]);
            } else {
                coinnum = Convert.ToInt32(Constants.Dict["ENEMY_SLIME_COINNUM"]);
            }

            Sprite.StrongAddMotionQueue("normal", -1);
            Sprite.DisableSprite("STAND");


            if (properties.ContainsKey("Interval")) {
                // The property gives the crawling time and 90 frames for the standing pose are
                // added, so Interval 200 yields a 290-frame cycle, the same as the default.
                interval = Convert.ToInt32(properties["Interval"]) + 90;
            } else {
                interval = 290;
            }
            if (properties.ContainsKey("IsEdgeReturn")) {
                // Convert.ToBoolean accepts true or false in any letter case and throws for other
                // text.
                IsEdgeReturn = Convert.ToBoolean(properties["IsEdgeReturn"]);
            } else {
                IsEdgeReturn = true;
            }
        }

        public override void Update() {
            //プレートに接している時スピードを上げてみる
            if (FollowingPlate != null) {
                // While on a plate it gets a fixed relative speed of 0.6 in its facing direction.
                RelativeV = IsFacingRight ? 0.6f : -0.6f;
            }

            if (IsDead && !IsInsideWindow) Remove();
            count +=1;

            // With interval 290 the stand pose starts at count 200 and the normal pose returns at
            // 290, where count resets, so standing fills the last 90 frames of each cycle.
            if (count % interval == (interval - 90)) {
                Sprite.EnableSprite("STAND");
                Sprite.StrongAddMotionQueue("stand", -1);
            } else if (count % interval == 0) {
                Sprite.StrongAddMotionQueue("normal", -1);
                Sprite.DisableSprite("STAND");
                count = 0;
            }

            //プレートから端に接近したら反転
            if (FollowingPlate != null && IsEdgeReturn && IsBesideEdge) {
                // Turning also negates Angle and obligeangle so the tilt mirrors along with the
                // sprite.
                Turn(!IsFacingRight);
                Angle = -Angle;
                obligeangle = - obligeangle;
            } else if (FollowingPlate != null && IsBesideWall) {//IsEdgeReturnがfalseの時はお互いがバッティングした時にだけ反転
                Turn(!IsFacingRight);
                Angle = -Angle;
                obligeangle = -obligeangle;
            }

            //角度制御
            //常に望む角度になるように調整
            if (!IsDead && (V.X != 0 && V.Y != 0))
            {
                // The target tilt is asin(V.Y / |V|); for V = (1, 1) that is about 0.785, and (-1,
                // 1) gives the same value. Outside a 0.025 band the tilt moves 0.02 per frame
                // toward it; inside the band it snaps.
                if (Angle > Math.Asin(V.Y / Math.Sqrt(Math.Pow(V.X, 2) + Math.Pow(V.Y, 2))) + 0.025)
                {
                    obligeangle += -0.020f;
                    Angle = obligeangle;
                }
                else if (Angle < Math.Asin(V.Y / Math.Sqrt(Math.Pow(V.X, 2) + Math.Pow(V.Y, 2))) - 0.025)
                {
                    obligeangle += 0.020f;
                    Angle = obligeangle;
                }
                else
                {
                    Angle = (float)Math.Asin(V.Y / Math.Sqrt(Math.Pow(V.X, 2) + Math.Pow(V.Y, 2)));
                    obligeangle = Angle;
                }

            }
            else if(!IsDead && (V.Y == 0 || V.X == 0))
            {
                // When the motion is purely horizontal or vertical, the tilt eases back to level
                // at 0.03 per frame and snaps to 0 within 0.035.
                if(Angle > 0.035)
                {
                    obligeangle += -0.03f;
                    Angle = obligeangle;
                }
                else if(Angle < -0.035)
                {
                    obligeangle += 0.03f;
                    Angle = obligeangle;
                }
                else
                {
                    Angle = 0;
                    obligeangle = 0;
                }
            }

            base.Update();
        }

        public override void SteppedByPlayer(Shape shape) {
            base.SteppedByPlayer(shape);
            Die();
            Game.SoundManager.PlaySE("enemySlimeDie");
        }

        public override void TouchedByDrop(Drop.Drop drop, Shape shape) {
            base.TouchedByDrop(drop, shape);
            Damage(drop.Power);
            if (IsDead) Game.SoundManager.PlaySE("enemySlimeDie");
            Sprite.SetColor("BODY", Color.White*0.5f);
            
        }

        public override void Push(Vector2 vec, Plate plate) {
            base.Push(vec, plate);
            Turn(!IsFacingRight);
        }

        protected override void Die() {
            base.Die();

            Alpha = 0.7f;
            IsBodiless = true;
            // On death it is made bodiless and given a jump with its current horizontal speed and
            // -1 vertically before its coins spill.
            Jump(new Vector2(V.X, -1));

            CreateCoins(coinnum, 20);
        }


    }
}

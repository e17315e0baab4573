/*
 * Defines an enemy that floats without a body and moves in one of three ways picked by the Mode
 * property: held still, swinging along AbsVector on a sine wave around its spawn point, or
 * drifting at the constant velocity AbsVector. The constructor reads Life, CoinNum, Mode,
 * AbsVector and T from the level properties, falling back to Constants.Dict or fixed values.
 * Update drives the sine motion each frame after the base update. Stepping on it calls Die at
 * once, which spills coins and lets it fall spinning, while drops only reduce Life through Damage.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using MissionToDepths.Action.Token.Draw;
using MissionToDepths.Action.Token.Gimmick;
using MissionToDepths.Action.Token.Drop;

namespace MissionToDepths.Action.Token.Enemy
{
    class Flat : Enemy
    {
        /// <summary>
        /// Length of one sine cycle in frames; the T property is given in seconds and multiplied by
        /// 60, so 2 becomes 120.
        /// </summary>
        private int T;
        private int coinnum;
        private float Sin;
        private int SinTimer;
        private bool IsStatic, IsSinMove;
        /// <summary>
        /// Centre of the sine swing, captured from the spawn position in the constructor; Update
        /// adds AbsVector scaled by the sine to it.
        /// </summary>
        private Vector2 DefaultPos = new Vector2(0);
        /// <summary>
        /// Serves as the swing amplitude in sine mode and as the velocity given to V in moving
        /// mode; the static mode does not use it.
        /// </summary>
        private Vector2 AbsVector = new Vector2(0);
        private Vector2 SinPos = new Vector2(0);

        public Flat(Floor floor, Vector2 pos, Dictionary<string, string> properties, Gate gate)
            : base(floor, pos, "flat", properties["IsFacingRight"] == "true", properties["TriggerID"], gate)
        {
            // プロパティ読み込み
            // Life
            if (properties.ContainsKey("Life")) {
                MaxLife = Convert.ToInt32(properties["Life"]);
            } else {
                MaxLife = Convert.ToInt32(Constants.Dict["ENEMY_FLAT_LIFE"]);
            }
            Life = MaxLife;
            // CoinNum
            if (properties.ContainsKey("CoinNum")) {
                coinnum = Convert.ToInt32(properties["CoinNum"]);
            } else {
                coinnum = Convert.ToInt32(Constants.Dict["ENEMY_FLAT_COINNUM"]);
            }

            Sprite.StrongAddMotionQueue("stay", -1);
            IsFlying = true;
            IsBodiless = true;

            SinTimer = 0;

            //定常移動は忘れるかもしれないのでフォールバックを用意
            DefaultPos = this.Pos;

            //ModeをStaticに
            if (properties.ContainsKey("Mode"))
            {
                // Only the first two letters are checked, so any value starting with St selects
                // the static mode and any starting with Si the sine mode; any other value gives
                // constant-velocity motion.
                if (properties["Mode"].StartsWith("St"))
                {
                    IsStatic = true;
                }
                else if (properties["Mode"].StartsWith("Si"))
                {
                    IsSinMove = true;
                }
                else
                {
                    IsStatic = false;
                    IsSinMove = false;
                }
            }
            else { IsStatic = true; }

            //AbsVectorの読み込み
            if (properties.ContainsKey("AbsVector"))
            {
                this.AbsVector = InterpretAbsVector(properties["AbsVector"]);
            }
            else if(this.IsSinMove)//運動がサインの時は鉛直方向に動く
            {
                this.AbsVector = new Vector2(0, 100);
            }
            else
            {//静止の時は好きな方向に動くので, 上向きの速度にフォールバック
                this.AbsVector = new Vector2(0, -1);
            }

            //Tの対応
            if (properties.ContainsKey("T"))
            {
                this.T = (int)(60d * Convert.ToDouble(properties["T"]));
            }
            else { this.T = 90; }//1.5秒=90

            //Velocity決定
            if (!this.IsStatic && !this.IsSinMove)
            {
                // Only the constant-velocity mode sets V here; sine mode leaves V untouched, since
                // Update writes Pos directly.
                this.V = this.AbsVector;
            }
            else if (this.IsStatic)
            {
                this.V = new Vector2(0f);
            }
        }

        /// <summary>
        /// Splits on commas and reads each piece by its first letter, so x3,y-2 gives (3, -2); a
        /// missing part stays 0, pieces starting with neither letter are ignored, and a bad number
        /// makes Convert.ToSingle throw.
        /// </summary>
        private Vector2 InterpretAbsVector(string line)
        {
            Vector2 vec = new Vector2(0f);
            string[] vecs = line.Split(',');
            for (int i = 0; i < vecs.Count(); i++)
            {
                if (vecs[i].StartsWith("x"))
                {
                    vec.X = Convert.ToSingle(vecs[i].Substring(1));
                }
                else if (vecs[i].StartsWith("y"))
                {
                    vec.Y = Convert.ToSingle(vecs[i].Substring(1));
                }
            }
            return vec;
        }

        public override void Update() {
            base.Update();
            // A dead enemy keeps updating while it falls and is removed only once it is outside
            // the window.
            if (IsDead && !IsInsideWindow) Remove();

            //Sinモードの時
            if (!IsDead && !IsStatic && IsSinMove)
            {
                // With T = 120 and AbsVector (0, 100), SinTimer 30 gives sin(π/2) = 1 and an
                // offset of +100 in Y from DefaultPos, and SinTimer 90 gives an offset of -100.
                this.Sin = (float)(Math.Sin(this.SinTimer * 2 * Math.PI / this.T));
                this.SinPos.X = this.DefaultPos.X + this.AbsVector.X * Sin;
                this.SinPos.Y = this.DefaultPos.Y + this.AbsVector.Y * Sin;
                this.Pos = this.SinPos;
                this.SinTimer += 1;
                // The timer wraps at T, so each cycle covers T frames.
                if (this.SinTimer == this.T) this.SinTimer = 0;
            }
        }

        public override void TouchedByPlayer(Player player, Shape shape) {
            base.TouchedByPlayer(player, shape);
        }

        public override void SteppedByPlayer(Shape shape) {
            // Stepping kills it outright, however much Life is left.
            base.SteppedByPlayer(shape);
            Game.SoundManager.PlaySE("enemyFlatStepped");
            Die();
        }

        public override void TouchedByDrop(Drop.Drop drop, Shape shape) {
            base.TouchedByDrop(drop, shape);
            // A drop takes drop.Power off Life and tints the body half transparent; the death
            // sound plays when IsDead is set after the damage.
            Damage(drop.Power);
            if (IsDead) Game.SoundManager.PlaySE("enemyDoggyDie");
            Sprite.SetColor("BODY", Color.White*0.5f);
        }

        protected override void Die() {
            base.Die();
            // The corpse stops, spins, turns semi-transparent and stops flying so it can fall; the
            // coin count comes from CoinNum or its constant.
            V = new Vector2(0);
            AngleV = 0.2f;
            Alpha = 0.7f;
            IsFlying = false;

            CreateCoins(coinnum, 20);

            Sprite.StrongAddMotionQueue("yarare", -1);
        }


    }
}

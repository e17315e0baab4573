/*
 * A flying, bodiless enemy configured from map properties that stands still, moves at constant
 * velocity, or swings sinusoidally around its spawn point. Life and coin count fall back to
 * Constants entries when absent. Update drives the sine motion and removes the corpse once it
 * leaves the window. Stepping on it kills it outright, while drops deal damage.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using MissionToDepths.Action.Token.Draw;

namespace MissionToDepths.Action.Token.Enemy
{
    class Kirai : Enemy
    {
        int T = 0;
        int coinnum;

        float Sin;
        int SinTimer;

        bool IsStatic;
        bool IsSinMove;
        Vector2 DefaultPos = new Vector2(0);
        Vector2 AbsVector = new Vector2(0);
        Vector2 SinPos = new Vector2(0);

        /// <summary>
        /// IsFacingRight and TriggerID are read through the dictionary indexer, so both keys must
        /// exist or KeyNotFoundException is thrown.
        /// </summary>
        public Kirai(Floor floor, Vector2 pos, Dictionary<string, string> properties, MissionToDepths.Action.Token.Gimmick.Gate gate)
            : base(floor, pos, "kirai", properties["IsFacingRight"] == "true", properties["TriggerID"], gate)
        {
            //Paticularities
            if (properties.ContainsKey("Life"))
                MaxLife = Convert.ToInt32(properties["Life"]);
            else
                MaxLife = Convert.ToInt32(Constants.Dict["ENEMY_FLAT_LIFE"]);
            Life = MaxLife;

            if (properties.ContainsKey("CoinNum"))
                coinnum = Convert.ToInt32(properties["CoinNum"]);
            else
                coinnum = Convert.ToInt32(Constants.Dict["ENEMY_FLAT_COINNUM"]);

            Sprite.StrongAddMotionQueue("stay", -1);

            IsFlying = true;
            IsBodiless = true;

            SinTimer = 0;

            DefaultPos = Pos;
            //Settings
            if (properties.ContainsKey("Mode"))
            {
                // A Mode starting with "St" is static and one starting with "Si" is sine movement.
                // Any other value means constant velocity, and a missing Mode is static.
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
            else
            {
                IsStatic = true;
            }

            // In sine mode AbsVector is the amplitude, defaulting to (0,100); in constant-velocity
            // mode it becomes V, defaulting to (0,-1).
            if (properties.ContainsKey("AbsVector"))
                AbsVector = InterpretAbsVector(properties["AbsVector"]);
            else
            {
                if (IsSinMove)
                    AbsVector = new Vector2(0f, 100);
                else
                    AbsVector = new Vector2(0f, -1f);
            }
            if (properties.ContainsKey("T"))
            {
                // T is given in seconds and converted to frames at 60 per second with truncation,
                // so "1.5" gives 90, the same as the default.
                T = (int)(60.0 * Convert.ToDouble(properties["T"]));
            }
            else
            {
                T = 90;
            }

            //Initialize
            if (!IsStatic && !IsSinMove)
                V = AbsVector;
            else if (IsStatic)
                V = new Vector2(0f);
        }

        /// <summary>
        /// 絶対座標変化ベクトルを解釈
        /// </summary>
        private Vector2 InterpretAbsVector(string line)
        {
            Vector2 vec = new Vector2(0f);

            // Parses text such as "x3,y-2" into (3,-2). Missing components stay 0. A piece led by
            // a space after the comma starts with neither letter and is ignored.
            string[] words = line.Split(',');

            for (int i = 0; i < words.Count(); i++)
            {
                if (words[i].StartsWith("x"))
                    vec.X = Convert.ToSingle(words[i].Substring(1));
                else if (words[i].StartsWith("y"))
                    vec.Y = Convert.ToSingle(words[i].Substring(1));
            }

            return vec;
        }

        public override void Update()
        {

            base.Update();
            // A dead Kirai keeps running the base update until it is outside the window.
            if (IsDead && !IsInsideWindow) { Remove(); }
            if (!IsDead && !IsStatic && IsSinMove)
            {
                // Sine mode sets Pos directly rather than through V, which is why the constructor
                // leaves V alone there. With T 60 and the default amplitude, frame 15 gives an
                // offset of (0,100) and frame 45 gives (0,-100).
                Sin = (float)Math.Sin(SinTimer * 2.0f * Math.PI / T);

                SinPos.X = DefaultPos.X + AbsVector.X * Sin;
                SinPos.Y = DefaultPos.Y + AbsVector.Y * Sin;
                Pos = SinPos;

                SinTimer++;
                // The timer wraps at T, so each cycle covers T frames.
                if (SinTimer == T)
                    SinTimer = 0;
                
            }
        }



        public override void TouchedByPlayer(Player player, Shape shape)
        {

            base.TouchedByPlayer(player, shape);

        }



        public override void SteppedByPlayer(Shape shape)
        {
            base.SteppedByPlayer(shape);
            Game.SoundManager.PlaySE("enemyFlatStepped");
            Die();
        }



        public override void TouchedByDrop(Drop.Drop drop, Shape shape)

        {

            base.TouchedByDrop(drop, shape);

            Damage(drop.Power);

            // Damage runs first, so IsDead reflects this hit when choosing the death sound. The
            // tint is applied whether or not the enemy died.
            if (IsDead)
            {
                Game.SoundManager.PlaySE("enemyDoggyDie");
            }

            Sprite.SetColor("BODY", Color.White * 0.5f);

        }



        protected override void Die()

        {

            base.Die();

            // Velocity is cleared and a spin and 0.7 alpha are set before coins spawn. Sine
            // movement also halts because Update checks IsDead.
            V = new Vector2(0f);

            AngleV = 0.2f;

            Alpha = 0.7f;

            IsFlying = false;

            CreateCoins(coinnum, 20f);

            Sprite.StrongAddMotionQueue("yarare", -1);
        }

    }
}

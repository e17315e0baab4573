/*
 * Defines a flying enemy that carries a walking enemy and releases it once the player comes close.
 * It flies with a velocity from FlyVec or a constant, and Update adds a vertical wobble of size
 * SinAmp by rewriting V.Y every frame. When the player's horizontal distance falls to Distance or
 * less, it spawns a Walkenemy 76 pixels lower with its own velocity, Type and facing, hides all
 * three type sprites and sets separated so the release happens once. Stepping kills it
 * immediately, drops deal damage, and a plate push turns it around.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MissionToDepths.Action.Token.Draw;
using MissionToDepths.Action.Token.Gimmick;
using MissionToDepths.Action.Token.Drop;

namespace MissionToDepths.Action.Token.Enemy
{
    class Kiri : Enemy
    {
        private int coinnum;

        /// <summary>
        /// Size of the vertical wobble from SinAmp; the default 0 keeps V.Y at 0.
        /// </summary>
        private int amp;
        /// <summary>
        /// Frames counted while alive; it is the phase of the wobble.
        /// </summary>
        private int Count;
        /// <summary>
        /// Horizontal range that triggers the release; only X positions are compared.
        /// </summary>
        private int distance;
        /// <summary>
        /// Normal, Needle or Fast; picks the visible sprite and is passed on to the released
        /// Walkenemy.
        /// </summary>
        private string type;
        private bool separated;

        /// <summary>
        /// Reads comma-separated pieces by their first letter, so x-3,y0 gives (-3, 0); unset parts
        /// stay 0 and a bad number throws.
        /// </summary>
        private Vector2 InterpretVelocity(string line) {
            Vector2 vec = new Vector2(0);
            string[] vecs = line.Split(',');
            for (int i=0; i<vecs.Count(); i++) {
                if (vecs[i].StartsWith("x")) {
                    vec.X = Convert.ToSingle(vecs[i].Substring(1));
                } else if (vecs[i].StartsWith("y")) {
                    vec.Y = Convert.ToSingle(vecs[i].Substring(1));
                }
            }
            return vec;
        }

        public Kiri(Floor floor, Vector2 pos, Dictionary<string, string> properties, Gate gate)
            : base(floor, pos, "kiri", properties["IsFacingRight"] == "true", properties["TriggerID"], gate)
        {
            // プロパティ読み込み
            // Life
            if (properties.ContainsKey("Life")) {
                MaxLife = Convert.ToInt32(properties["Life"]);
            } else {
                MaxLife = Convert.ToInt32(Constants.Dict["ENEMY_KIRI_LIFE"]);
            }
            Life = MaxLife;
            // CoinNum
            if (properties.ContainsKey("CoinNum")) {
                coinnum = Convert.ToInt32(properties["CoinNum"]);
            } else {
                coinnum = Convert.ToInt32(Constants.Dict["ENEMY_KIRI_COINNUM"]);
            }

            Sprite.StrongAddMotionQueue("stay", -1);
            IsFlying = true;

            if (properties.ContainsKey("FlyVec")) {
                V = InterpretVelocity(properties["FlyVec"]);
            } else {
                // Without FlyVec it flies horizontally at the constant speed, negated when facing
                // left.
                V = new Vector2(IsFacingRight ? Constants.Dict["ENEMY_KIRI_FLYVEC_X"] : -Constants.Dict["ENEMY_KIRI_FLYVEC_X"], 0);
            }
            if (properties.ContainsKey("SinAmp")) {
                amp = Convert.ToInt32(properties["SinAmp"]);
            } else {
                amp = 0;
            }
            if (properties.ContainsKey("Distance")) {
                distance = Convert.ToInt32(properties["Distance"]);
            } else {
                distance = 230;
            }
            if (properties.ContainsKey("Type")) {
                type = properties["Type"];
            } else {
                type = "Normal";
            }

            // All three type sprites are hidden first so only the one matching type shows; an
            // unknown type leaves every one of them hidden.
            Sprite.DisableSprite("NORMAL");
            Sprite.DisableSprite("NEEDLE");
            Sprite.DisableSprite("FAST");

            switch (type) {
                case "Normal":
                    Sprite.EnableSprite("NORMAL");
                    break;
                case "Needle":
                    Sprite.EnableSprite("NEEDLE");
                    break;
                case "Fast":
                    Sprite.EnableSprite("FAST");
                    break;
            }
        }

        public override void Update() {
            base.Update();
            if (IsDead && !IsInsideWindow) Remove();
            if (!IsDead) {
                Count += 1;
                // w = π/30 gives one cycle every 60 updates; V.Y is the rate of change of
                // amp·sin(w·Count), peaking at w·amp, so amp 30 peaks near 3.14.
                float w = (float)Math.PI / 30;
                // V.X is carried over from the previous frame, so only the vertical part is
                // rewritten here.
                V = new Vector2(V.X, w * amp * (float)Math.Cos(w * Count));
            }
            // The separated flag makes the drop happen once, and a dead kiri drops no walker.
            if (Math.Abs(Floor.Player.Pos.X - Pos.X) <= distance && !separated && !IsDead) {
                Game.SoundManager.PlaySE("enemyWalkenemyFall");
                Vector2 walkerPos = Pos;
                // The walker starts 76 further down in Y than the carrier and inherits its current
                // V, type and facing.
                walkerPos.Y += 76;
                Floor.Enemies.AddLast(new Walkenemy(Floor, walkerPos, V, type, IsFacingRight));
                Sprite.DisableSprite("NORMAL");
                Sprite.DisableSprite("NEEDLE");
                Sprite.DisableSprite("FAST");
                separated = true;
            }
        }

        public override void SteppedByPlayer(Shape shape) {
            base.SteppedByPlayer(shape);
            // Stepping kills it no matter how much Life is left.
            Die();
            Game.SoundManager.PlaySE("enemyFlatStepped");
        }

        public override void TouchedByDrop(Drop.Drop drop, Shape shape) {
            base.TouchedByDrop(drop, shape);
            Damage(drop.Power);
            if (IsDead) Game.SoundManager.PlaySE("enemyDoggyDie");
            Sprite.SetColor("BODY", Color.White*0.5f);
            // The out motion is queued on every drop hit, not only the fatal one.
            Sprite.StrongAddMotionQueue("out", -1);
        }

        public override void Push(Vector2 vec, Plate plate) {
            base.Push(vec, plate);
            // Being pushed by a plate reverses its facing after the base push.
            Turn(!IsFacingRight);
        }

        protected override void Die() {
            base.Die();
            // The corpse stops flying, becomes bodiless, turns semi-transparent and spins slowly,
            // then spills its coins.
            Sprite.StrongAddMotionQueue("out", -1);
            IsFlying = false;
            Alpha = 0.7f;
            AngleV = -0.05f;
            IsBodiless = true;

            CreateCoins(coinnum, 20);
        }
    }

}

/*
 * A flying, bodiless enemy that moves around a fixed anchor. Each frame Update adds BasicVelocity
 * to a running AddVector, adds a vertical step chosen by mode, and sets Pos to DefaultPos +
 * AddVector. Mode 1 moves in a straight line, mode 2 moves in a sine wave, and mode 3 moves in a
 * sine wave whose height is redrawn each half period. While undamaged it turns toward the player
 * and speeds up while the player is horizontally near, and it always reverses at the edges of its
 * patrol range. Drop hits slow it, a stomp kills it, and Die gives it a velocity and spin and
 * spawns coins.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using MissionToDepths.Action.Token.Gimmick;

namespace MissionToDepths.Action.Token.Enemy
{
    class Bat : Enemy
    {
        /// <summary>
        /// Anchor copied from Pos at the end of the constructor. Pos is rebuilt from it every
        /// frame, and the patrol bounds are DefaultPos.X ± limit.
        /// </summary>
        private Vector2 DefaultPos = new Vector2(0.0f);
        private bool IsHoming;
        /// <summary>
        /// Total displacement from the anchor. It is never reset, so velocity, wave steps and
        /// homing nudges all accumulate in it.
        /// </summary>
        private Vector2 AddVector = new Vector2(0.0f);
        /// <summary>
        /// Turning negates the whole vector, so a diagonal velocity also flips its vertical part.
        /// </summary>
        private Vector2 BasicVelocity;
        /// <summary>
        /// Wave amplitude in pixels. The per-frame steps of mode 2, summed over time, trace
        /// A·sin(2πt/T).
        /// </summary>
        private float A;
        private int T;
        private int mode;
        private int coinnum;
        /// <summary>
        /// Half-width of the horizontal band around the bat inside which the player counts as near.
        /// </summary>
        private int near;
        private int limit;
        private int timer;
        /// <summary>
        /// While 0, a player contact can reverse the bat. Otherwise it counts frames since the last
        /// reversal, up to PLAYER_INVINCIBLE_TIME.
        /// </summary>
        private int touched;
        private float Cos;
        private Random cRandom = new Random();
        private float RandomA;
        /// <summary>
        /// Whether the player was inside the near band at the last check. The speed change happens
        /// only when this value flips.
        /// </summary>
        private bool IsNear;

        public Bat(Floor floor, Vector2 pos, Dictionary<string, string> properties, Gate gate)
            : base(floor, pos, "bat", properties["IsFacingRight"] == "true", properties["TriggerID"],gate)
        {
            if (properties.ContainsKey("Life"))
                MaxLife = Convert.ToInt32(properties["Life"]);
            else
                MaxLife = Convert.ToInt32(Constants.Dict["ENEMY_BAT_LIFE"]);
            Life = MaxLife;

            if (properties.ContainsKey("CoinNum"))
                coinnum = Convert.ToInt32(properties["CoinNum"]);
            else
                coinnum = Convert.ToInt32(Constants.Dict["ENEMY_BAT_COINNUM"]);

            near = 230;

            this.Sprite.StrongAddMotionQueue("stay", -1);

            IsFlying = true;
            IsBodiless = true;

            touched = 0;

            if (properties.ContainsKey("IsHoming"))
                IsHoming = Convert.ToBoolean(properties["IsHoming"]);
            else
                IsHoming = true;

            if (properties.ContainsKey("T"))
            {
                // T is given in seconds and stored in frames at 60 per second, so "1.5" gives 90.
                T = (int)(60 * Convert.ToDouble(properties["T"]));
            }
            else
                T = 60;
            if (properties.ContainsKey("A"))
                A = Convert.ToSingle(properties["A"]);
            else
                A = 60.0f;
            // An explicit Velocity ignores IsFacingRight. The default is 5 pixels per frame toward
            // the facing side.
            if (properties.ContainsKey("Velocity"))
                BasicVelocity = InterpretVelocity(properties["Velocity"]);
            else
                BasicVelocity = new Vector2(IsFacingRight ? 5.0f : -5.0f, 0.0f);
            // A missing Mode selects 2, the sine wave.
            mode=properties.ContainsKey("Mode")?InterpretMode(properties["Mode"]):2;
            if (properties.ContainsKey("Limit"))
                limit = Convert.ToInt32(properties["Limit"]);
            else
                limit = 480;

            DefaultPos = Pos;

            // A bat placed with the player already inside the band gets no attack motion or boost
            // until the player leaves and re-enters.
            if (Floor.Player.Pos.X < Pos.X + near && Floor.Player.Pos.X > Pos.X - near)
            {
                IsNear = true;
            }
            else
                IsNear = false;

            timer = 0;
        }

        /// <summary>
        /// Parses comma-separated tokens prefixed with x or y, so "x3,y-1" gives (3, -1). Missing
        /// components stay 0 and other tokens are skipped.
        /// </summary>
        private Vector2 InterpretVelocity(string line)
        {
            Vector2 vec = new Vector2(0.0f);
            string[] data = line.Split(',');
            for (int i = 0; i < data.Count(); i++)
            {
                if (data[i].StartsWith("x"))
                    vec.X = Convert.ToSingle(data[i].Substring(1));
                else if (data[i].StartsWith("y"))
                    vec.Y = Convert.ToSingle(data[i].Substring(1));
            }
            return vec;
        }

        /// <summary>
        /// Matches on the first two characters; an unrecognised string gives mode 1.
        /// </summary>
        private int InterpretMode(string line)
        {
            if (line.StartsWith("Li"))
                return 1;
            else if (line.StartsWith("Si"))
                return 2;
            else if (line.StartsWith("Ra"))
                return 3;
            return 1;
        }

        public override void Update()
        {
            base.Update();
            // A dead bat keeps updating until it leaves the window, then removes itself.
            if (this.IsDead && !this.IsInsideWindow)
                this.Remove();

            if (touched != 0)
            {
                touched++;
                if (touched == Convert.ToInt32(Constants.Dict["PLAYER_INVINCIBLE_TIME"]))
                    touched = 0;
            }

            if (IsHoming == true)
            {
                // Only an undamaged bat turns toward the player. It turns when the player is more
                // than near pixels behind it but still within limit of the anchor, so a player
                // beyond the patrol range is ignored.
                if (Life == MaxLife)//プレイヤーを追跡する
                {
                    if (IsFacingRight == true
                     && Floor.Player.Pos.X < Pos.X - near
                     && Math.Abs(DefaultPos.X - Floor.Player.Pos.X) < limit)
                    {
                        Turn(!IsFacingRight);
                        this.BasicVelocity = -this.BasicVelocity;
                    }
                    else if (IsFacingRight == false
                          && Floor.Player.Pos.X > Pos.X + near
                          && Math.Abs(DefaultPos.X - Floor.Player.Pos.X) < limit)
                    {
                        Turn(!IsFacingRight);
                        this.BasicVelocity = -this.BasicVelocity;
                    }
                }
            }
            // This check runs whatever the homing state. Once the bat passes DefaultPos.X ± limit
            // in its facing direction, it turns and its velocity flips.
            if (IsFacingRight == true && DefaultPos.X + limit < Pos.X)
            {
                Turn(!IsFacingRight);
                this.BasicVelocity = -this.BasicVelocity;
            }
            else if (IsFacingRight == false && DefaultPos.X - limit > Pos.X)
            {
                Turn(!IsFacingRight);
                this.BasicVelocity = -this.BasicVelocity;
            }

            // Entering the band multiplies velocity by 1.5 and leaving it multiplies by 0.66, so
            // one entry and exit leaves the speed at 0.99 of its prior value. Staying inside the
            // band changes nothing.
            if (Life == MaxLife)//初期状態
            {
                if (Floor.Player.Pos.X < Pos.X + near
                 && Floor.Player.Pos.X > Pos.X - near
                 && IsNear == false)
                {
                    this.Sprite.StrongAddMotionQueue("attack", -1);
                    this.BasicVelocity = this.BasicVelocity * 1.5f;
                    this.IsNear = true;
                }
                else if (Floor.Player.Pos.X < Pos.X + near
                      && Floor.Player.Pos.X > Pos.X - near)
                {
                }
                else
                {
                    if (IsNear == true)
                    {
                        this.Sprite.StrongAddMotionQueue("stay", -1);
                        this.BasicVelocity = this.BasicVelocity * 0.66f;
                        this.IsNear = false;
                    }
                }
            }

            // After death Pos is no longer rebuilt from the anchor here.
            if (IsDead == false)
            {
                timer++;

                switch (mode)
                {
                    case 1:
                        {
                            AddVector = AddVector + BasicVelocity;
                            if (this.IsHoming == true)
                            {
                                // Homing nudges accumulate: each frame adds ±0.8 to AddVector.Y
                                // toward the player's height.
                                if (Floor.Player.Pos.Y > Pos.Y)
                                    this.AddVector.Y += 0.8f;
                                else
                                    this.AddVector.Y -= 0.8f;
                            }
                            Pos = DefaultPos + AddVector;
                            break;
                        }
                    case 2:
                        {
                            AddVector = AddVector + BasicVelocity;
                            // Each frame adds the one-frame derivative of A·sin(2πt/T). With T 60
                            // and A 60, the largest step is 2π·60/60 ≈ 6.28 pixels.
                            this.Cos = (float)(Math.Cos(this.timer * 2 * Math.PI / T));
                            this.AddVector.Y += (float)(2.0f * Math.PI * A * Cos / T);

                            if (IsHoming == true)
                            {
                                if (Floor.Player.Pos.Y > Pos.Y)
                                    this.AddVector.Y += 0.8f;
                                else
                                    this.AddVector.Y -= 0.8f;
                            }
                            Pos = DefaultPos + AddVector;
                            break;
                        }
                    case 3:
                        {
                            AddVector = AddVector + BasicVelocity;
                            Cos = (float)(Math.Cos(this.timer * 2 * Math.PI / T));
                            // At timer 1 and T/2+1 the offset is back near zero, and the height is
                            // redrawn as A·max(Next(20), 5)/20, which ranges from 0.25A to 0.95A.
                            // Draws 0 to 5 all give 0.25A.
                            if (this.timer == 1 || this.timer == T / 2 + 1)
                                RandomA = A * Math.Max(cRandom.Next(20), 5) / 20;
                            this.AddVector.Y += (float)(2.0f * Math.PI * RandomA * Cos / T);

                            if (IsHoming == true)
                            {
                                if (Floor.Player.Pos.Y > Pos.Y)
                                    this.AddVector.Y += 0.8f;
                                else
                                    this.AddVector.Y -= 0.8f;
                            }
                            Pos = DefaultPos + AddVector;
                            break;
                        }
                }
                // After the increment, the switch sees timer values 1 to T.
                if (this.timer == this.T)
                {
                    this.timer = 0;
                }
            }
        }

        public override void TouchedByPlayer(Player player, Draw.Shape shape)
        {
            base.TouchedByPlayer(player, shape);

            // Contact reverses the bat once. After that, touched blocks further reversals until
            // the countdown in Update ends.
            if (this.touched == 0)
            {
                Turn(!IsFacingRight);
                BasicVelocity = -BasicVelocity;
                touched = 1;
            }

        }

        public override void SteppedByPlayer(Draw.Shape shape)
        {
            base.SteppedByPlayer(shape);
            // A stomp kills regardless of remaining Life.
            this.Die();
            this.Game.SoundManager.PlaySE("enemyFlatStepped");
        }

        public override void TouchedByDrop(Drop.Drop drop, Draw.Shape shape)
        {
            base.TouchedByDrop(drop, shape);
            // Every drop hit tints the body and scales velocity and wave amplitude by 0.6, so two
            // hits leave 0.36 of each. Because Life is then below MaxLife, homing turns and
            // near-band speed changes stop.
            this.Damage(drop.Power);
            if (IsDead)
                this.Game.SoundManager.PlaySE("enemyDoggyDie");
            Sprite.SetColor("BODY", Color.White * 0.5f);
            Sprite.StrongAddMotionQueue("out", -1);
            BasicVelocity.X = BasicVelocity.X * 0.6f;
            BasicVelocity.Y = BasicVelocity.Y * 0.6f;
            A = A * 0.6f;
        }

        protected override void Die()
        {
            base.Die();
            // Only the horizontal part of the current, possibly slowed, drift is kept.
            V = new Vector2(BasicVelocity.X, 0.0f);
            AngleV = 0.15f;
            Alpha = 0.7f;
            IsFlying = false;
            CreateCoins(coinnum, 20.0f);
            Sprite.StrongAddMotionQueue("out", -1);

        }
    }
}

/*
 * Runs a flying boss as a state machine driven by the State property. Its setter resets Count and
 * velocity and performs each state's entry actions, such as spawning acid, a row of laser segments
 * or opening the weak point. Update first waits for the player to come within 600 units. It then
 * bounces the boss between vertical margins, counts steps on its three trigger shapes, splits off
 * a lower part once at 60% life and dispatches to the handler for the current state. Normal picks
 * a random attack after a wait. Attacks return to Normal on their own timers or through AcidEnd
 * and LaserEnd.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using MissionToDepths.Action.Token.Draw;
using MissionToDepths.Action.Token.Drop;
using MissionToDepths.Action.Token.Enemy;
using MissionToDepths.Effect;

namespace MissionToDepths.Action.Token.Enemy.Boss
{
    class Zaku : Boss
    {
        /// <summary>
        /// Index of the last attack picked in NormalUpdate. The next pick is rerolled until it
        /// differs.
        /// </summary>
        int lastnum = 1;

        /// <summary>
        /// Set when the player steps on the left trigger. It stays set until the step counts reset
        /// it.
        /// </summary>
        bool LeftStepped; //トリガーが踏まれた感じ
   bool CenterStepped; //トリガーが踏まれた感じ
   bool RightStepped; //トリガーが踏まれた感じ
   /// <summary>
   /// Set once, when the lower part splits off. It speeds up the horizontal drift and arms
   /// lasertrigger on the next Laser.
   /// </summary>
   bool Devided;
   /// <summary>
   /// True while the boss is descending. Update flips it only at the margins, so it keeps its value
   /// in between.
   /// </summary>
   bool Godown;
   /// <summary>
   /// Ticks spent in the current state. The State setter resets it to 0.
   /// </summary>
   int Count;
   /// <summary>
   /// Counts ticks, not steps, in which some but not all triggers are flagged outside Damaged.
   /// </summary>
   int lightcount;
   /// <summary>
   /// Counts ticks with all three triggers flagged. The third such tick opens the Damaged state,
   /// whose setter zeroes the count again.
   /// </summary>
   int attackcount;
   int normaltime;
   int sprayinterval;
   /// <summary>
   /// Drop power summed across hits, used to cut the Damaged opening short.
   /// </summary>
   int SeqDamage;
   /// <summary>
   /// Throw angle shared by the three acids of one volley; it is fixed on the first throw.
   /// </summary>
   float sprayAngle;
   Vector2 mRelativeVec = new Vector2(0);
   public Vector2 RelativeVec
   {
       get { return mRelativeVec; }
       set { mRelativeVec = value; }
   }
   ZakuState mState;
   /// <summary>
   /// Setting State, even to its current value, resets Count, zeroes V and reruns the entry actions
   /// below.
   /// </summary>
   public ZakuState State
   {
       get { return mState; }
       set
       {
           Count = 0;
           mState = value;
           V = new Vector2(0);
           switch (State)
           {
               case ZakuState.Normal:
                   SetColor();
                   Sprite.StrongAddMotionQueue("normal", -1);
                   break;

               case ZakuState.Acid:
                   Floor.Enemies.AddLast(new ZakuAcid(Floor, Pos, this, IsFacingRight));
                   Game.Effects.AddLast(new Effect.Effect(Game, null, this, true, "zakuacid", new Vector2(0, 0)));

                   break;

               case ZakuState.Laser:
                   if (!lasertrigger && Devided)
                   {
                       lasertrigger = true;
                   }
                   Vector2 laserPos = Pos;
                   // Atan2(X, Y) measures the angle from the +Y direction toward +X, so the sine
                   // gives the X step and the cosine the Y step. One segment sits at the boss, and
                   // 20 more follow, the first 245 units out and the rest 199 apart. With the
                   // player directly along +Y, they sit at Y offsets 245, 444 and so on.
                   Floor.Enemies.AddLast(new ZakuLaser(Floor, laserPos, this, (float)Math.Atan2(RelativeVec.X, RelativeVec.Y), true));
                   laserPos.X = laserPos.X + 245 * (float)Math.Sin(Math.Atan2(RelativeVec.X, RelativeVec.Y));
                   laserPos.Y = laserPos.Y + 245 * (float)Math.Cos(Math.Atan2(RelativeVec.X, RelativeVec.Y));

                   for (int i = 0; i < 20; i++)
                   {
                       Floor.Enemies.AddLast(new ZakuLaser(Floor, laserPos, this, (float)Math.Atan2(RelativeVec.X, RelativeVec.Y), false));
                       laserPos.X = laserPos.X + 199 * (float)Math.Sin(Math.Atan2(RelativeVec.X, RelativeVec.Y));
                       laserPos.Y = laserPos.Y + 199 * (float)Math.Cos(Math.Atan2(RelativeVec.X, RelativeVec.Y));
                   }

                   break;

               case ZakuState.Luminous:
                   Game.Effects.AddLast(new Effect.Effect(Game, null, this, true, "zakulaser", new Vector2(0, 0)));
                   Game.SoundManager.PlaySE("enemyCyclopsLuminous");

                   break;

               case ZakuState.Tackle:
                   // TackleUpdate builds its speed in mV, so mV starts from zero here.
                   mV = new Vector2(0);
                   SetColor();
                   Sprite.StrongAddMotionQueue("attack", -1);
                   break;

               // Opens the weak point: the ATTACK sprite and shape are enabled, and DamagedUpdate
               // hides them again.
               case ZakuState.Damaged:
                   Game.Effects.AddLast(new Effect.Effect(Game, null, this, true, "zakuattack", new Vector2(0, 50)));
                   Sprite.EnableSprite("ATTACK");
                   Sprite.EnableShape("ATTACK");

                   Game.SoundManager.PlaySE("enemyZakuGroan");

                   SetColor();
                   Sprite.StrongAddMotionQueue("attackopen", 1);
                   attackcount = 0;
                   break;

               case ZakuState.Spray:
                   break;
           }
       }
   }
   Vector2 mV = new Vector2(0);
   /// <summary>
   /// Margins from the map edges in world units, with 48 units per map cell. The n and s values
   /// bound the vertical bounce, and the w and e values bound the horizontal drift.
   /// </summary>
   public float marginn = 350;
   public float margins = 600;
   public float margine = 500;
   public float marginw = 700;
   public bool lasertrigger;
   public bool acidtrigger;
   public bool spraytrigger;
   public float UpVelocity;
   public float DownVelocity;

        /*------------------------------------------Constractor-----------------------------------------*/
   public Zaku(Floor floor, Vector2 pos, Dictionary<string, string> properties)
            : base(floor, pos, "zaku", properties["IsFacingRight"] == "true", properties["TriggerID"], System.Convert.ToInt32(Constants.Dict["ENEMY_ZAKU_MAXLIFE"]))
        {
            // The weak point stays hidden until the Damaged state.
            Sprite.DisableSprite("ATTACK");
            Sprite.StrongAddMotionQueue("normal", -1);
            IsFlying = true;
            IsBodiless = true;
            Floor.Camera.SetBossMode();
            UpVelocity = Constants.Dict["ENEMY_ZAKU_UP"];
            DownVelocity = Constants.Dict["ENEMY_ZAKU_DOWN"];
            normaltime = Convert.ToInt32(Constants.Dict["ENEMY_ZAKU_NORMALTIME"]);
            sprayinterval = Convert.ToInt32(Constants.Dict["ENEMY_ZAKU_SPRAYINTERVAL"]);
            SubDepth = 0.45f;
        }
        /*---------------------------------------------------------------------------------------------------*/

        public override void Update()
        {
            // The base update runs first, even while the boss is dying or waiting for the event.
            base.Update();
            if (IsDead)
            {
                DyingUpdate();
                return;
            }

            // Refreshed every tick before any handler runs, so attacks aim at the player's current
            // position.
            RelativeVec = Floor.Player.Pos - Pos;

            //イベント
            if (BeforeIvent)
            {
                // Before the boss event the boss stays still. The event starts once, when the
                // player comes within 600 units.
                if (RelativeVec.Length() < 600)
                {
                    BeforeIvent = false;
                    Game.EventManager.SetQueue("BOSS");
                }
                V = new Vector2(0);
                return;
            }
            
            //落ちる位置の設定
            if (Pos.Y <= marginn)
            {
                // The bounce uses hysteresis. With a map of 40 rows, 1920 units tall, the boss
                // starts descending at Y 350 or less and rises again from Y 1320 or more.
                Godown = true;
            }
            else if (Pos.Y >= Floor.MapForAStar.GetLength(0) * 48 - margins)
            {
                Godown = false;
            }

            //クリティカルしたらダメージ
            if (CenterStepped && LeftStepped && RightStepped && State != ZakuState.Damaged)
            {
                // The flags persist between ticks, so these counters count frames. Steps are
                // ignored while the boss is Damaged.
                attackcount++;
            }
            else if ((CenterStepped || LeftStepped || RightStepped) && State != ZakuState.Damaged)
            {
                lightcount++;
            }

            if (attackcount == 3)
            {
                State = ZakuState.Damaged;
            }
            // Tested for equality, so the reset fires once when the count reaches the limit, and
            // it clears all three flags.
            if (lightcount == Convert.ToInt32(Constants.Dict["ENEMY_ZAKU_STEPPED"]))
            {
                Sprite.StrongAddMotionQueue("lightclosed", -1);
                //エフェクトだすのにーーーーー
                Game.Effects.AddLast(new Effect.Effect(Game, null, this, false, "zakudevided", new Vector2(-137, -65)));
                Game.Effects.AddLast(new Effect.Effect(Game, null, this, false, "zakudevided", new Vector2(0, -107)));
                Game.Effects.AddLast(new Effect.Effect(Game, null, this, false, "zakudevided", new Vector2(137, -65)));
                lightcount = 0;
                CenterStepped = false;
                LeftStepped = false;
                RightStepped = false;

            }
            
            //分裂
            if (Devided == false)
            {
                // Splits once, when Life falls to 60% of MaxLife or less; with MaxLife 100 that
                // happens at Life 60.
                if (Life <= MaxLife * 0.6)
                {
                    Floor.Enemies.AddLast(new ZakuLower(Floor, Pos, this, IsFacingRight));
                   
                    Sprite.DisableSprite("LOWER");
                    Devided = true;
                }
            }

            //速度
            switch (State)
            {
                case ZakuState.Normal:
                    NormalUpdate();
                    break;

                case ZakuState.Acid:
                    AcidUpdate();
                    break;

                case ZakuState.Laser:
                    LaserUpdate();
                    break;

                case ZakuState.Luminous:
                    LuminousUpdate();
                    break;

                case ZakuState.Tackle:
                    TackleUpdate();
                    break;

                case ZakuState.Spray:
                    SprayUpdate();
                    break;

                case ZakuState.Damaged:
                    DamagedUpdate();
                    break;
            }
        }

        void NormalUpdate()
        {
            //チャージ待機時間
            Count++;
            int rnd;
            // Fires once, after normaltime ticks. Beyond 700 units only Spray or Luminous can be
            // drawn; closer in, Tackle and Acid can be drawn as well. The do-while rerolls until
            // the pick differs from lastnum, and it always ends because another option remains.
            if (Count == normaltime)
            {
                var rand = new Random();
                if (RelativeVec.Length() > 700)//遠くにいるとき
                {
                    do
                    {
                        rnd = rand.Next(2);
                    } while (lastnum == rnd);//同じやつ
                   
                    switch (rnd)
                    {
                        case 0:
                            State = ZakuState.Spray;
                            break;
                        case 1:
                            State = ZakuState.Luminous;
                            break;
                    }
                }
                else
                {
                    do
                    {
                        rnd = rand.Next(4);
                    } while (lastnum == rnd);//同じやつ
                    switch (rnd)
                    {
                        case 0:
                            State = ZakuState.Spray;
                            break;
                        case 1:
                            State = ZakuState.Luminous;
                            break;
                        case 2:
                            State = ZakuState.Tackle;
                            break;
                        case 3:
                            State = ZakuState.Acid;
                            break;
                    }
                }
                lastnum = rnd;
            }
            //速度
            V = NormalVelocity();

            //angle
            Angle = 0.9f * Angle;
            // Angle shrinks by 10% per tick and snaps to 0 below 0.015; from 0.1 this takes 19
            // ticks. The drift velocity set above applies even on the tick a new state was picked,
            // after the setter zeroed V.
            if (Math.Abs(Angle) < 0.015)
            {
                Angle = 0;
            }

        }/*-----------------------------------------------------NormalUpdate---------------------------------------*/

        /// <summary>
        /// Holds still and levels out. Nothing here leaves the state; AcidEnd does.
        /// </summary>
        void AcidUpdate()
        {
            V = new Vector2(0);

            //angle
            Angle = 0.9f * Angle;
            if (Math.Abs(Angle) < 0.015)
            {
                Angle = 0;
            }
        }/*-----------------------------------------------------AcidUpdate---------------------------------------*/

        /// <summary>
        /// Holds still; only LaserEnd returns the boss to Normal.
        /// </summary>
        void LaserUpdate()
        {
            V = new Vector2(0);
        }/*-----------------------------------------------------LaserUpdate---------------------------------------*/

        void LuminousUpdate()
        {
            // Charges for 30 ticks, then fires the laser.
            Count++;
            if (Count == 30)
            {
                State = ZakuState.Laser;
            }

            V = new Vector2(0);
        }/*-----------------------------------------------------Luminous--------------------------------------*/

        void TackleUpdate()
        {
            // Winds up for 40 ticks, speeds up linearly to 7 over ticks 41 to 80, then slows to 0
            // by tick 120, always aimed toward the player's current direction; at tick 60 it moves
            // at 3.5. After a 20-tick rest it returns to Normal at tick 140. The tilt follows
            // horizontal speed: about -0.47 at full speed to the right.
            Count++;
            float v = 7;                        //突進速度
            Vector2 trgVec = new Vector2(0);    //突進方向
            trgVec = RelativeVec;
            trgVec.Normalize();
            if (Count == 40)
            {
                Game.SoundManager.PlaySE("enemyZakuTackle");
            }

            if (Count > 40)//突進
            {
                if (Count <= 80)
                {
                    mV.X = v * ((float)(Count - 40) / 40) * trgVec.X;
                    mV.Y = v * ((float)(Count - 40) / 40) * trgVec.Y;
                }
                else if (Count <= 120)
                {
                    mV.X = v * ((float)(120 - Count) / 40) * trgVec.X;
                    mV.Y = v * ((float)(120 - Count) / 40) * trgVec.Y;
                }
            }
            if (Count == 120)
            {
                mV = new Vector2(0);
            }
            if (Count == 140)
            {
                State = ZakuState.Normal;
            }
            V = mV;
            Angle = (-0.4f * mV.X) / 6;
    }/*-----------------------------------------------------TackleUpdate---------------------------------------*/

        /// <summary>
        /// Fires three volleys of three acids, 15 ticks apart, with a pause of sprayinterval after
        /// each of the first two volleys. Each volley's angle is fixed at its first throw as the
        /// player's direction plus about a quarter turn. Between volleys the boss slides toward the
        /// player's side. With sprayinit 30 and sprayinterval 60, throws come at 30, 45, 60, 120,
        /// 135, 150, 210, 225 and 240, the slides run 80 to 120 and 170 to 210, and Normal resumes
        /// at 260.
        /// </summary>
        void SprayUpdate()
        {
            Count++;
            int interval = 15;  //散布の間隔
            int sprayinit = Convert.ToInt32(Constants.Dict["ENEMY_ZAKU_SPRAYINITIAL"]);
            int sprayxint = 20; //初速x生成時間

            if (Count == sprayinit + 0 * interval || Count == sprayinit + 1 * interval || Count == sprayinit + 2 * interval)
            {
                if (Count == sprayinit + 0 * interval)
                {
                    sprayAngle = (float)Math.Atan2(RelativeVec.Y, RelativeVec.X) + 1.57f;
                }
                Floor.Enemies.AddLast(new ZakuSmallAcid(Floor, Pos, this, IsFacingRight, sprayAngle));
                Game.Effects.AddLast(new Effect.Effect(Game, null, this, true, "zakusmallacid", new Vector2(0, 0)));
            }
            if (Count == sprayinit + 2 * interval + sprayinterval || Count == sprayinit + 3 * interval + sprayinterval || Count == sprayinit + 4 * interval + sprayinterval)
            {
                if (Count == sprayinit + 2 * interval + sprayinterval)
                {
                    sprayAngle = (float)Math.Atan2(RelativeVec.Y, RelativeVec.X) + 1.57f;
                }
                Floor.Enemies.AddLast(new ZakuSmallAcid(Floor, Pos, this, IsFacingRight, sprayAngle));
                Game.Effects.AddLast(new Effect.Effect(Game, null, this, true, "zakusmallacid", new Vector2(0, 0)));
            }
            if (Count == sprayinit + 4 * interval + sprayinterval * 2 || Count == sprayinit + 5 * interval + sprayinterval * 2 || Count == sprayinit + 6 * interval + sprayinterval * 2)
            {
                if (Count == sprayinit + 4 * interval + sprayinterval * 2)
                {
                    sprayAngle = (float)Math.Atan2(RelativeVec.Y, RelativeVec.X) + 1.57f;
                }
                Floor.Enemies.AddLast(new ZakuSmallAcid(Floor, Pos, this, IsFacingRight, sprayAngle));
                Game.Effects.AddLast(new Effect.Effect(Game, null, this, true, "zakusmallacid", new Vector2(0, 0)));
            }

            //x移動開始
            if (Count == sprayinit + 2 * interval + sprayxint || Count == sprayinit + 4 * interval + sprayinterval+sprayxint)
            {
                // The slide speed is set only on its start tick and kept in mV until a stationary
                // window zeroes it.
                if (RelativeVec.X >= 0)
                {
                    mV.X = Constants.Dict["ENEMY_ZAKU_SMALLACIDXSPEED"];
                }
                else
                {
                    mV.X = -Constants.Dict["ENEMY_ZAKU_SMALLACIDXSPEED"];
                }
            }
            else if (Count < sprayinit + 2 * interval + sprayxint || (Count > sprayinit + 2 * interval + sprayinterval && Count < sprayinit + 4 * interval + sprayinterval + sprayxint) || Count > sprayinit + 4 * interval + sprayinterval * 2)
            {
                mV = new Vector2(0);
            }

            V = mV;

            if (Count == sprayinit + 6 * interval + 2 * sprayinterval + sprayxint)
            {
                State = ZakuState.Normal;
            }

        }/*-----------------------------------------------------Spray---------------------------------------*/

        /// <summary>
        /// Sways on a 30-tick cosine whose amplitude fades linearly to 0 at ENEMY_ZAKU_ATTACKABLE,
        /// while sinking at a speed that falls from 1 to 0. With that limit at 120, tick 60 has
        /// half the amplitude, about ±3.7. The weak point starts closing at the limit and is hidden
        /// 30 ticks later, when the step state clears and the boss moves to Acid.
        /// </summary>
        void DamagedUpdate()
        {
            Count++;

            float max_speed = 35;//フラフラしてるスピードの最大値
            float move_speed = (float)(2 * Math.PI / 30) * max_speed;//水平方向のスピード

            mV.X = move_speed * Math.Max((float)(Convert.ToInt32(Constants.Dict["ENEMY_ZAKU_ATTACKABLE"]) - Count) / Convert.ToInt32(Constants.Dict["ENEMY_ZAKU_ATTACKABLE"]), 0) *
                (float)Math.Cos((2 * Math.PI / 30) * Count);

            mV.Y = Math.Max((float)(Convert.ToInt32(Constants.Dict["ENEMY_ZAKU_ATTACKABLE"]) - Count) / (float)Convert.ToInt32(Constants.Dict["ENEMY_ZAKU_ATTACKABLE"]), 0);

            V = mV;

            if (Count == Convert.ToInt32(Constants.Dict["ENEMY_ZAKU_ATTACKABLE"]))
            {
                Sprite.StrongAddMotionQueue("attackclose", 1);
            }
            if (Count > Convert.ToInt32(Constants.Dict["ENEMY_ZAKU_ATTACKABLE"]) + 30)
            {
                Sprite.DisableSprite("ATTACK");
                Sprite.DisableShape("ATTACK");
                lightcount = 0;
                SeqDamage = 0;
                CenterStepped = false;
                LeftStepped = false;
                RightStepped = false;
                State = ZakuState.Acid;
                // Marks Acid, which was just used, as the last pick, so the next close-range
                // choice differs from it.
                lastnum = 3;

            }

        }/*-----------------------------------------------------DamagedUpdate---------------------------------------*/

        /// <summary>
        /// Sways and sinks while Alpha fades from 1 to 0 over 240 ticks, counting from the Count
        /// that Die reset. Once the boss has faded, StageClearCount plays the clear sound at 30,
        /// then removes the boss and clears the stage after 300.
        /// </summary>
        void DyingUpdate()
        {
            Count++;
            float max_speed = 15;//フラフラしてるスピードの最大値
            float move_speed = (float)(2 * Math.PI / 30) * max_speed;//水平方向のスピード

            mV.X = move_speed * (float)Math.Cos((2 * Math.PI / 30) * Count);
            mV.Y = 1;

            V = mV;

            // 徐々に消える
            if (Alpha > 0)
            {
                Alpha = Math.Max(0, 1f - (Count / 240f));
            }
            else
            {
                if (StageClearCount == 30)
                {
                    Game.SoundManager.PlaySE("actStageClear");
                }

                if (StageClearCount > 300)
                {
                    Remove();
                    Scene.Clear("stage2_adv_out");
                }

                StageClearCount++;
            }

        }/*-----------------------------------------------------DyingUpdate---------------------------------------*/

        /// <summary>
        /// Vertical speed follows Godown. Between the horizontal margins the boss drifts toward the
        /// player at 0.4, or 0.6 after the split; outside them it is pushed back in at 0.5. With a
        /// 50-column map, 2400 units wide, the drift zone runs from X 700 to 1900.
        /// </summary>
        Vector2 NormalVelocity()
        {
            Vector2 v = new Vector2(0);
            if (!Godown) //上昇
            {
                v.Y = -UpVelocity;
            }
            else    //下降
            {
                v.Y = DownVelocity;
            }

            if ((Pos.X >= marginw) && (Pos.X <= Floor.MapForAStar.GetLength(1) * 48 - margine)) 
            {
                if (Devided == false)//分裂してないとき
                {
                    if (RelativeVec.X >= 0)
                    {
                        v.X = 0.4f;
                    }
                    else
                    {
                        v.X = -0.4f;
                    }

                }
                else//分裂したら
                {
                    if (RelativeVec.X >= 0)
                    {
                        v.X = 0.6f;
                    }
                    else
                    {
                        v.X = -0.6f;
                    }
                }
            }
            else if (Pos.X <= marginw)
            {
                v.X = 0.5f;
            }
            else if (Pos.X >= Floor.MapForAStar.GetLength(1) * 48 - margine)
            {
                v.X = -0.5f;
            }

            return v;
        }

        //色変え
        void SetColor()
        {
            // Each StrongAddMotionQueue replaces the one before it, so within this call the last
            // flagged trigger, in center, left, right order, is the one left playing.
            if (CenterStepped)
            {
                Sprite.StrongAddMotionQueue("centerstepped", 1);
            }
            if (LeftStepped)
            {
                Sprite.StrongAddMotionQueue("leftstepped", 1);
            }
            if (RightStepped)
            {
                Sprite.StrongAddMotionQueue("rightstepped", 1);
            }
        }

        public void AcidEnd()
        {
            if (State == ZakuState.Acid)
            {
                State = ZakuState.Normal;
            }
        }

        public void LaserEnd()
        {
            if (State == ZakuState.Laser)
            {
                State = ZakuState.Normal;
            }
        }
        /*--------------------------------------------------------ダメージ--------------------------------------------------------------------------*/
        public override void SteppedByPlayer(Shape shape)
        {
            // Outside Damaged, stepping on CENTER, LEFT or RIGHT flags that trigger and plays its
            // motion. Any other shape, or any step while Damaged, plays the other sound instead.
            base.SteppedByPlayer(shape);

            if (State != ZakuState.Damaged)
            {
              if (shape.ID == "CENTER")
                {
                    Sprite.StrongAddMotionQueue("centerstep", 1);
                    CenterStepped = true;
                    Game.SoundManager.PlaySE("enemyFlatStepped");
                    return;
                }
              else if (shape.ID == "LEFT")
                {
                    Sprite.StrongAddMotionQueue("leftstep", 1);
                    LeftStepped = true;
                    Game.SoundManager.PlaySE("enemyFlatStepped");
                    return;
                }
              else if (shape.ID == "RIGHT")
                {
                    Sprite.StrongAddMotionQueue("rightstep", 1);
                    RightStepped = true;
                    Game.SoundManager.PlaySE("enemyFlatStepped");
                    return;
                }
            }
            Game.SoundManager.PlaySE("enemyDoggyDie");

        }
        /// <summary>
        /// The last drop that hit. The same drop hitting again right after is ignored, but
        /// alternating drops both count.
        /// </summary>
        Drop.Drop lastdrop;

        public override void TouchedByDrop(Drop.Drop drop, Shape shape)
        {
            if (drop == lastdrop) return;
            base.TouchedByDrop(drop, shape);

            // Life drops only through the ATTACK shape, but the tint and SeqDamage take hits on
            // any shape in any state.
            if (shape.ID == "ATTACK")
            {
                Damage(drop.Power);
            }
            Sprite.SetColor("ATTACK", Color.DarkOrange * 0.5f);

            SeqDamage += drop.Power;

            // Enough combined drop power while the opening is young jumps Count to one frame
            // before closing. Only the Damaged state counts this way, and the last check keeps
            // Count from being moved back.
            if (State == ZakuState.Damaged && (SeqDamage >= Convert.ToInt32(Constants.Dict["ENEMY_ZAKU_SEQUENTIALDAMAGE"])) && (Count < Convert.ToInt32(Constants.Dict["ENEMY_ZAKU_ATTACKABLE"]) - 1))
            {
                // With the limit at 120 and Count at 50, Count jumps to 119, so the next
                // DamagedUpdate reaches 120 and starts closing.
                Count = Convert.ToInt32(Constants.Dict["ENEMY_ZAKU_ATTACKABLE"]) - 1;
                SeqDamage = 0;
                Sprite.DisableShape("ATTACK");
            }
            // A killing hit restarts Count so that DyingUpdate's fade begins from full.
            if (IsDead)
            {
                Count = 0;
            }
            lastdrop = drop;
        }

        public override void Push(Vector2 vec, Plate plate)
        {
            base.Push(vec, plate);
        }
        /// <summary>
        /// Stops the music and restarts Count for the dying sequence.
        /// </summary>
        protected override void Die()
        {
            base.Die();
            Game.SoundManager.PlaySE("enemyZakuGroan");
            Count = 0;
            Game.Effects.AddLast(new Effect.Effect(Game, null, this, true, "bossyarare", new Vector2(0, 150)));
            Game.SoundManager.StopBGM();
        }
    }/*----------------------------------------------------Zakuのおしまい---------------------------------------------------*/
}

/*
 * A funnel drone that works for the last boss and copies its owner's state on every frame. Each
 * state change goes through the State setter, which resets Count and picks a starting target
 * DestPos and a layer. The per-state update methods then move DestPos each frame. GoToPos steers
 * the velocity toward that target, and SetToAngle turns the sprite along DestAngleVec. FunnelNum,
 * checked as 0, 1 or 2, offsets each funnel's slot, phase and homing line. A dead funnel reports
 * to its owner through FunnelDestroyed, either on landing, where it also drops an item, or once it
 * leaves the window.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using MissionToDepths.Action.Token.Drop;
using MissionToDepths.Action.Token.Draw;
using MissionToDepths.Action.Token.Item;
using MissionToDepths.Effect;

namespace MissionToDepths.Action.Token.Enemy.Boss
{
    class Lastbossfunnel : Enemy
    {
        /// <summary>
        /// The point GoToPos steers toward; the state methods move this target rather than the
        /// funnel itself.
        /// </summary>
        private Vector2 DestPos = new Vector2(0f); //ラストボスの砲台位置
        /// <summary>
        /// Only NormalUpdate, LuminousUpdate and LaserUpdate set this, so in the attack states the
        /// sprite keeps its last angle.
        /// </summary>
        private Vector2 DestAngleVec = new Vector2(0f);
        private int FunnelNum; 
        /// <summary>
        /// Frames since the last state change, because the State setter zeroes it; all attack
        /// timings are measured from it.
        /// </summary>
        private int Count;//時間カウント用
        /// <summary>
        /// True when the funnel spawns during one of the owner's funnel attacks. While set, it runs
        /// NormalUpdate instead of joining the attack midway, and it is cleared once the owner is
        /// back in Normal.
        /// </summary>
        private bool stay;
        private float MaxSpeed; //最高移動速度（制御用）
        private float AttackMaxSpeed; //ファンネルのアタック時最高速度
        private float AttackHomingY; //ファンネルアタック時のY加速度
        private float Radius = 285f;//ファンネルの投射半径
        private Lastboss Owner;
        /// <summary>
        /// Unit X vector that RotVector turns to make direction vectors.
        /// </summary>
        private Vector2 xVec = new Vector2(1f, 0f);
        private LastbossState mState;
        private LastbossState State
        {
            get { return mState; }
            set {          
                // Resetting Count here means each attack's FUNNELATTACKWAIT delay starts from the
                // moment the funnel enters that state.
                Count = 0;
                mState = value;
                switch (State)
                {
                    case LastbossState.Normal:
                        Sprite.StrongAddMotionQueue("rotatefromfront", -1);
                        // Funnel 2 starts in front and the others behind. SetFront and SetBack do
                        // nothing farther than 60 from DestPos, which here is still the previous
                        // target.
                        if (FunnelNum == 2){ SetFront(); }
                        else { SetBack(); }
                        break;
                    case LastbossState.Luminous:
                        Game.Effects.AddLast(new Effect.Effect(Game, null, this, false, "zakudevided", new Vector2(0f,0f)));
                        Sprite.StrongAddMotionQueue("rotatefromright", -1);
                        break;
                    case LastbossState.Funnel1:
                        Sprite.StrongAddMotionQueue("faceright", -1);
                        // Forms a row 265 below the owner when the player is below it, else 265
                        // above. The X offsets are -150, 0 and +150 for FunnelNum 0, 1 and 2.
                        if (Floor.Player.Pos.Y > Owner.Pos.Y)
                        {
                            DestPos = Owner.Pos + new Vector2(-150f + 150f * FunnelNum, 265f);
                            Game.Effects.AddLast(new Effect.Effect(Game, null, this, false, "zakudevided", new Vector2(0f, 0f)));
                        }
                        else
                        {
                            DestPos = Owner.Pos + new Vector2(-150f + 150f * FunnelNum, -265f);
                            Game.Effects.AddLast(new Effect.Effect(Game, null, this, false, "zakudevided", new Vector2(0f, 0f)));
                        }
                        Game.SoundManager.PlaySE("enemyCyclopsNage");
                        break;
                    case LastbossState.Funnel2:
                        Sprite.StrongAddMotionQueue("faceright", -1);
                        // Forms a column 265 ahead on the owner's facing side, with Y offsets of
                        // -150, 0 and +150 by FunnelNum.
                        DestPos = Owner.Pos + new Vector2(Owner.IsFacingRight ? 265f : -265f, -150f + 150f * FunnelNum);
                        Game.Effects.AddLast(new Effect.Effect(Game, null, this, false, "zakudevided", new Vector2(0f, 0f)));
                        Game.SoundManager.PlaySE("enemyCyclopsNage");
                        break;
                    case LastbossState.Funnel3:
                        //ファンネルの位置を調整して、前方３方向に送り出す。
                        Sprite.StrongAddMotionQueue("faceright", -1);
                        float ownerToPlayerAngle = (float)Math.Atan2((Floor.Player.Pos - Owner.Pos).Y, (Floor.Player.Pos - Owner.Pos).X);
                        // Funnel 1 goes 390 straight toward the player. The others go 265 out at
                        // -0.3 rad for FunnelNum 0 and +0.3 rad for FunnelNum 2.
                        if (FunnelNum == 1)
                        {
                            DestPos = Owner.Pos + 390f * Enemy.RotVector(xVec, ownerToPlayerAngle);
                        }
                        else
                        {
                            DestPos = Owner.Pos + 265f * Enemy.RotVector(xVec, ownerToPlayerAngle + 0.3 * (FunnelNum - 1));
                        }
                        Game.Effects.AddLast(new Effect.Effect(Game, null, this, false, "zakudevided", new Vector2(0f, 0f)));
                        Game.SoundManager.PlaySE("enemyCyclopsNage");
                        break;
                    case LastbossState.Funnel4:
                        //半径285のファンネルの位置を調整して、三方角陣。
                        Sprite.StrongAddMotionQueue("faceright", -1);
                        // Slots lie at the player direction minus π/6·(FunnelNum−1). That gives
                        // +30°, 0° and −30° for FunnelNum 0, 1 and 2, all on the 285 radius.
                        float slotAngle = (float)Math.Atan2((Floor.Player.Pos - Owner.Pos).Y, (Floor.Player.Pos - Owner.Pos).X) - (float)((Math.PI / 6) * (FunnelNum - 1));
                        DestPos = Owner.Pos + Radius * new Vector2((float)Math.Cos(slotAngle), (float)Math.Sin(slotAngle));
                        Game.Effects.AddLast(new Effect.Effect(Game, null, this, false, "zakudevided", new Vector2(0f, 0f)));
                        Game.SoundManager.PlaySE("enemyCyclopsNage");
                        break;
                    case LastbossState.Laser:break;
                    case LastbossState.Damaged:break;
                    case LastbossState.Dying:break;
                }//switch

            }
        }
        /// <summary>
        /// オーナーから離れて、動き回る点
        /// </summary>
        /// <param name="floor">ファンネルの所属する床</param>
        /// <param name="pos">ファンネルが生成される位置</param>
        /// <param name="owner">ファンネルの母艦となるラストボス</param>
        /// <param name="funnelnum">何番目に生成されるファンネルか（この数によって食らい判定の前後がsetfrontorbackで配置される、360度3等分の位置を決める）※ラストボスのconstructer内で生成しているため、順位付けはラストボス内で各々の個数をもとに行っている</param>
        public Lastbossfunnel(Floor floor, Vector2 pos, Lastboss owner, int funnelnum)
            : base(floor, pos, "lastbossfunnel", true, "", null)
        {
            // All tuning values come from Constants.Dict, so a missing key fails here at spawn.
            MaxLife = Convert.ToInt32(Constants.Dict["ENEMY_LASTBOSS_FUNNELLIFE"]);
            Life = MaxLife;
            MaxSpeed = Constants.Dict["ENEMY_LASTBOSS_FUNNELMAXSPEED"];
            AttackMaxSpeed = Constants.Dict["ENEMY_LASTBOSS_FUNNELATTACKVEL"];
            AttackHomingY = Constants.Dict["ENEMY_LASTBOSS_FUNNELATTACKHOMINGY"];
            FunnelNum = funnelnum;
            Owner = owner;
            // Going through the setter plays the state's effect and sound, but DestPos is
            // overwritten two lines below, so the funnel first aims at its spawn point.
            State = owner.State;
            //ファンネルに水中機動性を!
            IsFlying = true; 
            //これやらないとおなじとこに固まる
            IsBodiless = true; 
            Sprite.StrongAddMotionQueue("rotatefromfront", -1);
            DestPos = pos;
            // SetBack only acts within 60 of DestPos, which was just set to the spawn position.
            SetBack();
            if (Owner.State == LastbossState.Funnel1 || Owner.State == LastbossState.Funnel2 || Owner.State == LastbossState.Funnel3 || Owner.State == LastbossState.Funnel4)
            { stay = true; }


        }//construct

        public override void Update()
        {
            // Count is incremented after base.Update. When the state changes later in this call,
            // the setter zeroes it again, so the first frame of a new state runs with Count 0.
            base.Update();
            Count++;
            // A dead funnel skips all steering and only waits to leave the window.
            if (IsDead) { SelfDyingUpdate(); return; }
            if (Owner != null && Owner.IsDead)
            {
                // SubDepth 0.44 is the front layer set by SetFront and 0.46 the back, so only
                // front funnels leave the effect.
                if (SubDepth <= 0.45f)
                {
                    //水中だったら泡が立つ
                    Game.Effects.AddLast(new Effect.Effect(Game, null, this, false, "smallexplode2", new Vector2(0f, 15f)));
                }
                Remove();
            }
            // While a funnel is more than 100 from its target in these states, it is translucent
            // and its BODY shape is off. TouchedByDrop also requires Alpha above 0.95, so a
            // travelling funnel cannot be damaged.
            if ((DestPos - Pos).Length() > 100f && (Owner.State == LastbossState.Normal || Owner.State == LastbossState.Laser || Owner.State == LastbossState.Luminous))
            {
                Alpha = 0.4f;
                Sprite.DisableShape("BODY");
            }
            else { Alpha = 1f; Sprite.EnableShape("BODY"); }

            // These empty branches leave the state alone when it already matches the owner's, so
            // the setter, and its Count reset, runs only on real transitions.
            if (!stay && State == LastbossState.Normal && Owner.State == LastbossState.Normal) { }
            else if (!stay && State == LastbossState.Luminous && Owner.State == LastbossState.Luminous) { }
            else if (!stay && State == LastbossState.Laser && Owner.State == LastbossState.Laser) { }
            else if (!stay && State == LastbossState.Funnel1 && Owner.State == LastbossState.Funnel1) { }
            else if (!stay && State == LastbossState.Funnel2 && Owner.State == LastbossState.Funnel2) { }
            else if (!stay && State == LastbossState.Funnel3 && Owner.State == LastbossState.Funnel3) { }
            else if (!stay && State == LastbossState.Funnel4 && Owner.State == LastbossState.Funnel4) { }
            else if (!stay && State == LastbossState.Damaged && Owner.State == LastbossState.Damaged) { }
            else if (!stay && State == LastbossState.Dying && Owner.State == LastbossState.Dying) { }
            else if (stay && Owner.State == LastbossState.Normal) { stay = false; State = LastbossState.Normal; }
            else if (!stay)
            {
                // Mirrors the owner's state through the setter, which picks the new starting
                // target and layer.
                switch (Owner.State)
                {
                    case LastbossState.Normal: State = LastbossState.Normal;break;
                    case LastbossState.Luminous: State = LastbossState.Luminous;break;
                    case LastbossState.Laser: State = LastbossState.Laser;break;
                    case LastbossState.Funnel1: State = LastbossState.Funnel1;break;
                    case LastbossState.Funnel2: State = LastbossState.Funnel2;break;
                    case LastbossState.Funnel3: State = LastbossState.Funnel3;break;
                    case LastbossState.Funnel4: State = LastbossState.Funnel4;break;
                    case LastbossState.Damaged: State = LastbossState.Damaged;break;
                    case LastbossState.Dying: State = LastbossState.Dying;break;
                }
            }

            if (!stay)
            {
                switch (State)
                {
                    case LastbossState.Normal: NormalUpdate(); break;
                    case LastbossState.Luminous: LuminousUpdate(); break;
                    case LastbossState.Laser: LaserUpdate(); break;
                    case LastbossState.Funnel1: Funnel1Update(); break;
                    case LastbossState.Funnel2: Funnel2Update(); break;
                    case LastbossState.Funnel3: Funnel3Update(); break;
                    case LastbossState.Funnel4: Funnel4Update(); break;
                    case LastbossState.Damaged: DamagedUpdate(); break;
                    case LastbossState.Dying: OwnerDyingUpdate(); break;
                }//switch
            }
            else { NormalUpdate(); }
            // Steering runs every frame after the target is set, so the velocity always chases the
            // latest DestPos.
            GoToPos();
            SetToAngle();
        }
        /// <summary>
        /// 
        /// 
        /// ★ファンネル行動パターン★
        /// 
        /// 1*V字形に外側を向く位置へ
        /// 
        ///  7-6  3-4
        ///    5  2 
        ///    8  1
        ///  9-A  0-B
        ///  
        ///2*正面逆Ｖ字
        /// 
        ///  7-4  1-B
        ///    6  0
        ///    3  2
        ///  8-5  9-Ａ
        ///  
        ///3*２ー６ー１０方向へ一つずつ・・・
        ///  *バラバラに
        ///  
        ///4*２ー６ー１０方向へ三角陣で一つずつ・・・
        ///  
        /// </summary>
        private void NormalUpdate()
        {
            // period is the orbit period in frames; the layer-switch checks below use period/6
            // steps, so period should be a multiple of 6 or some checks may never match.
            int period = Convert.ToInt32(Constants.Dict["ENEMY_LASTBOSS_FUNNELYANGLET"]);
            //1*V字形に外側を向く位置へ
            float theta = -(float)(Math.PI * (2f / 3f) * FunnelNum) + (float)(Math.PI * Count / (period));
            // period / 3 * FunnelNum is integer division, giving each funnel a phase shift of one
            // third of a period; the cos(phai) factor swings the distance from the boss between
            // -Radius and +Radius.
            float phai = (float)((2 * Math.PI) * (Count + period / 3 * FunnelNum) / (period));
            // The distance is Radius·cos(phai), which may be negative and then puts the funnel on
            // the opposite side. For example, period 120, FunnelNum 1, Count 0 gives theta −2π/3
            // and phai 2π/3. The factor is then −142.5, placing the target at about (71, 123) from
            // the owner.
            DestPos = Owner.Pos + Radius * (float)(Math.Cos(phai)) * new Vector2((float)Math.Cos(theta), (float)Math.Sin(theta));
            // The sprite points along theta even when the signed distance has flipped the funnel
            // to the other side.
            DestAngleVec = RotVector(xVec, theta);
         
            // Every period/6 frames one funnel changes layer, in turn 0 back, 1 front, 2 back, 0
            // front, 1 back, 2 front.
            if (Count % period == 0 && FunnelNum == 0)
            { SetBack(); }
            if (Count % period == period/6 && FunnelNum == 1)
            { SetFront(); }
            if (Count % period == 2*period/6 && FunnelNum == 2)
            { SetBack(); }
            if (Count % period == 3 * period / 6 && FunnelNum == 0)
            { SetFront(); }
            if (Count % period == 4 * period / 6 && FunnelNum == 1)
            { SetBack(); }
            if (Count % period == 5 * period / 6 && FunnelNum == 2)
            { SetFront(); }

            // Count % 70 == 66 makes a shot chance once every 70 frames, and only on the front
            // layer.
            if (Count % 70 == 66 && SubDepth < 0.45f) //水中にたってるときだけ
            {
                // The funnel fires only when it is close to its target and the owner's BeforeIvent
                // flag is off.
                if ((DestPos - Pos).Length() < 100f && !Owner.BeforeIvent)
                {
                    Random rand = new Random();
                    // roll falls in 0 to 99.
                    int roll = rand.Next(100);
                    // At Phase 4 every eligible shot fires; otherwise the chance is
                    // FUNNELACIDPROB out of 100.
                    if (Owner.Phase == 4) {Floor.Enemies.AddLast(new LastbossfunnelAcid(Floor, Pos, this, true)); }
                    else if (roll < Convert.ToInt32(Constants.Dict["ENEMY_LASTBOSS_FUNNELACIDPROB"]))
                    { Floor.Enemies.AddLast(new LastbossfunnelAcid(Floor, Pos, this, true)); }
                }
            }
        }
        private void LuminousUpdate()
        {
            // Fixed fan of slots 30° apart. Facing right gives −120°, −150° and −180° for
            // FunnelNum 0, 1 and 2; facing left gives 0°, −30° and −60°.
            float theta = Owner.IsFacingRight ? (-(float)(Math.PI * (2f / 3f)) - (float)(Math.PI / 6) * FunnelNum) : -(float)(Math.PI / 6) * FunnelNum;
            DestPos = Owner.Pos + Radius * new Vector2((float)Math.Cos(theta), (float)Math.Sin(theta));
            DestAngleVec = RotVector(xVec, theta);
        }
        private void LaserUpdate()
        {
            // Same fan as Luminous, so switching between the two states does not move the funnels.
            float theta = Owner.IsFacingRight ? (-(float)(Math.PI * (2f / 3f)) - (float)(Math.PI / 6) * FunnelNum) : -(float)(Math.PI / 6) * FunnelNum;
            DestPos = Owner.Pos + Radius * new Vector2((float)Math.Cos(theta), (float)Math.Sin(theta));
            DestAngleVec = RotVector(xVec, theta);
        }

        private void Funnel1Update()
        {
            // The sound plays once, on the exact frame the wait ends, and the advance starts the
            // next frame.
            if (Count == Convert.ToInt32(Constants.Dict["ENEMY_LASTBOSS_FUNNELATTACKWAIT"]))
            { Game.SoundManager.PlaySE("enemyCyclopsNage"); }
            if (Count > Convert.ToInt32(Constants.Dict["ENEMY_LASTBOSS_FUNNELATTACKWAIT"]))
            {
                SetFront();
                Vector2 v = new Vector2(0f);
                Vector2 dif = new Vector2(0f);
                dif = Floor.Player.Pos - Pos;
                const float alpha = 0.04f;
                // X speed ramps toward AttackMaxSpeed; at Count 50 the factor is 1−e^−2 ≈ 0.86.
                v.X = AttackMaxSpeed * (1 - (float)Math.Exp(-alpha * Count));
                // Vertical pull grows with the gap to the player's Y; a 25 gap gives 1−e^−1 ≈ 0.63
                // of AttackHomingY.
                v.Y  = AttackHomingY * (1 - (float)Math.Exp(-alpha * Math.Abs(dif.Y)));
                if (Owner.IsFacingRight == false)
                {
                    v.X = v.X * (-1f);
                }
                if (dif.Y < 0)
                {
                    v.Y = v.Y * (-1f);
                }
                // Moving the target rather than the funnel lets GoToPos smooth the charge.
                DestPos += v;
            }
        }
        private void Funnel2Update()
        {
            if (Count == Convert.ToInt32(Constants.Dict["ENEMY_LASTBOSS_FUNNELATTACKWAIT"]))
            { Game.SoundManager.PlaySE("enemyCyclopsNage"); }
            if (Count > Convert.ToInt32(Constants.Dict["ENEMY_LASTBOSS_FUNNELATTACKWAIT"]))
            {
                SetFront();
                Vector2 v = new Vector2(0f);
                Vector2 dif = new Vector2(0f);
                dif = Floor.Player.Pos - Pos;
                const float alpha = 0.04f;
                v.X = AttackMaxSpeed * (1 - (float)Math.Exp(-alpha * Count));
                // For example, FunnelNum 2 with the player 150 above it gives |−150 − 150 + 300| =
                // 0, so there is no vertical pull.
                v.Y = AttackHomingY * (1 - (float)Math.Exp(-alpha * Math.Abs(dif.Y - 150f + 150f * FunnelNum)));
                if (Owner.IsFacingRight == false)
                {
                    v.X = v.X * (-1f);
                }
                // Each funnel homes toward a line 150 above, level with, or 150 below the player,
                // keeping the column shape; the pull above weakens near the funnel's own line.
                if (dif.Y - 150f< 0 && FunnelNum == 0)
                {
                    v.Y = v.Y * (-1f);

                }
                if (dif.Y< 0 && FunnelNum == 1)
                {
                    v.Y = v.Y * (-1f);
                }
                if (dif.Y + 150f < 0 && FunnelNum == 2)
                {
                    v.Y = v.Y * (-1f);
                }
                DestPos += v;
            }
        }
        private void Funnel3Update()
        {
            if (Count == Convert.ToInt32(Constants.Dict["ENEMY_LASTBOSS_FUNNELATTACKWAIT"]))
            { Game.SoundManager.PlaySE("enemyCyclopsNage"); }
            if (Count > Convert.ToInt32(Constants.Dict["ENEMY_LASTBOSS_FUNNELATTACKWAIT"]))
            {
                SetFront();
                // The heading is re-aimed from the owner to the player every frame. All three
                // funnels shift by the same vector and keep the spread the setter gave them.
                float ownerToPlayerAngle = (float)Math.Atan2((Floor.Player.Pos - Owner.Pos).Y, (Floor.Player.Pos - Owner.Pos).X);
                Vector2 nextDestPosVec = new Vector2(0f);
                nextDestPosVec = Enemy.RotVector(xVec, ownerToPlayerAngle);
                const float alpha = 0.04f;
                // Same ramp as Funnel1; at Count 25 the speed is about 0.63 of AttackMaxSpeed.
                nextDestPosVec.X = nextDestPosVec.X * (AttackMaxSpeed * (1 - (float)Math.Exp(-alpha * Count)));
                nextDestPosVec.Y = nextDestPosVec.Y * (AttackMaxSpeed * (1 - (float)Math.Exp(-alpha * Count)));
                DestPos += nextDestPosVec;
            }
        }
        private void Funnel4Update()
        {
            if (Count == Convert.ToInt32(Constants.Dict["ENEMY_LASTBOSS_FUNNELATTACKWAIT"]))
            { Game.SoundManager.PlaySE("enemyCyclopsNage"); }
            if (Count > Convert.ToInt32(Constants.Dict["ENEMY_LASTBOSS_FUNNELATTACKWAIT"]))
            {
                SetFront();
                float playerToOwnerAngle = (float)Math.Atan2((Owner.Pos - Floor.Player.Pos).Y, (Owner.Pos - Floor.Player.Pos).X);
                // First phase: each funnel holds 180 from the player on the owner's side, at −0.9,
                // 0 and +0.9 rad for FunnelNum 0, 1 and 2.
                DestPos = Floor.Player.Pos + 180f * Enemy.RotVector(xVec, playerToOwnerAngle + (0.9d * (FunnelNum - 1)));
            }
            if (Count > Convert.ToInt32(Constants.Dict["ENEMY_LASTBOSS_FUNNELATTACKWAIT"])
                + Convert.ToInt32(Constants.Dict["ENEMY_LASTBOSS_FUNNELATTACKTIME"]))
            {
                SetFront();
                float playerToOwnerAngle = (float)Math.Atan2((Owner.Pos - Floor.Player.Pos).Y, (Owner.Pos - Floor.Player.Pos).X);
                // Second phase, from WAIT+TIME: the offset moves from 0.9·(n−1) to 2π·(n−1)/3 over
                // TIME/3 frames, spreading the funnels to even thirds around the player. It
                // overrides the first-phase target.
                DestPos = Floor.Player.Pos + 180f * Enemy.RotVector(xVec, playerToOwnerAngle + (0.9d * (FunnelNum - 1)) + ((float)((2d * Math.PI) * (FunnelNum - 1) / 3d) - (0.9d * (FunnelNum-1)))
                    * ((Count - Convert.ToInt32(Constants.Dict["ENEMY_LASTBOSS_FUNNELATTACKWAIT"])
                    - Convert.ToInt32(Constants.Dict["ENEMY_LASTBOSS_FUNNELATTACKTIME"])) / (Constants.Dict["ENEMY_LASTBOSS_FUNNELATTACKTIME"] / 3f))); 
            }
            // The sound marks the start of the spin phase. TIME*4/3 uses integer division, so with
            // TIME 100 this fires at WAIT+133.
            if (Count == Convert.ToInt32(Constants.Dict["ENEMY_LASTBOSS_FUNNELATTACKWAIT"])
                + Convert.ToInt32(Constants.Dict["ENEMY_LASTBOSS_FUNNELATTACKTIME"]) * 4/3)
            { Game.SoundManager.PlaySE("enemyCyclopsNage"); }
            if (Count > (Convert.ToInt32(Constants.Dict["ENEMY_LASTBOSS_FUNNELATTACKWAIT"])
                + Convert.ToInt32(Constants.Dict["ENEMY_LASTBOSS_FUNNELATTACKTIME"])*4/3))
            {
                SetFront();
                float playerToOwnerAngle = (float)Math.Atan2((Owner.Pos - Floor.Player.Pos).Y, (Owner.Pos - Floor.Player.Pos).X);
                // Third phase: the slots sit at 2π·(n−1)/3 on a 190 radius and turn a full circle
                // every 2·TIME/3 frames. With TIME 90, that is one turn per 60 frames.
                DestPos = Floor.Player.Pos + 190f * Enemy.RotVector(xVec, playerToOwnerAngle + (0.9d * (FunnelNum - 1)) + ((float)((2d * Math.PI) * (FunnelNum - 1) / 3d - (0.9d * (FunnelNum-1))) 
                    + (float)((2d * Math.PI) * ((Count - (Convert.ToInt32(Constants.Dict["ENEMY_LASTBOSS_FUNNELATTACKWAIT"]) 
                    + Convert.ToInt32(Constants.Dict["ENEMY_LASTBOSS_FUNNELATTACKTIME"])*4/3)) / (Constants.Dict["ENEMY_LASTBOSS_FUNNELATTACKTIME"]*2/3))))); 
 
                    //近すぎて速度0になってたから、ちょっと離してみた
            }
        }
        private void DamagedUpdate()
        {
            // The target moves with the owner's velocity, so the funnel keeps its place relative
            // to the boss.
            DestPos += Owner.V;
            //有るべきところに戻ったかどうかはオーナーが決める
        }

        private void OwnerDyingUpdate()
        {
            DestPos += Owner.V;
        }

        /// <summary>
        /// This is the route to FunnelDestroyed for a dead funnel that leaves the window; Land
        /// handles one that lands.
        /// </summary>
        private void SelfDyingUpdate()
        {
            if (!IsInsideWindow) { Owner.FunnelDestroyed(FunnelNum); Game.SoundManager.PlaySE("enemyFlatStepped"); Remove(); }
        }
        private void GoToPos()
        {
            Vector2 v = new Vector2(0f);
            v = DestPos - Pos;
            float alpha = v.Length();
            // A 3-pixel dead zone stops jitter around the target.
            if (alpha <= 3f) { alpha = 0f; }
            else { alpha *= 0.04f; }
            // Normalize of a zero vector gives NaN, so a funnel already on its target skips it;
            // alpha is 0 there, so the scaled result is zero.
            if (v != Vector2.Zero) v.Normalize();
            // Speed is MaxSpeed·(1−e^(−0.04·d)): d 50 gives about 0.86 of MaxSpeed, and d 5 about
            // 0.18.
            v.X = v.X * (MaxSpeed * (1 - (float)Math.Exp(-alpha)));
            v.Y = v.Y * (MaxSpeed * (1 - (float)Math.Exp(-alpha)));
            //トゲ加速
            if (State == LastbossState.Funnel4 && Count > Convert.ToInt32(Constants.Dict["ENEMY_LASTBOSS_FUNNELATTACKWAIT"])
                + Convert.ToInt32(Constants.Dict["ENEMY_LASTBOSS_FUNNELATTACKTIME"])) { v *= 2f; }
            // Velocity is replaced each frame, not added to.
            V = v;

        }

        private void SetToAngle()
        {
            //ラストボスの回転に合わせて回る
            Angle = (float)Math.Atan2(DestAngleVec.Y, DestAngleVec.X);//タテ、ヨコ
        }
        /// <summary>
        /// The layer flips only within 60 of the target, so funnels in transit keep their layer.
        /// </summary>
        private void SetFront()
        {
            if ((DestPos - Pos).Length() > 60f) { return; }
            // Values just under and over 0.45 put the funnel on either side of the 0.45 threshold
            // checked for effects, acid shots and explosions.
            SubDepth = 0.44f;
        }
        private void SetBack()
        {
            if ((DestPos - Pos).Length() > 60f) { return; }
            SubDepth = 0.46f; }

        public override void SteppedByPlayer(Shape shape)
        {
            base.SteppedByPlayer(shape);
            Game.SoundManager.PlaySE("enemyDoggyDie");
        }
        /// <summary>
        /// The funnel takes no damage while the owner's BeforeIvent flag is set, or while
        /// translucent in transit.
        /// </summary>
        public override void TouchedByDrop(Drop.Drop drop, Draw.Shape shape)
        {
            base.TouchedByDrop(drop, shape);
            if (Owner.BeforeIvent) { return; }
            if (Alpha > 0.95f)
            {
                Damage(drop.Power);
                Sprite.SetColor("BODY", Color.DarkOrange * 0.9f);
            }
        }
        public override void Land(Plate plate, float t1, float t2)
        {
            base.Land(plate, t1, t2);
            // Die turned flying off, so a dead funnel falls until this landing.
            if (IsDead)
            {
                Owner.FunnelDestroyed(FunnelNum);
                // Explodes only 200 or more from the owner or on the front layer.
                if ((Owner.Pos - Pos).Length() >= 200 || SubDepth <= 0.45f)
                {
                    //ラストボスの中で爆発すると、謎判定が出来てしまい、死にます。
                    //かといって、水上で爆発しても絵がみっともないし・・・
                    Game.Effects.AddLast(new Effect.Effect(Game, null, this, false, "smallexplode2", new Vector2(0f, 40f)));
                }
                // NextGoodItem draws a new random item on every call, so it is asked once and the
                // checked item is the one dropped.
                string item = Owner.NextGoodItem();
                if (item == "heart")
                { Floor.Items.AddLast(new Heal(Floor, new Vector2(Pos.X, Pos.Y + 25f))); }
                else
                { Floor.Items.AddLast(new ShotChanger(Floor, new Vector2(Pos.X, Pos.Y + 25f), item)); }
                Game.SoundManager.PlaySE("enemyFlatStepped");
                Remove();
            }
        }

        protected override void Die()
        {
            base.Die();
            // Clearing IsFlying and IsBodiless lets the dead funnel fall and collide so Land can
            // fire.
            IsFlying = false;
            IsBodiless = false;
            Owner.IsFunnelDestroyed = true;
            // A fatal hit during Funnel3 ends the owner's attack.
            if (Owner.State == LastbossState.Funnel3) { Owner.LastbossFunnelAttackEnd(); } //もし致命傷がFunnel3だったら攻撃を終わらせる
            // Turning BODY off stops further hits on the falling funnel.
            Sprite.DisableShape("BODY");
        }
    }
}

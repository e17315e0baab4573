/*
 * The final boss, run as a state machine. The State setter resets Count and runs the entry actions
 * of the new state; Update advances Count and calls one per-state update, which changes State when
 * its timer or condition is met. Hits on EYE open SUBSTANCE by way of Damaged, and hits on
 * SUBSTANCE lower Life and close it again, which can raise Phase from 1 toward 4. Phase 1 walks
 * and later phases fly. Three funnels are created at start and respawn on a timer after
 * FunnelDestroyed.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using MissionToDepths.Action.Token.Drop;
using MissionToDepths.Action.Token.Draw;

namespace MissionToDepths.Action.Token.Enemy.Boss
{
    class Lastboss : Boss
    {
        /// <summary>
        /// Starts at 1 and is raised only in DamagedUpdate, never above 4. NormalUpdate chooses
        /// among Math.Min(4, Phase + 1) attacks.
        /// </summary>
        public int Phase = 1;//Phaseは生態の数
        /// <summary>
        /// Within 0.02 rad of zero Angle, the eye sits 125 units ahead of Pos in the facing
        /// direction; otherwise it is mirrored behind. For example, with Pos.X 1000 facing right,
        /// the eye is at 1125 when Angle is 0 and at 875 when Angle is π.
        /// </summary>
        public Vector2 EyePos
        {
            get
            {
                if (Math.Abs(Angle) < 0.02f)
                {
                    return new Vector2(IsFacingRight ? Pos.X + 125 : Pos.X - 125, Pos.Y);
                }
                return new Vector2(IsFacingRight ? Pos.X - 125 : Pos.X + 125, Pos.Y);
            }
        }
        /// <summary>
        /// Same offset as EyePos but relative to Pos, used to anchor effects to the boss.
        /// </summary>
        public Vector2 EyeRelPos
        {
            get
            {
                if (Math.Abs(Angle) < 0.02f)
                {
                    return new Vector2(IsFacingRight ? 125 : -125, 0);
                }
                return new Vector2(IsFacingRight ? -125 : 125, 0);
            }
        }
        /// <summary>
        /// One timer per funnel index 0–2. Zero means idle; any other value counts frames since
        /// that funnel was destroyed.
        /// </summary>
        private int[] FunnelRespawnCount = new int[3];
        /// <summary>
        /// Frames spent in the current state. The setter zeroes it and Update increments it before
        /// the state update, so a state's first frame sees 1.
        /// </summary>
        private int Count;
        private int lastnum;//直前の攻撃
        private int EyeDamage;//目に与えたダメージ
        private int SeqDamage;//開いているときに与えたダメージ
        /// <summary>
        /// Also read by NextGoodItem to choose the matching item.
        /// </summary>
        private int Nextnum;//次の攻撃
        private bool IsHigh;//生態3において中央の穴の上に行ったかどうか
        public bool IsFunnelDestroyed;//ファンネルをもう出したかどうか
        public bool IsSubstanceOpen;//蓋が開いているかどうか

        /// <summary>
        /// Drop handled by the latest TouchedByDrop call; a call with the same drop right after it
        /// is ignored.
        /// </summary>
        private MissionToDepths.Action.Token.Drop.Drop lastdrop;

        /// <summary>
        /// Each assignment, even of the state already set, resets Count, clears IsFunnelDestroyed
        /// and reruns the entry actions. Setting Laser again, for example, spawns a new set of
        /// laser segments.
        /// </summary>
        public LastbossState State
        {
            get { return mState; }
            set
            {
                Count = 0;
                mState = value;
                IsFunnelDestroyed = false;
                switch (State)
                {
                    case LastbossState.Normal:
                        if (!IsFlying)
                        {
                            SetToWalkState();
                        }
                        break;
                    case LastbossState.Luminous:
                        Fix();
                        if (!IsFlying)
                        {
                            SetToStayState();
                        }
                        // Turn flips IsFacingRight, so this makes the boss face the player before
                        // the glow starts.
                        if ((Floor.Player.Pos.X > Pos.X && !IsFacingRight) || (Floor.Player.Pos.X < Pos.X && IsFacingRight))
                        {
                            Turn(!IsFacingRight);
                        }
                        Game.SoundManager.PlaySE("enemyCyclopsLuminous");
                        Game.Effects.AddLast(new MissionToDepths.Effect.Effect(Game, null, this, false, "cyclopslaser", EyeRelPos));
                        break;
                    case LastbossState.Laser:
                        Fix();
                        Vector2 startPos = EyePos;
                        Floor.Enemies.AddLast(new LastbossLaser(Floor, startPos,this,IsFacingRight, true));
                        // A head segment sits at the eye, then ten more start 250 units out and
                        // are spaced 200 apart. With the eye at 1125 facing right, they sit at
                        // 1375, 1575, … 3175.
                        startPos.X += (IsFacingRight ? 250 : -250);
                        for (int i = 0; i < 10; i++)
                        {
                            Floor.Enemies.AddLast(new LastbossLaser(Floor, startPos,this,IsFacingRight, false));
                            startPos.X += (IsFacingRight ? 200 : -200);
                        }
                        break;
                    // All four funnel states enter the same way: stop, face the player, and take
                    // the ground stance unless flying.
                    case LastbossState.Funnel1:
                        Fix();
                        if ((Floor.Player.Pos.X > Pos.X && !IsFacingRight) || (Floor.Player.Pos.X < Pos.X && IsFacingRight))
                        {
                            Turn(!IsFacingRight);
                        }
                        if (!IsFlying)
                        {
                            SetToStayState();
                        }
                        break;
                    case LastbossState.Funnel2:
                        Fix();
                        if ((Floor.Player.Pos.X > Pos.X && !IsFacingRight) || (Floor.Player.Pos.X < Pos.X && IsFacingRight))
                        {
                            Turn(!IsFacingRight);
                        }
                        if (!IsFlying)
                        {
                            SetToStayState();
                        }
                        break;
                    case LastbossState.Funnel3:
                        Fix();
                        if ((Floor.Player.Pos.X > Pos.X && !IsFacingRight) || (Floor.Player.Pos.X < Pos.X && IsFacingRight))
                        {
                            Turn(!IsFacingRight);
                        }
                        if (!IsFlying)
                        {
                            SetToStayState();
                        }
                        break;
                    case LastbossState.Funnel4:
                        Fix();
                        if ((Floor.Player.Pos.X > Pos.X && !IsFacingRight) || (Floor.Player.Pos.X < Pos.X && IsFacingRight))
                        {
                            Turn(!IsFacingRight);
                        }
                        if (!IsFlying)
                        {
                            SetToStayState();
                        }
                        break;
                    // Stops movement but keeps the current stance; DamagedUpdate then adds its own
                    // sway.
                    case LastbossState.Damaged:
                        Fix();
                        Game.SoundManager.PlaySE("enemyZakuGroan");
                        break;
                    // No Fix here, because DyingUpdate drives motion from this point.
                    case LastbossState.Dying:
                        Game.SoundManager.PlaySE("enemyZakuGroan");
                        Game.Effects.AddLast(new MissionToDepths.Effect.Effect(Game, null, this, true, "bossyarare", new Vector2(0, 100)));
                        break;
                }
            }
        }
        private LastbossState mState;

        /// <summary>
        /// The setter is not called here, so Count starts at 0 and mState keeps the enum's default
        /// value. EYE and SUBSTANCE stay disabled, so neither can be hit until the encounter
        /// starts.
        /// </summary>
        public Lastboss(Floor floor, Vector2 pos, Dictionary<string, string> properties)
            : base(floor, pos, "lastboss", properties["IsFacingRight"] == "true", properties["TriggerID"], Convert.ToInt32(Constants.Dict["ENEMY_LASTBOSS_MAXLIFE"]))
        {
            Floor.Camera.SetBossMode();
            SubDepth = 0.45f;
            SetToWalkState();
            Sprite.StrongAddMotionQueue("stayground", -1);
            Sprite.DisableShape("SUBSTANCE");
            Sprite.DisableShape("EYE");
            Floor.Enemies.AddLast(new Lastbossfunnel(Floor, Pos,this,0));
            Floor.Enemies.AddLast(new Lastbossfunnel(Floor, Pos,this,1));
            Floor.Enemies.AddLast(new Lastbossfunnel(Floor, Pos,this,2));
            FunnelRespawnCount[0] = 0;
            FunnelRespawnCount[1] = 0;
            FunnelRespawnCount[2] = 0;
        }



        public override void Update()
        {
            base.Update();
            // Until the player comes within 550 units, the boss is held still and returns early,
            // so Count, funnel respawns and state updates do not advance. On trigger it queues the
            // BOSS event, enables EYE as a target and starts walking.
            if (BeforeIvent)
            {
                if ((Floor.Player.Pos - Pos).Length() < 550.0f)
                {
                    BeforeIvent = false;
                    Game.EventManager.SetQueue("BOSS");
                    Sprite.EnableShape("EYE");
                    SetToWalkState();
                }
                RelativeV = 0.0f;
                return;
            }
            Count++;
            // Once dead, only DyingUpdate runs, and the early return keeps it from running twice
            // through the Dying case.
            if (IsDead)
            {
                DyingUpdate();
                return;
            }
            FunnelRespawnUpdate();
            switch (State)
            {
                case LastbossState.Normal:
                    NormalUpdate();
                    break;
                case LastbossState.Luminous:
                    LuminousUpdate();
                    break;
                case LastbossState.Laser:
                    LaserUpdate();
                    break;
                case LastbossState.Funnel1:
                    Funnel1Update();
                    break;
                case LastbossState.Funnel2:
                    Funnel2Update();
                    break;
                case LastbossState.Funnel3:
                    Funnel3Update();
                    break;
                case LastbossState.Funnel4:
                    Funnel4Update();
                    break;
                case LastbossState.Damaged:
                    DamagedUpdate();
                    break;
                case LastbossState.Dying:
                    DyingUpdate();
                    break;
            }
        }

        private void NormalUpdate()
        {
            // Phase 1 walks at 1.35 in the facing direction; Push turns it around when it rides a
            // plate.
            if (Phase == 1)
            {
                RelativeV = IsFacingRight ? 1.35f : -1.35f;
            }
            else if (Phase % 2 == 0)
            {
                // Even phases chase the player. Outside x 816..2352 horizontal pursuit further out
                // stops, so the boss stays over the arena.
                Vector2 vec;
                vec = Floor.Player.Pos - Pos;
                vec.Normalize();
                if((Pos.X < 816 && vec.X < 0)||(2352 < Pos.X && vec.X > 0)){
                    vec.X = 0;
                }
                V = Constants.Dict["ENEMY_LASTBOSS_FLYVELOCITY"] * vec;
                // Rotates back toward 0 by 0.02 rad per frame and snaps to 0 within 0.03, so Angle
                // π left from phase 3 levels out in about 157 frames.
                Angle -= 0.02f;
                if (Math.Abs(Angle) < 0.03f)
                {
                    Angle = 0;
                }
            }
            else if (Phase == 3)
            {
                if (!IsHigh)
                {
                    // Climbs 4 units per frame while rotating toward π. Velocity drops to zero
                    // above y 300, and IsHigh is set only once both the snap to π and y < 300
                    // hold. EYE stays disabled during the climb.
                    V = new Vector2(0, -4);
                    Sprite.DisableShape("EYE");
                    Angle += 0.02f;
                    if(Pos.Y < 300){
                        V = new Vector2(0);
                    }
                    if (Math.Abs(Angle - Math.PI) < 0.03)
                    {
                        Angle = (float)Math.PI;
                        if (Pos.Y <300)
                        {
                            IsHigh = true;
                            Sprite.EnableShape("EYE");
                        }
                    }
                    // No attack is chosen until the climb is done; Count restarts so that the pick
                    // comes on the first frame after it.
                    Count = 0;
                    return;
                }
                else
                {
                    // Reverses at x 768 and 2400 when heading further out (facing right moves
                    // it left here), so a boss that starts outside the band comes back in.
                    if((Pos.X < 768 && IsFacingRight)||(2400 < Pos.X && !IsFacingRight)){
                        Turn(!IsFacingRight);
                    }
                    V = new Vector2(IsFacingRight ? -Constants.Dict["ENEMY_LASTBOSS_FLYVELOCITYHIGR"] : Constants.Dict["ENEMY_LASTBOSS_FLYVELOCITYHIGR"], 0);
                }
            }
            // Count 1 is the first Normal frame. The pick rerolls until it differs from lastnum,
            // so phase 1 only alternates between 0 and 1; since lastnum starts at 0, the first
            // pick there is 1. Phase 2 draws from 0–2 and phase 3 and up from 0–3.
            if (Count == 1)
            {
                Random rand = new Random();
                do
                {
                    Nextnum = rand.Next(Math.Min(4,Phase+1));
                } while (lastnum == Nextnum);
            }
            // Once the wait time has passed, the setter resets Count, so this fires only once per
            // Normal stay.
            if (Count >= Convert.ToInt32(Constants.Dict["ENEMY_LASTBOSS_STAYWAITTIME"]))
            {
                switch (Nextnum)
                {
                    case 0:
                        State = LastbossState.Funnel1;
                        break;
                    case 1:
                        State = LastbossState.Funnel2;
                        break;
                    case 2:
                        State = LastbossState.Funnel3;
                        break;
                    case 3:
                        State = LastbossState.Funnel4;
                            break;
                }
                lastnum = Nextnum;
            }
        }

        private void LuminousUpdate()
        {
            // Only phase 4 tracks the player vertically, at 2 units per frame. Other phases stay
            // still after the Fix on entry.
            if(Phase == 4)
                V = new Vector2(0, Floor.Player.Pos.Y - Pos.Y > 0 ? 2 : -2);

            // The sole exit from Luminous, into Laser.
            if (Count == Convert.ToInt32(Constants.Dict["ENEMY_LASTBOSS_LUMINOUSWAITTIME"]))
            {
                State = LastbossState.Laser;
            }
        }
        /// <summary>
        /// Velocity is theta·maxV·cos(theta·Count) with theta = 2π/30, so position sways as
        /// maxV·sin over a 30-frame period: ±10 units, vertical in the air and along the plate when
        /// riding one. No branch here leaves Laser; LastbossLaserEnd does.
        /// </summary>
        private void LaserUpdate()
        {
            float maxV = 10;
            float theta = 2 * (float)Math.PI / 30;
            if (FollowingPlate != null)
            {
                RelativeV = theta*maxV*(float)Math.Cos(theta*Count);
            }
            else
            {
                V = new Vector2(0, theta * maxV * (float)Math.Cos(theta * Count));
            }
        }
        /// <summary>
        /// Funnel1–3 return to Normal exactly at WAIT + TIME frames.
        /// </summary>
        private void FunnelUpdate()
        {
            if (Count == Convert.ToInt32(Constants.Dict["ENEMY_LASTBOSS_FUNNELATTACKWAIT"]) + Convert.ToInt32(Constants.Dict["ENEMY_LASTBOSS_FUNNELATTACKTIME"]))
            {
                LastbossFunnelAttackEnd();
            }
        }
        private void Funnel1Update()
        {
            FunnelUpdate();
        }
        private void Funnel2Update()
        {

            FunnelUpdate();
        }
        private void Funnel3Update()
        {
            FunnelUpdate();
        }
        private void Funnel4Update()
        {
            // Multiplication runs before division, so each shot comes at WAIT + (TIME·k)/3 for k =
            // 2–5, using integer division. With WAIT 60 and TIME 90, acid is fired at 120, 150,
            // 180 and 210, and the state ends at 240.
            if (Count == Convert.ToInt32(Constants.Dict["ENEMY_LASTBOSS_FUNNELATTACKWAIT"]) + Convert.ToInt32(Constants.Dict["ENEMY_LASTBOSS_FUNNELATTACKTIME"]) * 2 / 3)
            {
                Game.SoundManager.PlaySE("enemyCyclopsNage");
                Floor.Enemies.AddLast(new LastbossfunnelAcid(Floor, EyePos, true));
            }
            if (Count == Convert.ToInt32(Constants.Dict["ENEMY_LASTBOSS_FUNNELATTACKWAIT"]) + Convert.ToInt32(Constants.Dict["ENEMY_LASTBOSS_FUNNELATTACKTIME"]) * 3 / 3)
            {
                Game.SoundManager.PlaySE("enemyCyclopsNage");
                Floor.Enemies.AddLast(new LastbossfunnelAcid(Floor, EyePos, true));
            }
            if (Count == Convert.ToInt32(Constants.Dict["ENEMY_LASTBOSS_FUNNELATTACKWAIT"]) + Convert.ToInt32(Constants.Dict["ENEMY_LASTBOSS_FUNNELATTACKTIME"]) * 4 / 3)
            {
                Game.SoundManager.PlaySE("enemyCyclopsNage");
                Floor.Enemies.AddLast(new LastbossfunnelAcid(Floor, EyePos, true));
            }
            if (Count == Convert.ToInt32(Constants.Dict["ENEMY_LASTBOSS_FUNNELATTACKWAIT"]) + Convert.ToInt32(Constants.Dict["ENEMY_LASTBOSS_FUNNELATTACKTIME"]) * 5 / 3)
            {
                Game.SoundManager.PlaySE("enemyCyclopsNage");
                Floor.Enemies.AddLast(new LastbossfunnelAcid(Floor, EyePos, true));
            }
            if (Count == Convert.ToInt32(Constants.Dict["ENEMY_LASTBOSS_FUNNELATTACKWAIT"]) + 2 * Convert.ToInt32(Constants.Dict["ENEMY_LASTBOSS_FUNNELATTACKTIME"]))
            {
                LastbossFunnelAttackEnd();
            }
        }

        /// <summary>
        /// Sways sideways with the same 30-frame period as Laser, at ±20 units.
        /// </summary>
        private void DamagedUpdate()
        {
            {
                float maxV = 20;
                float theta = 2 * (float)Math.PI / 30;
                if (FollowingPlate != null)
                {
                    RelativeV = theta * maxV * (float)Math.Cos(theta * Count);
                }
                else
                {
                    V = new Vector2(theta * maxV * (float)Math.Cos(theta * Count), 0);
                }
            }
            // Open means EYE damage led here. At DAMAGEDTIME the SUBSTANCE shape becomes hittable,
            // and the boss goes to Funnel4 in phase 3, otherwise to Luminous.
            if (IsSubstanceOpen)
            {
                if (Count == Convert.ToInt32(Constants.Dict["ENEMY_LASTBOSS_DAMAGEDTIME"]) - 50)
                {
                    Sprite.StrongAddMotionQueue("appear", 1);
                }
                if (Count == Convert.ToInt32(Constants.Dict["ENEMY_LASTBOSS_DAMAGEDTIME"]))
                {
                    Sprite.StrongAddMotionQueue("stay", -1);
                    Sprite.EnableShape("SUBSTANCE");
                    if (Phase == 3)
                    {
                        State = LastbossState.Funnel4;
                    }
                    else
                    {
                        State = LastbossState.Luminous;
                    }
                }
            }
            else
            {
                // Closed means SUBSTANCE damage led here: EYE is re-enabled and the life
                // thresholds are checked.
                if (Count == Convert.ToInt32(Constants.Dict["ENEMY_LASTBOSS_DAMAGEDTIME"]))
                {
                    Sprite.EnableShape("EYE");
                    // Thresholds are 3/4 MaxLife (integer division), 2.1/4 and 1/4. With MaxLife
                    // 400 they are 300, 210 and 100. The checks run in sequence, so one visit can
                    // advance several phases.
                    if (Phase == 1 && Life < 3 * MaxLife / 4)
                    {
                        Phase = 2;
                        Jump(new Vector2(0, -0.1f));
                        SetToFlyState();
                        Game.SoundManager.PlaySE("enemyCyclopsLaser");
                        Game.Effects.AddLast(new MissionToDepths.Effect.Effect(Game, null, this, false, "lastbossfly", new Vector2(0, 33)));
                    }
                    if (Phase == 2 && Life < 2.1 * MaxLife / 4)
                    {
                        Phase = 3;
                        Game.SoundManager.PlaySE("enemyCyclopsLaser");
                        Game.Effects.AddLast(new MissionToDepths.Effect.Effect(Game, null, this, false, "zakudevided", EyeRelPos));
                    }
                    if (Phase == 3 && Life < MaxLife / 4)
                    {
                         Phase = 4;
                    }
                    State = LastbossState.Normal;
                }
            }
        }
        /// <summary>
        /// Bobs vertically at ±20 units while Alpha follows 1 − Count/240: half faded at Count 120
        /// and gone at 240. The setter zeroed Count when Die set Dying.
        /// </summary>
        private void DyingUpdate()
        {
            {
                float maxV = 20;
                float theta = 2 * (float)Math.PI / 30;
                if (FollowingPlate != null)
                {
                    RelativeV = theta * maxV * (float)Math.Cos(theta * Count);
                }
                else
                {
                    V = new Vector2(0, theta * maxV * (float)Math.Cos(theta * Count));
                }
            }
            if (Alpha > 0)
            {
                Alpha = Math.Max(0, 1 - Count / 240f);
            }
            else
            {
                // After the fade, StageClearCount counts frames: the clear sound plays at 30, and
                // after 300 the boss is removed and the stage clear is started.
                if (StageClearCount == 30)
                {
                    Game.SoundManager.PlaySE("actStageClear");
                }
                if (StageClearCount > 300)
                {
                    Remove();
                    Scene.Clear("stage3_adv_out");
                }
                StageClearCount++;
            }
        }

        /// <summary>
        /// A timer set to 1 by FunnelDestroyed counts up each update; once it passes the respawn
        /// time it returns to 0 and a funnel with the same index spawns at the boss's current Pos.
        /// With a respawn time of 300, that is 300 updates after destruction.
        /// </summary>
        private void FunnelRespawnUpdate()
        {
            for (int i = 0; i < 3; i++)
            {
                if (FunnelRespawnCount[i] != 0)
                {
                    FunnelRespawnCount[i]++;
                    if (FunnelRespawnCount[i] > Convert.ToInt32(Constants.Dict["ENEMY_LASTBOSS_FUNNELRESPAWNTIME"]))
                    {
                        FunnelRespawnCount[i] = 0;
                        Floor.Enemies.AddLast(new Lastbossfunnel(Floor, Pos,this,i));
                    }
                }
            }
        }
        /// <summary>
        /// Walk and stay differ only in the motion queued. Both enable the walking legs as sprites
        /// and hit shapes, disable the flying legs, and make the boss grounded and solid.
        /// </summary>
        private void SetToWalkState()
        {
            Sprite.StrongAddMotionQueue("walk", -1);
            IsFlying = false;
            IsBodiless = false;
            Sprite.EnableSprite("WALKLEGS11");
            Sprite.EnableSprite("WALKLEGS12");
            Sprite.EnableSprite("WALKLEGS21");
            Sprite.EnableSprite("WALKLEGS22");
            Sprite.EnableShape("WALKLEGS11");
            Sprite.EnableShape("WALKLEGS12");
            Sprite.EnableShape("WALKLEGS21");
            Sprite.EnableShape("WALKLEGS22");
            Sprite.DisableSprite("SUBLEGS11");
            Sprite.DisableSprite("SUBLEGS12");
            Sprite.DisableSprite("SUBLEGS21");
            Sprite.DisableSprite("SUBLEGS22");
            Sprite.DisableShape("SUBLEGS");
        }

        private void SetToStayState()
        {
            Sprite.StrongAddMotionQueue("stayground", -1);
            IsFlying = false;
            IsBodiless = false;
            Sprite.EnableSprite("WALKLEGS11");
            Sprite.EnableSprite("WALKLEGS12");
            Sprite.EnableSprite("WALKLEGS21");
            Sprite.EnableSprite("WALKLEGS22");
            Sprite.EnableShape("WALKLEGS11");
            Sprite.EnableShape("WALKLEGS12");
            Sprite.EnableShape("WALKLEGS21");
            Sprite.EnableShape("WALKLEGS22");
            Sprite.DisableSprite("SUBLEGS11");
            Sprite.DisableSprite("SUBLEGS12");
            Sprite.DisableSprite("SUBLEGS21");
            Sprite.DisableSprite("SUBLEGS22");
            Sprite.DisableShape("SUBLEGS");
        }

        /// <summary>
        /// Mirror of the ground stances: flying and bodiless, with the flying legs replacing the
        /// walking ones.
        /// </summary>
        private void SetToFlyState()
        {
            Sprite.StrongAddMotionQueue("fly", -1);
            IsFlying = true;
            IsBodiless = true;
            Sprite.DisableSprite("WALKLEGS11");
            Sprite.DisableSprite("WALKLEGS12");
            Sprite.DisableSprite("WALKLEGS21");
            Sprite.DisableSprite("WALKLEGS22");
            Sprite.DisableShape("WALKLEGS11");
            Sprite.DisableShape("WALKLEGS12");
            Sprite.DisableShape("WALKLEGS21");
            Sprite.DisableShape("WALKLEGS22");
            Sprite.EnableSprite("SUBLEGS11");
            Sprite.EnableSprite("SUBLEGS12");
            Sprite.EnableSprite("SUBLEGS21");
            Sprite.EnableSprite("SUBLEGS22");
            Sprite.EnableShape("SUBLEGS");
        }

        /// <summary>
        /// On a plate, only the speed relative to the plate is zeroed; otherwise the whole velocity
        /// is zeroed.
        /// </summary>
        private void Fix()
        {
            if (FollowingPlate != null)
            {
                RelativeV = 0;
                return;
            }
            V = new Vector2(0);
        }



        /// <summary>
        /// Acts only in Laser, so a late call cannot cut short another state.
        /// </summary>
        public void LastbossLaserEnd()
        {
            if (State == LastbossState.Laser)
            {
                State = LastbossState.Normal;
            }
        }
        /// <summary>
        /// Ends any of the four funnel states, and does nothing in other states.
        /// </summary>
        public void LastbossFunnelAttackEnd()
        {
            if (State == LastbossState.Funnel1 || State == LastbossState.Funnel2 || State == LastbossState.Funnel3 ||
               State == LastbossState.Funnel4 
               )
            {
                State = LastbossState.Normal;
            }

        }
        /// <summary>
        /// Starts or restarts the respawn timer for that funnel. An index outside 0–2 throws
        /// IndexOutOfRangeException.
        /// </summary>
        public void FunnelDestroyed(int funnelnum)
        {
            FunnelRespawnCount[funnelnum] = 1; 
        }

        /// <summary>
        /// roll is 0..99, and the probability constants are used as cumulative percentage bands. The
        /// third snipe band applies only in phase 3. Otherwise the item matches the attack chosen
        /// last.
        /// </summary>
        public string NextGoodItem()
        {
            /* ★Constants.Dicを使って次の回復アイテムを返す */
            Random rnd = new Random();
            // With SNIPEPROB 10, HEARTPROB 20 and SNIPEPROB2 15: rolls 0–9 give snipe and 10–29
            // give heart. Rolls 30–44 give snipe only in phase 3 and otherwise fall through to the
            // Nextnum switch, like rolls 45–99.
            int roll = rnd.Next(100);
            if (roll < Convert.ToInt32(Constants.Dict["ENEMY_LASTBOSS_SNIPEPROB"]))
            {
                return "snipe";
            }
            else if (roll < Convert.ToInt32(Constants.Dict["ENEMY_LASTBOSS_SNIPEPROB"]) +
               Convert.ToInt32(Constants.Dict["ENEMY_LASTBOSS_HEARTPROB"]))
            {
                return "heart";
            }
            else if ((roll < Convert.ToInt32(Constants.Dict["ENEMY_LASTBOSS_SNIPEPROB"]) +
               Convert.ToInt32(Constants.Dict["ENEMY_LASTBOSS_HEARTPROB"]) + Convert.ToInt32(Constants.Dict["ENEMY_LASTBOSS_SNIPEPROB2"]))
                &&(Phase == 3))
            {
                return "snipe";
            }
            else
            {
                switch(Nextnum){
                    case 0:
                        return "normal";
                    case 1:
                        return "spread";
                    case 2:
                        return "grenade";
                    case 3:
                        return "shower";
                    default:
                        return "normal";
                }
            }
        }

        /// <summary>
        /// Plays the hit sound after the base handling of the stomp.
        /// </summary>
        public override void SteppedByPlayer(Shape shape)
        {
            base.SteppedByPlayer(shape);
            Game.SoundManager.PlaySE("enemyDoggyDie");
        }
        public override void TouchedByDrop(MissionToDepths.Action.Token.Drop.Drop drop, MissionToDepths.Action.Token.Draw.Shape shape)
        {
            // The repeat check comes before the base handler, so a repeated touch has no effect at
            // all.
            if (drop == lastdrop){
                return;
            }
            base.TouchedByDrop(drop, shape);

            // EYE hits only add to EyeDamage, since Damage is called here only for SUBSTANCE. At
            // the threshold the tally resets, EYE closes, SUBSTANCE is marked open and the boss
            // enters Damaged.
            if (shape.ID == "EYE")
            {
                EyeDamage += drop.Power;
                Sprite.SetColor("BODY", Color.DarkOrange * 0.9f);
                if (EyeDamage >= Convert.ToInt32(Constants.Dict["ENEMY_LASTBOSS_EYEDAMAGE"]))
                {
                    EyeDamage = 0;
                    Sprite.DisableShape("EYE");
                    IsSubstanceOpen = true;
                    State = LastbossState.Damaged;
                }
            }

            // SUBSTANCE hits lower Life and add to SeqDamage. At the threshold SUBSTANCE closes,
            // and the Damaged state that follows runs the phase checks.
            if (shape.ID == "SUBSTANCE")
            {
                Damage(drop.Power);
                SeqDamage += drop.Power;
                Sprite.SetColor("SUBSTANCE", Color.DarkOrange * 0.9f);
                if (SeqDamage >= Convert.ToInt32(Constants.Dict["ENEMY_LASTBOSS_SEQUENTIALDAMAGE"]))
                {
                    SeqDamage = 0;
                    Sprite.DisableShape("SUBSTANCE");
                    Sprite.StrongAddMotionQueue("disappear", 1);
                    IsSubstanceOpen = false;
                    State = LastbossState.Damaged;
                }
            }
            // Recorded even when the shape was neither EYE nor SUBSTANCE.
            lastdrop = drop;
        }

        public override void Push(Vector2 vec, Plate plate)
        {
            base.Push(vec, plate);
            // While riding a plate, any push outside Damaged, Dying and Laser turns the boss
            // around.
            if ((State != LastbossState.Damaged) && (State != LastbossState.Dying) && (State != LastbossState.Laser))
            {
                if (FollowingPlate != null)
                {
                    Turn(!IsFacingRight);
                }
            }
        }

        /// <summary>
        /// Setting Dying zeroes Count, so the fade in DyingUpdate starts from full opacity.
        /// </summary>
        protected override void Die()
        {
            base.Die();
            State = LastbossState.Dying;
            Game.SoundManager.StopBGM();
        }

    }
}

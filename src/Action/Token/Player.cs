/*
 * Drives the player character each frame: it reads input for turning, walking, swimming, jumping,
 * dropping through plates and firing, then picks the sprite motion. Update chains these steps in a
 * fixed order and always finishes with the Walker base update. DamageCount is shared by hits,
 * grenade recoil and respawn, and it sets both the stun and the invincibility windows. Death runs
 * a 90-frame countdown, then either restarts the floor using a stored life or ends the game.
 * Coins, life and stock clamp themselves through private setters, and each change adds a HUD
 * effect.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using MissionToDepths.Action.Token.Draw;
using MissionToDepths.Action.Token.Enemy;
using MissionToDepths.Action.Token.Gimmick;
using MissionToDepths.Effect;

namespace MissionToDepths.Action.Token
{
    internal class Player : Walker
    {
        /// <summary>
        /// Drawn as a row of faint dots along the aim line, only while sniping.
        /// </summary>
        Texture2D snipeGuide;
        Texture2D playerArm;
        /// <summary>
        /// Unit aim vector set by AttackProcess while fire is held and read by Draw to rotate the
        /// arm and the guide.
        /// </summary>
        Vector2 armDirection;
        /// <summary>
        /// True only while the fire button is held. Draw uses it to decide whether to show the arm,
        /// and Update uses it to plant the player when sniping on a plate.
        /// </summary>
        bool isAttacking;

        int mLife = 3;
        int mCoinNum;
        int mPlayerNum = 5;

        ShotType mShotType;
        /// <summary>
        /// Frames of extra upward push used so far in the current jump. Setting it to
        /// PLAYER_JUMP_ACCEL_TIME ends the push.
        /// </summary>
        int JumpAccelTimer;
        /// <summary>
        /// Signed run-up: it grows positive while dashing right and negative while dashing left, so
        /// its sign always matches the stick side.
        /// </summary>
        int RunningUpTimer;
        /// <summary>
        /// Charge for Normal and Spread shots. It counts up while fire is held, to at most
        /// DROP_NORMAL_RUNUP_TIME, and resets to 0 on release.
        /// </summary>
        int AttackRunUpTimer;
        int mAttackIntervalTimer;
        /// <summary>
        /// Frames since the last hit. Starting far above the stun and invincibility thresholds
        /// leaves both off at spawn, unless a threshold is larger than 60000.
        /// </summary>
        int DamageCount = 60000;
        /// <summary>
        /// Counts frames after death. Update calls PostDie when it reaches 90.
        /// </summary>
        int DieCount;

        /// <summary>
        /// Set by PreChangeFloor and cleared by the trigger overload of EnterFloor. While it is
        /// set, Update ignores all movement and attack input.
        /// </summary>
        bool IsChangingFloor;


        #region プロパティの定義
        /// <summary>
        /// Absolute value, so a full run-up in either direction counts as running.
        /// </summary>
        bool IsRunning { get { return Math.Abs(RunningUpTimer) >= Constants.Dict["PLAYER_RUN_UP_TIME"]; } }
        int AttackIntervalTimer
        {
            get { return mAttackIntervalTimer; }
            // Clamps to zero so that AttackProcess can decrement every frame without checking
            // first.
            set
            {
                mAttackIntervalTimer = value;
                if (mAttackIntervalTimer < 0) { mAttackIntervalTimer = 0; }
            }
        }

        public ShotType ShotType
        {
            get { return mShotType; }
            set
            {
                // Switching to a different weapon clears the cooldown, so the new weapon can fire
                // on the next frame.
                if(mShotType != value)
                    AttackIntervalTimer = 0;
                mShotType = value;
            }
        }
        public int CoinNum
        {
            get { return mCoinNum; }
            // Only the remainder below 100 is kept, and any overflow grants exactly one extra
            // stock even if it passes 200. For example, 98 + 5 = 103 stores 3 and adds one stock.
            // A negative result such as -5 stores 0.
            private set
            {
                mCoinNum = Math.Max((value % 100), 0);
                if ((value / 100) > 0)
                {
                    PlayerNum += 1;
                    Game.SoundManager.PlaySE("item1up");

                    Game.Effects.AddLast(new Effect.Effect(Game, "1up", new Vector2(110f, 60f)));

                }
            }
        }
        public int Life
        {
            get { return mLife; }
            // Clamped to 0..PLAYER_LIFE_MAX. The setter does not call Die; AddLife and Update do
            // that.
            private set
            {
                mLife = Math.Max(value, 0);
                mLife = Math.Min(mLife, (int)Constants.Dict["PLAYER_LIFE_MAX"]);
            }
        }
        public int PlayerNum
        {
            get { return mPlayerNum; }
            // Only an upper cap of 99 applies. PostDie checks for a positive value before it
            // decrements.
            private set
            {
                mPlayerNum = Math.Min(value, 99);
            }
        }
        /// <summary>
        /// DamageCount is reset to 0 by a hit or a grenade shot and then counts up each frame, so
        /// each of these flags stays true for its threshold number of frames.
        /// </summary>
        bool IsInvincible { get { return DamageCount < Constants.Dict["PLAYER_INVINCIBLE_TIME"]; } }
        bool IsStunning { get { return DamageCount < Constants.Dict["PLAYER_STUN_TIME"]; } }

        #endregion

        #region コンストラクタ

        public Player(Floor floor, Vector2 pos)
            : base(floor, pos, "player", true)
        {
            playerArm = Scene.Content.Load<Texture2D>(@"Action\Token\Player\shot\hero_shot_stay_arm1");
            snipeGuide = Scene.Content.Load<Texture2D>(@"Action\Token\Player\snipeGuide\snipeGuide");

            // Sub-ordering value for drawing; its effect depends on the base class.
            SubDepth = 0.5f;
        }
        #endregion
        #region 基本関数
        //・更新
        public override void Update()
        {
            // While dead, only the death countdown runs. Input is ignored, but the base update
            // still runs below.
            if (IsDead)
            {
                //死んでいたらDieCountが一定値になるまで更新せずDie後処理
                if (++DieCount == 90) { PostDie(); }
            }
            else
            {
                if (IsDead == false && Life == 0) { Die(); }
                // Normal control. It is skipped while stunned and during a floor change.
                if (!IsStunning && !IsChangingFloor)
                {
                    // Holding Lock keeps the current facing, so the player can back away while
                    // still aiming forward.
                    if (!Game.InputManager.Lock.Pressed)
                    {
                        if (!IsFacingRight && Game.InputManager.LeftStick.Value.X > 0) { Turn(true); }
                        else if (IsFacingRight && Game.InputManager.LeftStick.Value.X < 0) { Turn(false); }
                    }
                    // Sniping while standing on a plate plants the player: there is no walking and
                    // no dropping through the plate.
                    if (!(FollowingPlate != null && isAttacking == true && ShotType == ShotType.Snipe))
                    {
                        WalkProcess();
                        ThroughProcess();
                    }
                    JumpProcess();
                    AttackProcess();
                    SwitchMotion();
                }
                else if (IsStunning && FollowingPlate == null && CurrentDepth > 0)
                {
                    WalkProcess();
                    JumpProcess();
                }


                // Counting stops at the invincibility threshold, so DamageCount stays there until
                // the next hit. The semi-transparency that Damage set is cleared here.
                if (IsInvincible) { DamageCount++; }//無敵中ならDamageCount加算
                else { Alpha = 1; }//無敵終了したら表示を元に戻す
            }

            base.Update();//おしまい！

        }
        void WalkProcess()
        {
            // Releasing dash cancels any run-up at once.
            if (!Game.InputManager.Dash.Pressed) { RunningUpTimer = 0; }
            float depth = CurrentDepth;
            if (depth > 0) { WalkInWater(depth); }
            else { WalkOnGround(); }

            // A negative product means depth changed sign between frames, so the player crossed
            // the water surface. A depth of exactly 0 on either frame gives 0 and no transition.
            if (prevDepth * depth < 0)
            {
                if( depth > 0)
                {
                    // The looping water cue is kept in LoopSECues so it can be found and stopped
                    // when the player leaves the water.
                    LoopSECues.AddLast(Game.SoundManager.PlayAndGetSE("playerInWater"));
                    Game.SoundManager.PlaySE("gimmickWater");
                    Game.Effects.AddLast(new Effect.Effect(Game, null, this, true, "waterin", new Vector2(0f, 0f)));
                }
                else
                {
                    // The cue is taken out after the loop because the list cannot be changed while
                    // it is enumerated. Every matching cue is stopped, but only the last one found
                    // is removed.
                    Cue inwater = null;
                    foreach (Cue c in LoopSECues)
                    {
                        if (c.Name == "playerInWater")
                        {
                            c.Stop(AudioStopOptions.Immediate);
                            inwater = c;
                        }
                    }
                    if (inwater != null) LoopSECues.Remove(inwater);
                    Game.SoundManager.PlaySE("gimmickWater");
                    Game.Effects.AddLast(new Effect.Effect(Game, null, this, true, "waterout", new Vector2(0f, 70f)));
                }
            }
            prevDepth = depth;
        }
        void WalkOnGround()
        {
            // Being stopped, for example against a wall, drops the run-up.
            if (V.X == 0) { RunningUpTimer = 0; }
            // On a plate, speed is set relative to the plate. Airborne, only a minimum horizontal
            // speed is enforced.
            if (FollowingPlate != null)
            {
                if (Game.InputManager.LeftStick.Value.X > 0)//右入力
                {
                    // Walk speed rises linearly toward dash speed with the run-up. For instance,
                    // with walk 2, dash 6 and a run-up time of 30, a timer of 15 gives
                    // (6-2)*15/30+2 = 4.
                    RelativeV = (IsRunning == false)
                                ? (Constants.Dict["PLAYER_DASH"] - Constants.Dict["PLAYER_WALK"]) * RunningUpTimer / Constants.Dict["PLAYER_RUN_UP_TIME"] + Constants.Dict["PLAYER_WALK"]
                                : Constants.Dict["PLAYER_DASH"];
                    // Pressing right after a leftward run-up restarts the ramp from walk speed.
                    if (RunningUpTimer < 0) { RunningUpTimer = 0; }

                    if (Game.InputManager.Dash.Pressed && !IsRunning)
                    {
                        RunningUpTimer += 1;
                    }
                }
                else if (Game.InputManager.LeftStick.Value.X < 0)
                {
                    // Mirror of the right case. RunningUpTimer is negative here, so the first term
                    // is negative and the speed ranges from -WALK to -DASH.
                    RelativeV = (IsRunning == false)
                                ? (Constants.Dict["PLAYER_DASH"] - Constants.Dict["PLAYER_WALK"]) * RunningUpTimer / Constants.Dict["PLAYER_RUN_UP_TIME"] - Constants.Dict["PLAYER_WALK"]
                                : -Constants.Dict["PLAYER_DASH"];
                    if (RunningUpTimer > 0) { RunningUpTimer = 0; }

                    if (Game.InputManager.Dash.Pressed && !IsRunning)
                    {
                        RunningUpTimer -= 1;
                    }
                }
                else
                {
                    RelativeV = 0;
                    RunningUpTimer = 0;
                }
            }
            else
            {
                if (Game.InputManager.LeftStick.Value.X > 0)
                {
                    // In the air, the stick only raises speed to PLAYER_WALK_AIR in its direction.
                    // A faster existing speed, such as one from a jump or a knockback, is kept.
                    V = new Vector2(Math.Max(Constants.Dict["PLAYER_WALK_AIR"], V.X), V.Y);
                    if (RunningUpTimer < 0) { RunningUpTimer = 0; }
                }
                else if (Game.InputManager.LeftStick.Value.X < 0)
                {
                    V = new Vector2(Math.Min(-Constants.Dict["PLAYER_WALK_AIR"], V.X), V.Y);
                    if (RunningUpTimer > 0) { RunningUpTimer = 0; }
                }
                else
                {
                    RunningUpTimer = 0;
                }
            }


        }
        void WalkInWater(float depth)
        {
            if (FollowingPlate == null)
            {
                if (Game.InputManager.LeftStick.Value.Y != 0 || Game.InputManager.LeftStick.Value.X != 0)
                {
                    // Adds PLAYER_WATER_ACCEL in the stick's direction: the vector (accel, 0) is
                    // rotated by the stick angle.
                    V += RotVector(new Vector2(Constants.Dict["PLAYER_WATER_ACCEL"], 0), Math.Atan2(Game.InputManager.LeftStick.Value.Y, Game.InputManager.LeftStick.Value.X));
                }
                // Proportional drag. Each frame removes the same fraction of the velocity, which
                // caps swim speed.
                V -= Constants.Dict["PLAYER_WATER_DAMPING"] * V;

                // When the velocity would carry the player above the surface, the vertical speed
                // is cut to exactly -depth so the player stops at the surface. Pressing jump this
                // frame skips the cut and allows leaving the water.
                if (!Game.InputManager.Jump.Clicked && depth + V.Y < 0 && FollowingPlate == null)
                {
                    V = new Vector2(V.X, -depth);
                }
            }
            else
            {
                if (Game.InputManager.LeftStick.Value.X > 0)//右入力
                {
                    // On a plate underwater, speed builds up frame by frame instead of being set
                    // directly.
                    RelativeV += Constants.Dict["PLAYER_WATER_ACCEL"];
                }
                else if (Game.InputManager.LeftStick.Value.X < 0)
                {
                    RelativeV -= Constants.Dict["PLAYER_WATER_ACCEL"];
                }
                else
                {
                    RelativeV = 0;
                }

                if (Math.Abs(RelativeV) > Constants.Dict["PLAYER_WATER_WALK"])
                {
                    // Rescales to magnitude PLAYER_WATER_WALK while keeping the sign. For example,
                    // -7 with a cap of 5 becomes -5.
                    RelativeV *= Constants.Dict["PLAYER_WATER_WALK"] / Math.Abs(RelativeV);
                }

            }
        }
        void JumpProcess()
        {
            if (Game.InputManager.Jump.Clicked)
            {
                float depth = CurrentDepth;
                if (depth > 0)
                {
                    // Near the surface, a full jump lifts the player out of the water. Deeper
                    // down, each press adds PLAYER_WATER_JUMP to the current upward speed.
                    if (depth < Constants.Dict["PLAYER_JUMP"])
                    {
                        Jump(new Vector2(V.X, -Constants.Dict["PLAYER_JUMP"]));
                        JumpAccelTimer = 0;
                    }
                    else//水中ジャンプ
                    {
                        Jump(new Vector2(V.X, V.Y - Constants.Dict["PLAYER_WATER_JUMP"]));
                    }
                }
                else if (FollowingPlate != null ||  (Scene.ActDebugManager != null && Scene.ActDebugManager.InfiniteJump))
                {
                    Game.SoundManager.PlaySE("playerJump");

                    Jump(new Vector2(V.X, -Constants.Dict["PLAYER_JUMP"]));
                    JumpAccelTimer = 0;
                    // Keeps a full run intact across the jump, but a partial run-up starts over.
                    if (!IsRunning) { RunningUpTimer = 0; }
                }
            }
            if (FollowingPlate == null)
            {
                // Variable jump height: holding jump adds PLAYER_JUMP_ACCEL each frame for up to
                // PLAYER_JUMP_ACCEL_TIME frames. Releasing maxes out the timer, so the push cannot
                // resume until the next jump resets it.
                if (Game.InputManager.Jump.Pressed && JumpAccelTimer < Constants.Dict["PLAYER_JUMP_ACCEL_TIME"])
                {
                    V += new Vector2(0, -Constants.Dict["PLAYER_JUMP_ACCEL"]);
                    JumpAccelTimer += 1;
                }
                else { JumpAccelTimer = (int)Constants.Dict["PLAYER_JUMP_ACCEL_TIME"]; }
            }
        }
        void AttackProcess()
        {
            // The cooldown ticks every controllable frame, whether fire is held or not.
            AttackIntervalTimer -= 1;
            if (Game.InputManager.Weapon.Pressed)
            {
                // Sniping stops walking on a plate.
                if (ShotType == ShotType.Snipe) { RelativeV = 0; }
                isAttacking = true;
                armDirection = CalcArmDirection();
                // Called every frame the button is held. CreateDrop itself decides, from the
                // cooldown, whether a shot leaves this frame.
                CreateDrop(armDirection);
            }
            else
            {
                isAttacking = false;
                AttackRunUpTimer = 0;
            }

        }
        Vector2 CalcArmDirection()
        {
            Vector2 dir = Vector2.Zero;
            // Stick tilt at or below this length is treated as neutral.
            float deadAccuracy = 0.2f;
            if (Game.InputManager.LeftStick.Value.Length() > deadAccuracy)
            {
                dir = Game.InputManager.LeftStick.Value;
            }
            // A purely horizontal or neutral stick snaps to the facing direction, so the resulting
            // vector is never zero before Normalize.
            if (dir.Y == 0)
            {
                dir.X = IsFacingRight ? 1 : -1;
            }
            // With Lock held, the player cannot turn, so a backward horizontal component is
            // mirrored to keep the aim on the facing side.
            if (Game.InputManager.Lock.Pressed)
            {
                if (IsFacingRight && dir.X < 0)
                {
                    dir.X = dir.X * -1;
                }
                else if (!IsFacingRight && dir.X > 0)
                {
                    dir.X = dir.X * -1;
                }
            }

            dir.Normalize();
            return dir;
        }
        void CreateDrop(Vector2 dir)
        {
            float dropV = 0;
            int accelTime = 0;
            switch (ShotType)
            {
                case ShotType.Normal:
                    // Normal and Spread speed grows linearly from DROP_NORMAL_V_MIN to
                    // DROP_NORMAL_V_MAX with AttackRunUpTimer. Their acceleration times also scale
                    // with the same charge.
                    dropV = (Constants.Dict["DROP_NORMAL_V_MAX"] - Constants.Dict["DROP_NORMAL_V_MIN"]) * AttackRunUpTimer
                        / Constants.Dict["DROP_NORMAL_RUNUP_TIME"] + Constants.Dict["DROP_NORMAL_V_MIN"];
                    accelTime = (int)(Constants.Dict["DROP_NORMAL_ACCEL"] * AttackRunUpTimer / Constants.Dict["DROP_NORMAL_RUNUP_TIME"]);
                    break;
                case ShotType.Spread:
                    dropV = (Constants.Dict["DROP_NORMAL_V_MAX"] - Constants.Dict["DROP_NORMAL_V_MIN"]) * AttackRunUpTimer
                        / Constants.Dict["DROP_NORMAL_RUNUP_TIME"] + Constants.Dict["DROP_NORMAL_V_MIN"];
                    accelTime = (int)(Constants.Dict["DROP_SPREAD_ACCEL"] * AttackRunUpTimer / Constants.Dict["DROP_NORMAL_RUNUP_TIME"]);
                    break;
                case ShotType.Snipe:
                    dropV = Constants.Dict["DROP_SNIPE_V"];
                    accelTime = Convert.ToInt32(Constants.Dict["DROP_SNIPE_ACCEL"]);
                    break;
                case ShotType.Shower:
                    dropV = Constants.Dict["DROP_SHOWER_V"];
                    accelTime = Convert.ToInt32(Constants.Dict["DROP_SHOWER_ACCEL"]);
                    break;
                case ShotType.Grenade:
                    dropV = Constants.Dict["DROP_GRENADE_V"];
                    accelTime = Convert.ToInt32(Constants.Dict["DROP_GRENADE_ACCEL"]);
                    break;
            }
            // Charge keeps building on frames when the cooldown blocks firing.
            if (AttackRunUpTimer < Constants.Dict["DROP_NORMAL_RUNUP_TIME"]) { AttackRunUpTimer++; }
            if (AttackIntervalTimer != 0) { return; }
            // Muzzle offset from Pos, rotated with the aim. Facing left, the offset already points
            // left, so half a turn is taken off the angle. For example, facing right and aiming
            // straight up (angle -π/2) turns (55,-16) into (-16,-55).
            Vector2 startPos = IsFacingRight ? new Vector2(55, -16) : new Vector2(-55, -16);
            double rad = Math.Atan2(dir.Y, dir.X);
            if(!IsFacingRight) rad -= Math.PI;
            startPos = RotVector(startPos, rad);
            LinkedList<Vector2> dirs = new LinkedList<Vector2>();
            // Spread fires three pellets that do not include the centre aim. Every other type
            // starts with the aim itself.
            if (ShotType != ShotType.Spread) { dirs.AddLast(dir); }
            switch (ShotType)
            {
                case ShotType.Spread:
                    // Y grows downward, so on a horizontal aim the wide pellet tilts upward on
                    // either facing: a negative turn when facing right, a positive turn when
                    // facing left.
                    if (IsFacingRight)
                    {
                        dirs.AddLast(RotVector(dir, -1 * 0.75f * Math.PI / 4));
                    }
                    else
                    {
                        dirs.AddLast(RotVector(dir, 1 * 0.75f * Math.PI / 4));
                    }
                    dirs.AddLast(RotVector(dir, -1 * 0.25f * Math.PI / 4));
                    dirs.AddLast(RotVector(dir, 1 * 0.25f * Math.PI / 4));
                    break;
                case ShotType.Shower:
                    // Together with the centre aim, this makes a fan of nine pellets, at 0, ±π/16,
                    // ±π/8, ±3π/16 and ±π/4.
                    dirs.AddLast(RotVector(dir, 1 * 0.25f * Math.PI));
                    dirs.AddLast(RotVector(dir, -1 * 0.25f * Math.PI));
                    dirs.AddLast(RotVector(dir, 1 * 0.125f * Math.PI));
                    dirs.AddLast(RotVector(dir, -1 * 0.125f * Math.PI));
                    dirs.AddLast(RotVector(dir, 1 * 0.0625f * Math.PI));
                    dirs.AddLast(RotVector(dir, -1 * 0.0625f * Math.PI));
                    dirs.AddLast(RotVector(dir, 3 * 0.0625f * Math.PI));
                    dirs.AddLast(RotVector(dir, -3 * 0.0625f * Math.PI));
                    break;
            }
            switch (ShotType)
            {
                case ShotType.Normal:

                    Floor.DropFactory.CreateDrop(DropType.Normal, this.Pos + startPos, dropV * dir, accelTime, this);

                    Game.Effects.AddLast(new Effect.Effect(Game, null, this, false, "shibuki", startPos * 0.7f));

                    AttackIntervalTimer = (int)Constants.Dict["DROP_NORMAL_INTERVAL"];
                    break;
                case ShotType.Spread:

                    foreach (Vector2 v2 in dirs)
                    {
                        Floor.DropFactory.CreateDrop(DropType.Spread, this.Pos + startPos, dropV * v2, accelTime, this);
                    }

                    Game.Effects.AddLast(new Effect.Effect(Game, null, this, false, "shibuki4", startPos * 0.7f));

                    AttackIntervalTimer = (int)Constants.Dict["DROP_SPREAD_INTERVAL"];
                    break;
                case ShotType.Snipe:
                    Game.SoundManager.PlaySE("shotSnipe");
                    Floor.DropFactory.CreateDrop(DropType.Snipe, this.Pos + startPos, dropV * dir, accelTime, this);

                    Game.Effects.AddLast(new Effect.Effect(Game, null, this, false, "snipeshock", startPos, (float)Math.Atan2(dir.Y, dir.X)));

                    AttackIntervalTimer = (int)Constants.Dict["DROP_SNIPE_INTERVAL"];
                    break;
                case ShotType.Shower:
                    Game.SoundManager.PlaySE("shotShower");
                    foreach (Vector2 v2 in dirs)
                    {
                        // Shower pellets start nearer the body and carry the player's horizontal
                        // speed.
                        Floor.DropFactory.CreateDrop(DropType.Shower, this.Pos + startPos * 0.7f, dropV * v2 + new Vector2(V.X, 0), accelTime, this);
                    }

                    Game.Effects.AddLast(new Effect.Effect(Game, null, this, false, "shibuki9", startPos * 0.7f));

                    AttackIntervalTimer = (int)Constants.Dict["DROP_SHOWER_INTERVAL"];
                    break;
                case ShotType.Grenade:
                    Game.SoundManager.PlaySE("shotGrenadeShot");
                    Floor.DropFactory.CreateDrop(DropType.Grenade, this.Pos + startPos, dropV * dir, accelTime, this);

                    Game.Effects.AddLast(new Effect.Effect(Game, null, this, false, "grenadeshock", startPos, (float)Math.Atan2(dir.Y, dir.X)));

                    // Grenade recoil pushes the player opposite the aim. Resetting DamageCount
                    // also starts the stun and invincibility windows, with no damage and no change
                    // to Alpha.
                    GrenadeKnockBack(dir);
                    DamageCount = 0;
                    AttackIntervalTimer = (int)Constants.Dict["DROP_GRENADE_INTERVAL"];
                    break;
            }
        }
        Vector2 RotVector(Vector2 vec, double theta)
        {
            // Standard 2D rotation by theta radians.
            return new Vector2((float)(vec.X * Math.Cos(theta) - vec.Y * Math.Sin(theta)),
                               (float)(vec.X * Math.Sin(theta) + vec.Y * Math.Cos(theta)));
        }
        void ThroughProcess()
        {
            //床のすり抜け
            if (Game.InputManager.LeftStick.DownClicked && FollowingPlate != null && FollowingPlate.IsThroughPlate)
            {
                Game.SoundManager.PlaySE("playerLand");
                // Drops through the plate with its velocity, then moves 2 units downward.
                Jump(FollowingPlate.V);
                this.Pos += new Vector2(0, 2f);
            }
        }
        void SwitchMotion()
        {
            // AttackRunUpTimer is 0 only when fire is not held, so this picks between the plain
            // and the "shot_" sets of motions. The order of checks is: on a plate, then in water,
            // then falling or rising in the air.
            if (AttackRunUpTimer == 0)
            {
                if (FollowingPlate != null)
                {
                    if (RelativeV == 0) { Sprite.StrongAddMotionQueue("stay", -1); }
                    else { Sprite.StrongAddMotionQueue("walk", -1); }
                }
                else if (CurrentDepth > 0) { Sprite.StrongAddMotionQueue("swim", -1); }
                else if (V.Y >= 0) { Sprite.StrongAddMotionQueue("fall", -1); }
                else { Sprite.StrongAddMotionQueue("jump", -1); }
            }
            else
            {
                if (FollowingPlate != null)
                {
                    if (RelativeV == 0) { Sprite.StrongAddMotionQueue("shot_stay", -1); }
                    else { Sprite.StrongAddMotionQueue("shot_walk", -1); }
                }
                else if (CurrentDepth > 0) { Sprite.StrongAddMotionQueue("shot_swim", -1); }
                else if (V.Y > 0) { Sprite.StrongAddMotionQueue("shot_fall", -1); }
                else { Sprite.StrongAddMotionQueue("shot_jump", -1); }
            }
        }
        protected override void Fall()
        {
            if (CurrentDepth > 0)
            {
                // Water gravity applies only when free-swimming. On a plate underwater, no gravity
                // is added.
                if (FollowingPlate == null) { V = new Vector2(V.X, V.Y + Constants.Dict["PLAYER_WATER_GRAVITY"]); }
            }
            else { base.Fall(); }
        }
        #endregion
        #region 各状況関数
        //・フロアの出入り
        public void EnterFloor(Floor floor, Trigger trigger)
        {
            IsChangingFloor = false;
            IsFlying = false;
            this.Floor = floor;

            Sprite.EnableSprite("BODY");
            Sprite.EnableSprite("ARM");

            Jump(Vector2.Zero);
            // The trigger's direction decides which edge of the collision box is placed on it.
            // Rect offsets are subtracted from the trigger point to get Pos.
            if (trigger.Vec.X == 0)
            {
                if (trigger.Vec.Y > 0) { Pos = new Vector2(trigger.Start.X - Rect.Left, trigger.Start.Y + trigger.Length - Rect.Bottom); }
                else { Pos = new Vector2(trigger.Start.X - Rect.Right, trigger.Start.Y - Rect.Bottom); ; }
            }
            else if (trigger.Vec.Y == 0)
            {
                if (trigger.Vec.X > 0)
                {
                    // Entering through an upward trigger centres the player on it and gives an
                    // upward pop of -8.
                    Pos = new Vector2((trigger.End + trigger.Start).X / 2 - Rect.Center.X,
                                      trigger.Start.Y - Rect.Bottom);
                    Jump(new Vector2(0, -8));
                }
                else { Pos = new Vector2((trigger.End + trigger.Start).X / 2 - Rect.Center.X, trigger.Start.Y - Rect.Top); }
            }
        }
        public void EnterFloor(Floor floor, Vector2 pos)
        {
            // Respawn path: it revives the player and restores full life, Normal shot, cleared
            // invincibility and zeroed timers.
            IsFlying = false;
            this.Floor = floor;
            Jump(Vector2.Zero);
            Pos = pos;
            Revive();
            Life = (int)Constants.Dict["PLAYER_LIFE_MAX"];

            Sprite.EnableSprite("BODY");
            Sprite.EnableSprite("ARM");

            ShotType = ShotType.Normal;
            DamageCount = 60000;
            AttackRunUpTimer = 0;
            AttackIntervalTimer = 0;
            JumpAccelTimer = 0;
        }
        public void PreChangeFloor()
        {
            // Update stops reading input until the trigger overload of EnterFloor clears
            // IsChangingFloor.
            IsFlying = true;
            IsChangingFloor = true;
        }
        //・接触処理
        public void TouchSomething(Token opposite, Shape shape, Shape oppShape)
        {
            if (opposite is Enemy.Enemy)
            {
                if (IsInvincible == false)
                {
                    // The push points away from the enemy. A player to the enemy's right is pushed
                    // right and turns to face left, toward the enemy.
                    KnockBack((shape.Pos - oppShape.Pos).X > 0);
                }
                // Damage repeats the invincibility check, so hitting an invincible player does
                // nothing.
                Damage();
            }
        }
        public void StepEnemy(Enemy.Enemy opposite, Shape shape, Shape oppShape)
        {
            // A bounce needs a steppable shape and downward motion relative to the enemy. The
            // bounce is 1.4 times a normal jump, and 70% of the hold-boost frames are marked as
            // used.
            if (oppShape.CollisionStep && (V - opposite.V).Y > 0)
            {
                V = new Vector2(V.X, -Constants.Dict["PLAYER_JUMP"] * 1.4f);
                JumpAccelTimer = (int)(Constants.Dict["PLAYER_JUMP_ACCEL_TIME"] * 0.7f);
            }

            Game.Effects.AddLast(new Effect.Effect(Game, null, this, false, "stamp", new Vector2(0f, 40f)));
        }
        public void TouchAcid(Water water)
        {
            V = Vector2.Zero;
            IsFlying = true;
            if (!IsDead)
            {
                Game.SoundManager.PlaySE("playerAcid");
            }
            // AddLife(-Life) brings Life to 0 and calls Die, so this loop body runs at most once.
            while (Life > 0)
            {
                AddLife(-Life);
                Damage();
            }

            Game.Effects.AddLast(new Effect.Effect(Game, null, this, true, "playeracid", new Vector2(0f, 40f)));
        }
        //・ノックバックとかダメージ
        void KnockBack(bool dirRight)
        {
            // Faces toward the source of the hit.
            Turn(!dirRight);
            int sign = (dirRight) ? 1 : -1;
            if (FollowingPlate == null)
            {
                V = new Vector2(sign * 3, 0);
            }
            else
            {
                RelativeV = 0;
            }
        }
        void GrenadeKnockBack(Vector2 dir)
        {
            if (FollowingPlate == null)
            {
                V = -dir * 3;
            }
            else { RelativeV = 0; }
        }

        void Damage()
        {
            // While invincible, hits are ignored. Otherwise a hit removes one life, restarts
            // DamageCount and makes the player semi-transparent until invincibility ends.
            if (IsInvincible == true) { return; }
            Game.SoundManager.PlaySE("playerDamage");

            AddLife(-1);
            Sprite.StrongAddMotionQueue("damage", -1);
            DamageCount = 0;
            Alpha = 0.5f;

            Game.Effects.AddLast(new Effect.Effect(Game, null, this, true, "playerdamage", new Vector2(0f, 0f)));
        }
        protected override void Die()
        {
            base.Die();
            Game.SoundManager.PlaySE("playerDie");

            Game.Effects.AddLast(new Effect.Effect(Game, null, this, false, "thiun", new Vector2(0f, 0f)));
            // Freezes and hides the player, then restarts the countdown that Update uses to call
            // PostDie.
            Jump(Vector2.Zero);
            V = Vector2.Zero;
            IsFlying = true;

            Sprite.DisableSprite("BODY");
            Sprite.DisableSprite("ARM");

            DieCount = 0;
        }
        void PostDie()
        {
            // With stock left, the player spends one and restarts at the scene's restart floor. At
            // 0 the game is over.
            if (PlayerNum > 0)
            {
                PlayerNum -= 1;
                Floor.ChangeFloor(Scene.RestartFloorName, "");
                //フロア開始位置へ戻る
            }
            else
            { Scene.GameOver(); }
        }
        public void FallIntoHole()
        {
            Game.SoundManager.PlaySE("playerFall");
            Die();
        }
        #endregion
        #region 追加処理
        public void AddLife(int add)
        {
            Life += add;
            // Life is clamped at 0, so any loss that reaches or passes zero ends in Die.
            if (Life == 0)
            {
                Die();
            }

            // The HUD effect's x position is 162 when the affected point is the third one (gaining
            // up to 3, or losing down to 2). Otherwise it is 132.
            if (add >= 1)
                Game.Effects.AddLast(new Effect.Effect(Game, "lifeadd", new Vector2(Life == 3 ? 162 : 132, 32)));
            if (add <= -1)
                Game.Effects.AddLast(new Effect.Effect(Game, "lifedown", new Vector2(Life == 2 ? 162 : 132, 32)));
        }
        public void AddCoin(int add)
        {
            CoinNum += add;
            Game.Effects.AddLast(new Effect.Effect(Game, "crystaladd", new Vector2(52, 48)));
        }
        public void AddPlayerNum(int add)
        {
            PlayerNum += add;

        }
        #endregion
        #region 障害物着地関数のオーバーライド
        public override void Land(Plate plate, float t1, float t2)
        {
            // The landing sound and dust play only above water.
            if (CurrentDepth <= 0)
            {
                Game.SoundManager.PlaySE("playerLand");

                Game.Effects.AddLast(new Effect.Effect(Game, null, this, false, "stamp", new Vector2(0, 40)));
            }

            plate.OnRiddenByPlayer();

            plate.OnRiddenByPlayer();//二回呼ぶことで砂時計プレートの速度を2にする

            base.Land(plate, t1, t2);
        }
        #endregion
        #region 描画関数
        public override void Draw(SpriteBatch spriteBatch)
        {
            base.Draw(spriteBatch);
            // The arm and the snipe guide are drawn in a separate batch after the body, only while
            // fire is held and the player is alive.
            if (isAttacking && !IsDead)
            {
                SpriteEffects effect;
                Vector2 centerPos;
                if (IsFacingRight)
                {
                    effect = SpriteEffects.None;
                    centerPos = new Vector2(114, 115);
                }
                else
                {
                    effect = SpriteEffects.FlipHorizontally;
                    centerPos = new Vector2(114, 104);
                }
                spriteBatch.Begin();
                // The arm is rotated to the aim angle around a pivot that differs with facing,
                // because the flipped texture is not symmetric. The flipped arm already points
                // left, so facing left it turns by the aim angle less a half turn.
                spriteBatch.Draw(playerArm, Pos - this.Floor.Camera.DrawBase, null, Color.White,
                          (float)Math.Atan2(armDirection.Y, armDirection.X) - (IsFacingRight ? 0 : (float)Math.PI),
                          centerPos,
                          1.0f, effect, 0.0f);
                if (ShotType == ShotType.Snipe)
                {
                    // Spacing of the guide dots. 1000/30 is about 33.3, so the loop draws 34 dots,
                    // at 15, 45 and so on up to 1005 units from the muzzle.
                    float spaceSa = 30f;
                    float theta = (float)Math.Atan2(armDirection.Y, armDirection.X);
                    centerPos = new Vector2(10, 10);
                    // The same muzzle offset and rotation as CreateDrop, so the guide starts where
                    // the snipe shot spawns.
                    Vector2 startpos = IsFacingRight ? new Vector2(55, -16) : new Vector2(-55, -16);
                    if (!IsFacingRight) theta -= (float)Math.PI;
                    startpos = RotVector(startpos, theta);
                    for (int i = 0; i < 1000 / spaceSa; i++)
                    {
                        spriteBatch.Draw(snipeGuide, 
                            Pos + startpos - this.Floor.Camera.DrawBase + armDirection * spaceSa * (i + 0.5f),
                            null, Color.White * 0.3f, theta, centerPos,
                            1.0f, effect, 0.0f);

                    }
                }
                spriteBatch.End();
            }
        }
        #endregion
    }
}

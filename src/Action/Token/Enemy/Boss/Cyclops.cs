/*
 * Runs a boss enemy as a frame-driven state machine. Assigning State resets the shared Count frame
 * counter and starts that phase's motion, speed, sound and spawned objects. Update then sends each
 * frame to a per-state routine, which counts frames and assigns the next state. Until the player
 * comes within 600 units the boss only waits; after that, the public callbacks HandStepped,
 * HandEnd and LaserEnd change state only while the matching phase is still running. Drop hits
 * build up toward a forced Groan2 charge, Push turns it back to Stay, and after death DyingUpdate
 * sways and fades it before clearing the stage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using MissionToDepths.Action.Token.Drop;
using MissionToDepths.Action.Token.Draw;
using MissionToDepths.Effect;


namespace MissionToDepths.Action.Token.Enemy.Boss
{
    class Cyclops : Boss
    {
        /// <summary>
        /// Backing field for State; assign through State so the counter reset and phase setup run.
        /// </summary>
        CyclopsState mState;
        LifeState mLifeState;
        /// <summary>
        /// Frames since the last State assignment, reset by the State setter and by Die; every
        /// update routine measures its timings against it.
        /// </summary>
        int Count;
        /// <summary>
        /// Drop damage summed across all states since the eye last closed; TouchedByDrop resets it
        /// when it reaches the configured threshold.
        /// </summary>
        int SeqDamage;
        /// <summary>
        /// Set to 1 when accumulated damage closes the eye; the code here only tests it in order to
        /// clear it back to 0 late in a charge or on Push.
        /// </summary>
        int EyeCount;
        /// <summary>
        /// Previous random pick in StayUpdate, kept so the same action is not drawn twice in a row;
        /// it starts at 0, so the first draw can never be Tackle.
        /// </summary>
        int lastnum;
        public LifeState LifeState
        {
            get { return mLifeState; }
            set { mLifeState = value; }
        }
        /// <summary>
        /// The setter runs its side effects even when the new value equals the current one, so
        /// reassigning a state restarts that phase from frame 0.
        /// </summary>
        public CyclopsState State
        {
            get
            {
                return mState;
            }
            set
            {
                Count = 0;
                mState = value;
                switch (State)
                {
                    case CyclopsState.Stay:
                        // Horizontal speed is only changed while standing on a plate; in the air
                        // the existing motion is left alone.
                        if (FollowingPlate != null) RelativeV = 0.0f;
                        Sprite.StrongAddMotionQueue("stay", -1);
                        Sprite.EnableSprite("ARM1");
                        Sprite.EnableShape("EYE");
                        break;
                    case CyclopsState.Walk:
                        // Walks at 3.5 units per frame in the facing direction, with the sign
                        // taken from IsFacingRight.
                        if (FollowingPlate != null) RelativeV = IsFacingRight ? 3.5f : -3.5f;
                        Sprite.StrongAddMotionQueue("walk", -1);
                        Sprite.EnableSprite("ARM1");
                        break;
                    case CyclopsState.Tackle:
                        if (FollowingPlate != null) RelativeV = 0.0f;
                        // The wind-up motion plays once; Hasty uses its own variant to match the
                        // shorter 60-frame wind-up in TackleUpdate.
                        if (LifeState == LifeState.Hasty) Sprite.StrongAddMotionQueue("hastypretackle", 1);
                        else Sprite.StrongAddMotionQueue("pretackle", 1);
                        Sprite.EnableSprite("ARM1");
                        break;
                    case CyclopsState.Attack:
                        if (FollowingPlate != null) RelativeV = 0.0f;
                        Sprite.StrongAddMotionQueue("stay", -1);
                        // The arm sprite is hidden while a separate CyclopsHand object is on the
                        // floor; Stay, Walk, Tackle and Groan2 show it again.
                        Sprite.DisableSprite("ARM1");
                        Vector2 handPos = Pos;
                        handPos.Y += 220.0f;
                        Floor.Enemies.AddLast(new CyclopsHand(Floor, handPos, this, IsFacingRight));
                        break;
                    case CyclopsState.Groan:
                        Game.SoundManager.PlaySE("enemyCyclopsGroan");
                        if (FollowingPlate != null) RelativeV = 0.0f;
                        break;
                    case CyclopsState.Groan2:
                        Game.SoundManager.PlaySE("enemyCyclopsGroan");
                        if (FollowingPlate != null) RelativeV = 0.0f;
                        Sprite.EnableSprite("ARM1");
                        break;
                    case CyclopsState.Luminous:
                        if (FollowingPlate != null) RelativeV = 0.0f;
                        // Turns to face the player first if needed, because the glow effect and
                        // the laser spawned next are placed on the facing side.
                        if ((RelativeVec.X > 0 && !IsFacingRight) || (RelativeVec.X < 0 && IsFacingRight)) Turn(!IsFacingRight);
                        Sprite.StrongAddMotionQueue("stay", -1);
                        Game.SoundManager.PlaySE("enemyCyclopsLuminous");
                        Game.Effects.AddLast(new Effect.Effect(Game, null, this, false, "cyclopslaser", new Vector2(IsFacingRight ? 130 : -130, -13.0f)));
                        break;
                    case CyclopsState.Laser:
                        // Builds the beam from one base segment 130 ahead and 10 up, then seven
                        // more spaced 200 apart starting 250 beyond the base. Facing right at X =
                        // 1000, the base is at 1130 and the others at 1380, 1580 and so on up to
                        // 2580.
                        Vector2 fPos = Pos;
                        fPos.X += IsFacingRight ? 130 : -130;
                        fPos.Y -= 10.0f;
                        Floor.Enemies.AddLast(new CyclopsLaser(Floor, fPos, this, IsFacingRight, true));
                        fPos.X += IsFacingRight ? 250 : -250;
                        for (int i = 0; i < 7; i++) {
                            Floor.Enemies.AddLast(new CyclopsLaser(Floor, fPos, this, IsFacingRight, false));
                            fPos.X += IsFacingRight ? 200 : -200;
                        }
                        break;
                }
            }
        }
        public Vector2 RelativeVec
        {
            get { return mRelativeVec; }
            set { mRelativeVec = value; }
        }
        Vector2 mRelativeVec = new Vector2(0.0f);
        /// <summary>
        /// The properties must contain IsFacingRight and TriggerID, or the dictionary lookup
        /// throws. The eye hit shape stays disabled until the encounter begins in Update.
        /// </summary>
        public Cyclops(Floor floor, Vector2 pos, Dictionary<string, string> properties)
            : base(floor, pos, "cyclops", properties["IsFacingRight"] == "true", properties["TriggerID"], Convert.ToInt32(Constants.Dict["ENEMY_CYCLOPS_MAXLIFE"]))
        {
            Sprite.StrongAddMotionQueue("stay", -1);
            Floor.Camera.SetBossMode();
            Sprite.DisableShape("EYE");
        }
        public override void Update()
        {
            // base.Update runs first so IsDead already reflects this frame before choosing between
            // dying and normal behaviour.
            base.Update();
            if (IsDead)
            {
                DyingUpdate();
                return;
            }
            // Refreshed every frame before any state routine, so all of them work from the current
            // player offset. Negative Y means the player is higher on screen.
            RelativeVec = Floor.Player.Pos - Pos;
            // Pre-fight idle: once the straight-line distance drops below 600, the flag clears, so
            // the BOSS event is queued only once and the eye becomes hittable.
            if (BeforeIvent)
            {
                if (RelativeVec.Length() < 600)
                {
                    BeforeIvent = false;
                    Game.EventManager.SetQueue("BOSS");
                    Sprite.EnableShape("EYE");
                }
                RelativeV = 0.0f;
                return;
            }
            // Laser has no per-frame exit; it waits for LaserEnd or Push to change state.
            switch (State)
            {
                case CyclopsState.Stay:
                    StayUpdate();
                    break;
                case CyclopsState.Walk:
                    WalkUpdate();
                    break;
                case CyclopsState.Tackle:
                    TackleUpdate();
                    break;
                case CyclopsState.Attack:
                    AttackUpdate();
                    break;
                case CyclopsState.Groan:
                    GroanUpdate();
                    break;
                case CyclopsState.Groan2:
                    Groan2Update();
                    break;
                case CyclopsState.Luminous:
                    LuminousUpdate();
                    break;
                case CyclopsState.Laser:
                    LaserUpdate();
                    break;
            }
        }

        private void StayUpdate()
        {
            //プレイヤーとの位置関係からプレイヤーがいれば向きを変える
            if (IsFacingRight && RelativeVec.X < -300 && State == CyclopsState.Stay) Turn(!IsFacingRight);
            if (!IsFacingRight && RelativeVec.X > 300 && State == CyclopsState.Stay) Turn(!IsFacingRight);
            //HPによって、LifeStateを変える
            if (Life > MaxLife * 0.4 && Life < MaxLife * 0.75) LifeState = LifeState.Normal;
            else if (Life < MaxLife * 0.4) LifeState = LifeState.Hasty;

            int waitTime = 10;
            switch (LifeState)
            {
                case LifeState.Calm:
                    waitTime = 70;
                    break;
                case LifeState.Normal:
                    waitTime = 70;
                    break;
                case LifeState.Hasty:
                    waitTime = Convert.ToInt32(Constants.Dict["ENEMY_CYCLOPS_STAYWAITTIME"]);
                    break;
            }
            // A player more than 130 units above shortens any wait to 30 frames, overriding the
            // life-based value.
            if (RelativeVec.Y < -130) waitTime = 30;
            // The post-increment compares the old count, so the decision happens on the frame
            // after Count reaches waitTime.
            if (Count++ >= waitTime)
            {
                // A player far above always gets the ground strike. This path does not update
                // lastnum, so it does not affect the no-repeat draw.
                if (RelativeVec.Y < -250)
                {
                    State = CyclopsState.Attack;
                    return;
                }
                Random rand = new Random();
                int num;
                // Rerolls until the pick differs from lastnum. Hasty draws only 0 to 2, so Walk is
                // never chosen at low life.
                do
                {
                    num = rand.Next(LifeState == LifeState.Hasty ? 3 : 4); //num = 0...タックル, 1...地面を叩く, 2...目が光る
                }while (lastnum == num);
                switch (num)
                {
                    case 0:
                        State = CyclopsState.Tackle;
                        break;
                    case 1:
                        State = CyclopsState.Attack;
                        break;
                    case 2:
                        State = CyclopsState.Luminous;
                        break;
                    case 3:
                        State = CyclopsState.Walk;
                        break;
                }
                lastnum = num;
            }
        }
        private void WalkUpdate()
        {
            // A step lands when Count reaches 54 and at frame 108. At frame 108 the boss picks
            // Attack if the player is more than 130 above, otherwise Tackle, and that step's sound
            // and effect still play after the switch.
            if (Count++ == 108)
            {
                if (RelativeVec.Y < -130) State = CyclopsState.Attack;
                if (RelativeVec.Y >= -130) State = CyclopsState.Tackle;
                Game.SoundManager.PlaySE("enemyCyclopsWalk");
                Game.Effects.AddLast(new Effect.Effect(Game, null, this, false, "stampbig2", new Vector2(IsFacingRight ? 210 : -210, 214.0f)));
            }else if (Count % 108 == 54) {
                Game.SoundManager.PlaySE("enemyCyclopsWalk");
                Game.Effects.AddLast(new Effect.Effect(Game, null, this, false, "stampbig2", new Vector2( IsFacingRight ? 130 : -130, 214.0f)));
            }
        }
        private void TackleUpdate()
        {
            // Normal tackle: wind-up to frame 90, then a charge at the configured speed. Steps
            // fall at frames 120 and 180 (offset 130) and 150 and 210 (offset 210), and Stay comes
            // at frame 210. Hasty moves each of these 30 frames earlier.
            int preTime = LifeState == LifeState.Hasty ? 60 : 90;
            int postTime = 120;
            float velocity;
            if (Count++ == preTime)
            {
                Sprite.StrongAddMotionQueue("tackle", -1);
                velocity = Constants.Dict["ENEMY_CYCLOPS_TACKLEVELOCITY"];
                if (FollowingPlate != null) RelativeV =IsFacingRight ? velocity : -velocity;

            }
            // EyeCount is cleared 60 frames before the charge ends.
            if (Count == preTime + postTime - 60 && EyeCount == 1) EyeCount = 0;
            if ((Count-preTime)%60 == 30 && Count > preTime) {
                Game.SoundManager.PlaySE("enemyCyclopsWalk");
                Game.Effects.AddLast(new Effect.Effect(Game, null, this, false, "stampbig2", new Vector2(IsFacingRight ? 130 : -130, 214.0f)));
            }
            if ((Count - preTime) % 60 == 0 && Count > preTime)
            {
                Game.SoundManager.PlaySE("enemyCyclopsWalk");
                Game.Effects.AddLast(new Effect.Effect(Game, null, this, false, "stampbig2", new Vector2(IsFacingRight ? 210 : -210, 214.0f)));
            }            
            if (Count == preTime + postTime)
            {
                State = CyclopsState.Stay;
            }
        }
        private void AttackUpdate()
        {
            // After 60 frames a second hand is spawned only when Hasty or the player is still far
            // above; otherwise the state waits for HandStepped or HandEnd.
            if (Count++ == 60)
            {
                if (LifeState == LifeState.Hasty || RelativeVec.Y < -250)
                {
                    Vector2 handPos = Pos;
                    handPos.Y += 240.0f;
                    Floor.Enemies.AddLast(new CyclopsHand(Floor, handPos, this, IsFacingRight));
                }
            }
        }
        private void GroanUpdate()
        {
            // The speed is the derivative of 12·sin(π/10·Count), so the boss rocks about 12 units
            // either way with a 20-frame period until the configured groan time, then charges.
            float velocity = 12.0f;
            float frequency = (float)Math.PI / 10;
            RelativeV = frequency * velocity * (float)Math.Cos(frequency * Count);
            if (Count++ == Convert.ToInt32(Constants.Dict["ENEMY_CYCLOPS_GROANTIME"])) State = CyclopsState.Tackle;
        }
        private void Groan2Update()
        {
            // The check runs before the increment, so the wind-up motion starts on the second
            // frame of Groan2.
            if (Count == 1) Sprite.StrongAddMotionQueue("pretackle", 1);
            int preTime = 90;
            int postTime = 180;
            float velocity;
            if (Count++ == preTime)
            {
                Sprite.StrongAddMotionQueue("tackle", -1);
                velocity = Constants.Dict["ENEMY_CYCLOPS_TACKLEVELOCITY"];
                if (FollowingPlate != null) RelativeV = IsFacingRight ? velocity : -velocity;
            }
            // The same rocking as Groan covers the 90-frame wind-up. The charge then lasts 180
            // frames with the tackle's footstep rhythm, and Stay comes at frame 270.
            if (Count < preTime) {
                float velocities = 12.0f;
                float frequency = (float)(Math.PI / 10.0f);
                RelativeV = frequency * velocities * (float)Math.Cos(frequency * Count);
            }

            if (Count == preTime + postTime - 60 && EyeCount == 1) EyeCount = 0;
            if ((Count - preTime) % 60 == 30 && Count > preTime)
            {
                Game.SoundManager.PlaySE("enemyCyclopsWalk");
                Game.Effects.AddLast(new Effect.Effect(Game, null, this, false, "stampbig2", new Vector2(IsFacingRight ? 130 : -130, 214.0f)));
            }
            if ((Count - preTime) % 60 == 0 && Count > preTime)
            {
                Game.SoundManager.PlaySE("enemyCyclopsWalk");
                Game.Effects.AddLast(new Effect.Effect(Game, null, this, false, "stampbig2", new Vector2(IsFacingRight ? 210 : -210, 214.0f)));
            }

            if (Count == preTime + postTime)
            {
                State = CyclopsState.Stay;
            }
        }
        private void LuminousUpdate()
        {
            // Glows for the configured laser wait when Hasty, or 20 frames longer otherwise, then
            // fires.
            if (Count++ == (LifeState == LifeState.Hasty ? Convert.ToInt32(Constants.Dict["ENEMY_CYCLOPS_LASERWAITTIME"]) : Convert.ToInt32(Constants.Dict["ENEMY_CYCLOPS_LASERWAITTIME"]) + 20)) State = CyclopsState.Laser;
        }
        private void LaserUpdate()
        {
        }

        private void DyingUpdate()
        {
            // The boss sways with amplitude 20 over a 30-frame period while Alpha falls linearly
            // to 0 over 240 frames. StageClearCount then plays the clear sound at 30 and, once
            // past 300, removes the boss and clears the scene.
            float frequency = (float)Math.PI / 15;
            float amplitude = 20.0f;
            RelativeV = frequency * amplitude * (float)Math.Cos(frequency * Count);
            if (Alpha > 0)
            {
                Alpha = Math.Max(0, 1.0f - Count/240f);
            }
            else
            {
                if (StageClearCount == 30) Game.SoundManager.PlaySE("actStageClear");
                if (StageClearCount > 300) {
                    Remove();
                    Scene.Clear("stage1_adv_out");
                }
                StageClearCount++;
            }
            Count++;
        }
        /// <summary>
        /// Only acts during Attack, so a late call after the boss has moved on is ignored.
        /// </summary>
        public void HandStepped()
        {
            if (IsDead) return;
            if (State != CyclopsState.Attack) return;
            State = CyclopsState.Groan;
        }
        public void HandEnd()
        {
            if (IsDead) return;
            if (State != CyclopsState.Attack) return;
            State = CyclopsState.Stay;
        }
        /// <summary>
        /// Every laser segment calls this as it fades; only the first call while still in Laser
        /// returns the boss to Stay, and later calls do nothing.
        /// </summary>
        public void LaserEnd()
        {
            if (IsDead) return;
            if (State != CyclopsState.Laser) return;
            State = CyclopsState.Stay;
        }
        /// <summary>
        /// Each hit tints the eye. With a threshold of 30 and drops of power 10, the third hit
        /// closes the eye, resets the sum and forces Groan2, interrupting whatever state was
        /// running.
        /// </summary>
        public override void TouchedByDrop(Drop.Drop drop, Draw.Shape shape)
        {
            base.TouchedByDrop(drop, shape);
            Damage(drop.Power);
            Sprite.SetColor("EYE", Color.DarkOrange);
            SeqDamage += drop.Power;
            if (SeqDamage >= Convert.ToInt32(Constants.Dict["ENEMY_CYCLOPS_SEQUENTIALDAMAGE"]))
            {
                EyeCount = 1;
                SeqDamage = 0;
                Sprite.StrongAddMotionQueue("closeEye", 1);
                Sprite.DisableShape("EYE");
                State = CyclopsState.Groan2;
            }
        }
        public override void SteppedByPlayer(Shape shape)
        {
            base.SteppedByPlayer(shape);
            Game.SoundManager.PlaySE("enemyDoggyDie");
        }
        /// <summary>
        /// Being pushed turns the boss and resets it to Stay, except while groaning or during
        /// Groan2's first 90 frames, so the rocking wind-up cannot be cancelled.
        /// </summary>
        public override void Push(Vector2 vec, Plate plate)
        {
            base.Push(vec, plate);
            if (!IsDead)
            {
                if (State != CyclopsState.Groan && (State != CyclopsState.Groan2 || Count > 90 ))
                {
                    Turn(!IsFacingRight);
                    if (EyeCount == 1) EyeCount = 0;
                    Game.SoundManager.PlaySE("enemyCyclopsWalk");
                    State = CyclopsState.Stay;
                }
            }
        }
        /// <summary>
        /// Count is reset so DyingUpdate's fade starts from full opacity.
        /// </summary>
        protected override void Die()
        {
            base.Die();
            Game.SoundManager.PlaySE("enemyCyclopsGroan");
            Game.Effects.AddLast(new Effect.Effect(Game, null, this, true, "bossyarare", new Vector2(0.0f,100.0f)));
            Game.SoundManager.StopBGM();
            Count = 0;
        }
    }
}

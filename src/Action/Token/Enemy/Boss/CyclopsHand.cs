/*
 * An enemy hand thrown by a Cyclops, run as a three-state machine whose frame counter restarts on
 * each state change. In Shake it sways sideways and aims at the player. After a delay chosen by
 * the owner's LifeState, it fixes a direction toward the player and switches to Launched, with
 * speed scaled by that same LifeState. A launched hand is removed, with Owner.HandEnd, once it has
 * flown 60 frames and is off-screen. It drops into Stepped if the owner groans while RelativeVec.Y
 * is above -250. Stepped fades it out and removes it. A player stomp kills it and calls
 * Owner.HandStepped. It also removes itself whenever the owner is dead.
 */
using System;
using Microsoft.Xna.Framework;
using MissionToDepths.Scene;
using MissionToDepths.Action.Token.Draw;
using Microsoft.Xna.Framework.Graphics;
using MissionToDepths.Action.Token.Enemy.Boss;
using MissionToDepths.Action.Token;

namespace MissionToDepths.Action.Token.Enemy.Boss
{
    class CyclopsHand : Enemy
    {
        /// <summary>
        /// Read for IsDead, State, LifeState and RelativeVec, and notified through HandEnd and
        /// HandStepped.
        /// </summary>
        private Cyclops Owner;

        private CyclopsHandState mState;
        /// <summary>
        /// Unit direction toward the player, fixed at the moment of launch.
        /// </summary>
        private Vector2 FlyVec;

        private int Count;

        /// <summary>
        /// 現状態
        /// </summary>
        private CyclopsHandState State
        {

            set
            {
                mState = value;
                // Resetting Count here makes each state time itself from 0. Entering Launched also
                // plays the throw sound.
                Count = 0;

                switch (State)
                {
                    case CyclopsHandState.Shake:

                        break;

                    case CyclopsHandState.Launched:

                        this.Floor.Game.SoundManager.PlaySE("enemyCyclopsNage");

                        break;

                    case CyclopsHandState.Stepped:

                        break;
                }
            }

            get
            {
                return mState;
            }
        }

        public CyclopsHand(Floor floor, Vector2 pos, Cyclops owner, bool IsFacingRight)

            : base(floor, pos, "cyclops_hand", IsFacingRight)
        {

            this.IsFlying = true;
            this.IsBodiless = true;
            this.Owner = owner;
            this.SubDepth = 0.05f;
        }

        public override void Update()
        {

            base.Update();

            // Remove does not return, so this frame's state update still runs.
            if (Owner.IsDead)
            {
                Remove();
            }


            switch (State)
            {

                case CyclopsHandState.Shake:
                    ShakeUpdate();
                    break;

                case CyclopsHandState.Launched:
                    LaunchedUpdate();
                    break;

                case CyclopsHandState.Stepped:
                    SteppedUpdate();
                    break;
            }
        }
		
        private void ShakeUpdate()
        {

            float amp = 12f;
            float freq = 2f * (float)Math.PI / 15;

            // This is the derivative of 12·sin(freq·Count), a sway of 12 px with a 15-frame
            // period. freq is about 0.419, so at Count 0 V.X is about 5.03 px per frame.
            V = new Vector2(amp * freq * (float)Math.Cos(freq * Count), 0);

            // 手が自身から見てプレイヤーのいる方向に向くように角度をつける
            Vector2 relatively = this.Floor.Player.Pos - this.Pos;
            this.Angle =  (float)Math.Atan2(relatively.Y, relatively.X);
            if (!IsFacingRight)
            {
                // 左向きを反転
                this.Angle += (float)Math.PI;
                // For a left-facing hand the angle becomes -(θ+π). A player straight to the left
                // (θ = π) gives -2π, which is the same as 0, so the flipped sprite stays
                // unrotated.
                this.Angle = -Angle;
            }

            // Stays 0 for any other LifeState, so launch would happen on the first Shake update.
            int limit = 0;

            switch (Owner.LifeState)
            {

                case LifeState.Calm:
                    limit = 100;
                    break;

                case LifeState.Normal:
                    limit = 80;
                    break;

                case LifeState.Hasty:
                    limit = 60;
                    break;
            }

            if (Owner.State != CyclopsState.Attack && Owner.RelativeVec.Y > -250)
            {
                Remove();
            }
            else if (Count++ == limit)
            {

                FlyVec = this.Floor.Player.Pos - this.Pos;
                FlyVec.Normalize();

                // The state is set before V, and the setter resets Count to 0 for Launched. Speed
                // is 40%, 70% or 100% of the configured hand velocity for Calm, Normal and Hasty.
                State = CyclopsHandState.Launched;

                switch (Owner.LifeState)
                {

                    case LifeState.Calm:
                        V = FlyVec * Constants.Dict["ENEMY_CYCLOPS_HANDVELOCITY"] * 0.4f;
                        break;

                    case LifeState.Normal:
                        V = FlyVec * Constants.Dict["ENEMY_CYCLOPS_HANDVELOCITY"] * 0.7f;
                        break;

                    case LifeState.Hasty:
                        V = FlyVec * Constants.Dict["ENEMY_CYCLOPS_HANDVELOCITY"];
                        break;
                }
            }
        }

        private void LaunchedUpdate()
        {

            // Needs at least 60 launched updates and a position outside the window. The Groan
            // check below still runs in the same frame.
            if (Count++ >= 60 && !IsInsideWindow)
            {
                Owner.HandEnd();
                Remove();
            }

            if (Owner.State == CyclopsState.Groan && Owner.RelativeVec.Y > -250)
            {

				IsFlying = false;
				IsBodiless = false;
                State = CyclopsHandState.Stepped;
                Sprite.DisableShape("HAND");
            }
        }

        private void SteppedUpdate()
        {

            if (FollowingPlate != null)
            {
                RelativeV = 0;
            }

            // Count is k-1 during Stepped update k, so fading starts at update 62 and removal
            // comes at update 80. That is 19 fade steps, leaving Alpha 0.05 from a start of 1.
            if (Count++ >= 61)
            {
                Alpha -= 0.05f;
            }

            if (Count >= 80)
                Remove();
        }

        public override void SteppedByPlayer(Shape shape)
        {

            // Die (which clears flying and bodiless), the zero velocity and the state change all
            // happen before the owner is told the hand was stepped on.
            base.SteppedByPlayer(shape);

			this.Floor.Game.SoundManager.PlaySE("enemyDoggyDie");
            Die();

            V = Vector2.Zero;

            State = CyclopsHandState.Stepped;

            Owner.HandStepped();

            Sprite.DisableShape("HAND");
        }

        protected override void Die()
        {

            base.Die();

            this.IsFlying = false;
            this.IsBodiless = false;
        }
    }
}

/*
 * Drives the detached lower half of a Zaku boss. Each frame it steers toward one of two points 350
 * units to either side of the player, perpendicular to the owner's RelativeVec, choosing the
 * nearer point and pulling it back inside the owner's margins. It holds still while the owner is
 * in Laser. It adds a glow when the owner enters Luminous and, when the owner raises lasertrigger,
 * fires a 21-segment beam at the player and clears the flag. Once the owner dies it sways, sinks,
 * fades and removes itself.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MissionToDepths.Action.Token.Enemy.Boss
{
    class ZakuLower : Enemy
    {
        Zaku Owner;
        int Count;
        bool luminous;
        float maxspeed;
        Vector2 mV = new Vector2(0.0f);
        Vector2 fromowner = new Vector2(0.0f);
        Vector2 toplayer = new Vector2(0.0f);
        /// <summary>
        /// Sideways distance from the player to each candidate hover point.
        /// </summary>
        float distance = 350;
        /// <summary>
        /// Shrinks the owner's bottom margin by this much, letting this half go 200 units lower
        /// than the margin alone allows.
        /// </summary>
        float marginslower = 200;

        public ZakuLower(Floor floor, Vector2 pos, Zaku owner, bool IsFacingRight)
            : base(floor, pos, "zakulower", IsFacingRight, "", null)
        {
            Sprite.StrongAddMotionQueue("open", -1);
            IsFlying = true;
            IsBodiless = true;
            Owner = owner;
            Game.Effects.AddLast(new Effect.Effect(Game, null, this, false, "zakudevided", new Vector2(0)));
            Game.SoundManager.PlaySE("enemyCyclopsNage");
            maxspeed = Constants.Dict["ENEMY_ZAKU_LOWERSPEED"];
            SubDepth = 0.44f;
        }
        public override void Update()
        {
            base.Update();
            fromowner = Pos - Owner.Pos;
            toplayer = Floor.Player.Pos - Pos;
            if (Owner.IsDead)
            {
                IsFlying = false;
                DyingUpdate();
                Sprite.DisableShape("LOWER");
                return;
            }
            if (Owner.State == ZakuState.Laser)
            {
                V = new Vector2(0.0f);
            }
            else
            {
                // The speed factor is maxspeed·(1−e^−a)·(1−e^−b), where a is 0.04 times the
                // distance to the target and b is 0.005 times the distance to the player. A target
                // 100 away gives 0.98 and a player 200 away gives 0.63, so it brakes near its goal
                // and near the player, and it stops within 3 units.
                mV = CalcDestination() - Pos;
                float a = mV.Length();
                float b = toplayer.Length() * 0.005f;
                if (a <= 3.0f) a = 0.0f;
                else a *= 0.04f;
                mV.Normalize();
                mV.X *= maxspeed * (1.0f - (float)Math.Exp(-a)) * (1.0f - (float)Math.Exp(-b));
                mV.Y *= maxspeed * (1.0f - (float)Math.Exp(-a)) * (1.0f - (float)Math.Exp(-b));
                V = mV;
            }
            // The luminous flag limits the glow effect to once per Luminous phase; firing the
            // laser clears it again.
            if (Owner.State == ZakuState.Luminous && !luminous)
            {
                Game.Effects.AddLast(new Effect.Effect(Game, null, this, true, "zakulaser", new Vector2(0.0f, 110.0f)));
                luminous = true;
            }
            if (Owner.lasertrigger)
            {
                // The beam starts 110 below the body. The angle atan2(x, y−110) makes (sin, cos)
                // the unit vector from that origin to the player, and segments follow at 245, then
                // every 199 units.
                Vector2 fPos = Pos;
                fPos.Y += 110.0f;
                Floor.Enemies.AddLast(new ZakuLaser(Floor, fPos, Owner, (float)Math.Atan2(toplayer.X, toplayer.Y - 110), true));
                fPos.X += 245 * (float)Math.Sin(Math.Atan2(toplayer.X, toplayer.Y - 110));
                fPos.Y += 245 * (float)Math.Cos(Math.Atan2(toplayer.X, toplayer.Y - 110));
                for (int i = 0; i < 20; i++)
                {
                    Floor.Enemies.AddLast(new ZakuLaser(Floor, fPos, Owner, (float)Math.Atan2(toplayer.X, toplayer.Y - 110), false));
                    fPos.X += 199 * (float)Math.Sin(Math.Atan2(toplayer.X, toplayer.Y - 110));
                    fPos.Y += 199 * (float)Math.Cos(Math.Atan2(toplayer.X, toplayer.Y - 110));
                }
                Owner.lasertrigger = false;
                luminous = false;
            }
        }
        /// <summary>
        /// Uses the ideal hover point when it lies inside the allowed box, otherwise a corrected
        /// one.
        /// </summary>
        private Vector2 CalcDestination()
        {
            Vector2 newDest = new Vector2(0.0f);
            if (IsInsideLimitation(Destination()))
            {
                newDest = Destination();
            }
            else
            {
                newDest = SecondDestination(Destination());
            }
            return newDest;
        }
        private Vector2 Destination()
        {
            Vector2 dest1 = new Vector2(0.0f);
            Vector2 dest2 = new Vector2(0.0f);
            // Both points are offset by 110 upward so that the laser origin, 110 below the body,
            // lands on them.
            dest1.X = Floor.Player.Pos.X - distance * (float)Math.Cos(Math.Atan2(Owner.RelativeVec.X, Owner.RelativeVec.Y));
            dest1.Y = Floor.Player.Pos.Y + distance * (float)Math.Sin(Math.Atan2(Owner.RelativeVec.X, Owner.RelativeVec.Y)) - 110.0f;
            dest2.X = Floor.Player.Pos.X + distance * (float)Math.Cos(Math.Atan2(Owner.RelativeVec.X, Owner.RelativeVec.Y));
            dest2.Y = Floor.Player.Pos.Y - distance * (float)Math.Sin(Math.Atan2(Owner.RelativeVec.X, Owner.RelativeVec.Y)) - 110.0f;

            if ((Pos - dest1).Length() < (Pos - dest2).Length())
            {
                return dest1;
            }
            else
            {
                return dest2;
            }
        }
        /// <summary>
        /// The box spans from marginw to map width minus margine, and from 40 below the owner to
        /// map height minus (margins − 200). Each map cell counts as 48 units.
        /// </summary>
        private bool IsInsideLimitation(Vector2 dPos)
        {
            if (dPos.X > Owner.marginw
              && dPos.X < Floor.MapForAStar.GetLength(1) * 48 - Owner.margine
              && dPos.Y > Owner.Pos.Y + 150 - 110
              && dPos.Y < Floor.MapForAStar.GetLength(0) * 48 - (Owner.margins - marginslower))
            {
                return true;
            }
            else return false;
        }
        /// <summary>
        /// A point above or below the box gets its Y pinned to that edge and an X derived from the
        /// player's X and the owner's RelativeVec, clamped to the side margins. A point outside
        /// only in X is returned unchanged.
        /// </summary>
        private Vector2 SecondDestination(Vector2 dPos)
        {
            Vector2 tvec = new Vector2(0.0f);
            if (dPos.Y <= Owner.Pos.Y + 150 - 110)
            {
                if (Floor.Player.Pos.X - (150.0f - Owner.RelativeVec.Y) * Owner.RelativeVec.Y / Owner.RelativeVec.X < Owner.marginw)
                {
                    tvec = new Vector2(Owner.marginw, Owner.Pos.Y + 150 - 110);
                }
                else if (Floor.Player.Pos.X - (150.0f - Owner.RelativeVec.Y) * Owner.RelativeVec.Y / Owner.RelativeVec.X > Floor.MapForAStar.GetLength(1) * 48 - Owner.margine)
                {
                    tvec = new Vector2(Floor.MapForAStar.GetLength(1) * 48 - Owner.margine, Owner.Pos.Y + 150 - 110);
                }
                else
                {
                    tvec = new Vector2(Floor.Player.Pos.X - (150.0f - Owner.RelativeVec.Y) * Owner.RelativeVec.Y / Owner.RelativeVec.X, Owner.Pos.Y + 150 - 110);
                }
            }
            else if (dPos.Y >= Floor.MapForAStar.GetLength(0) * 48 - (Owner.margins - marginslower))
            {
                if (Floor.Player.Pos.X - (150.0f - Owner.RelativeVec.Y) * Owner.RelativeVec.Y / Owner.RelativeVec.X < Owner.marginw)
                {
                    tvec = new Vector2(Owner.marginw, Floor.MapForAStar.GetLength(0) * 48 - (Owner.margins - marginslower));
                }
                else if (Floor.Player.Pos.X - (150.0f - Owner.RelativeVec.Y) * Owner.RelativeVec.Y / Owner.RelativeVec.X > Floor.MapForAStar.GetLength(1) * 48 - Owner.margine)
                {
                    tvec = new Vector2(Floor.MapForAStar.GetLength(1) * 48 - Owner.margine, Floor.MapForAStar.GetLength(0) * 48 - (Owner.margins - marginslower));
                }
                else
                {
                    tvec = new Vector2(Floor.Player.Pos.X - (Floor.MapForAStar.GetLength(0) * 48 - (Owner.margins - marginslower) - Owner.RelativeVec.Y) * Owner.RelativeVec.Y / Owner.RelativeVec.X, Floor.MapForAStar.GetLength(0) * 48 - (Owner.margins - marginslower));
                }
            }
            else tvec = dPos;
            return tvec;
        }
        /// <summary>
        /// The half sways with amplitude 15 over a 15-frame period, drifts down 1 unit per frame
        /// and fades over 240 frames before removing itself.
        /// </summary>
        private void DyingUpdate()
        {
            float amplitude = 15.0f;
            float frequency = (float)Math.PI / 7.5f;
            mV.X = frequency * amplitude * (float)Math.Cos(frequency * Count);
            mV.Y = 1.0f;
            V = mV;
            Alpha = Math.Max(0, 1.0f - Count / 240f);
            if (Alpha <= 0) Remove();
            Count++;
        }
        public override void SteppedByPlayer(Draw.Shape shape)
        {
            base.SteppedByPlayer(shape);
            Game.SoundManager.PlaySE("enemyDoggyDie");
        }
    }
}

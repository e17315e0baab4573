/*
 * A projectile drop that takes an extra vertical push while CurrentDepth is negative and bursts
 * into normal drops on impact. The new drops come from Floor.DropFactory and share this drop's
 * ParentToken. Open ground gets a full ring of drops, and a plate gets a 150-degree fan laid out
 * from the plate's vector. Both cases play the same sound and effect, then call the base handler.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MissionToDepths.Action.Token.Draw;
using MissionToDepths.Action.Token.Enemy;

namespace MissionToDepths.Action.Token.Drop
{
    class Grenade : MissionToDepths.Action.Token.Drop.Drop
    {
        private const float speed = 10f;
        private const int num = 20;
        private const int gFree = 20;
        /// <summary>
        /// Width of the plate fan in radians: 5π/6, or 150 degrees, split into steps of 7.5 degrees
        /// (range / num).
        /// </summary>
        private const double range = Math.PI / 6 * 5;

        public Grenade(Vector2 pos, Vector2 v, int gravityFreeCount, Token parent)
            : base(pos, v, gravityFreeCount, Convert.ToInt32(Constants.Dict["DROP_GRENADE_REMAIN"]), Convert.ToInt32(Constants.Dict["DROP_GRENADE_POWER"]), parent, "drop_grenade")
        {
        }
        public override void Update()
        {
            // Subtracts 0.7 from V.Y on every frame before the base update moves the drop, so the
            // push keeps adding up for as long as the depth stays below zero.
            if (CurrentDepth < 0)
            {
                V += new Vector2(0, -0.7f);
            }
            base.Update();
        }
        public override void TouchSomething()
        {
            Game.SoundManager.PlaySE("shotGrenadeExplode");
            Game.Effects.AddLast(new MissionToDepths.Effect.Effect(Game, null, this, false,"granadeexplode", new Vector2(0,0)));
            // Twenty directions 18 degrees apart (2π·i/20), each with drops at speeds 10, 8 and 5,
            // for 60 drops in all.
            for (int i = 0; i < num; i++)
            {
                Floor.DropFactory.CreateDrop(DropType.Normal, Pos, RotVector(new Vector2(speed, 0), Math.PI * 2 * i / num), gFree, ParentToken);
                Floor.DropFactory.CreateDrop(DropType.Normal, Pos, RotVector(new Vector2(speed * 0.8f, 0), Math.PI * 2 * i / num), gFree, ParentToken);
                Floor.DropFactory.CreateDrop(DropType.Normal, Pos, RotVector(new Vector2(speed * 0.5f, 0), Math.PI * 2 * i / num), gFree, ParentToken);
            }
            base.TouchSomething();
        }
        public override void TouchPlate(Plate plate)
        {
            Game.SoundManager.PlaySE("shotGrenadeExplode");
            Game.Effects.AddLast(new MissionToDepths.Effect.Effect(Game, null, this, false,"granadeexplode", new Vector2(0,0)));
            double mainTheta = Math.Atan2(plate.Vec.Y, plate.Vec.X);
            for (int i = 0; i < num; i++)
            {
                // Angles go from mainTheta − π/12 at i = 0 down to mainTheta − π/12 − 142.5° at i
                // = 19, so the fan runs with decreasing angle from 15 degrees below the plate
                // direction.
                Floor.DropFactory.CreateDrop(DropType.Normal, Pos, RotVector(new Vector2(speed, 0), mainTheta - Math.PI / 12 - range * i / num), gFree, ParentToken);
                Floor.DropFactory.CreateDrop(DropType.Normal, Pos, RotVector(new Vector2(speed * 0.8f, 0), mainTheta - Math.PI / 12 - range * i / num), gFree, ParentToken);
                Floor.DropFactory.CreateDrop(DropType.Normal, Pos, RotVector(new Vector2(speed * 0.5f, 0), mainTheta - Math.PI / 12 - range * i / num), gFree, ParentToken);
            }
            base.TouchPlate(plate);
        }
        /// <summary>
        /// Standard 2D rotation by theta radians; for example (10, 0) rotated by π/2 becomes about
        /// (0, 10).
        /// </summary>
        private Vector2 RotVector(Vector2 vec, double theta)
        {
            return new Vector2((float)(vec.X * Math.Cos(theta) - vec.Y * Math.Sin(theta))
                     , (float)(vec.X * Math.Sin(theta) + vec.Y * Math.Cos(theta)));
        }
    }
}

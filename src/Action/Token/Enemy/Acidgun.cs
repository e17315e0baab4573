/*
 * A fixed, flying, bodiless enemy that fires AcidgunAcid projectiles on a repeating timer, in one
 * of twelve directions chosen in the map properties. Update steps a frame counter through three
 * points: the preshot motion, the shot with a counter reset, and the return to the stay motion.
 * Drop hits lower Life, and the enemy dies once Life is zero or less.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using MissionToDepths.Action.Token.Draw;

namespace MissionToDepths.Action.Token.Enemy
{
    class Acidgun : Enemy
    {
        private int Count;
        private int Interval;

        private const int PreShotMotionTime = 65;
        private const int PostShotMotionTime = 40;

        public Acidgun(Floor floor, Vector2 pos, Dictionary<string, string> properties)
            : base(floor, pos, "acidGun", false, properties["TriggerID"], null)
        {
            Sprite.StrongAddMotionQueue("stay", -1);
            Interval = Convert.ToInt32(properties["Interval"]);
            MaxLife = (int)Constants.Dict["ENEMY_ACIDGUN_LIFE"];
            Life = MaxLife;
            IsFlying = true;
            IsBodiless = true;
            // Indices 1, 5, 7 and 11 lie atan(0.5) ≈ 0.4636 rad from 0 or π; the rest are
            // multiples of 45 degrees. Any index outside 0–11 leaves Angle unchanged.
            switch (Convert.ToInt32(properties["Angle"]))
            {
                case  0:
                    Angle = 0;
                    break;
                case  1:
                    Angle = (float)Math.Atan(0.5f);
                    break;
                case  2:
                    Angle = (float)(Math.PI * 0.25f);
                    break;
                case  3:
                    Angle = (float)(Math.PI * 0.50f);
                    break;
                case  4:
                    Angle = (float)(Math.PI * 0.75f);
                    break;
                case  5:
                    Angle = (float)(Math.PI - Math.Atan(0.5f));
                    break;
                case  6:
                    Angle = (float)Math.PI;
                    break;
                case  7:
                    Angle = (float)(Math.PI + Math.Atan(0.5f));
                    break;
                case  8:
                    Angle = (float)(Math.PI * 1.25f);
                    break;
                case  9:
                    Angle = (float)(Math.PI * 1.50f);
                    break;
                case 10:
                    Angle = (float)(Math.PI * 1.75f);
                    break;
                case 11:
                    Angle = (float)(Math.PI * 2 - Math.Atan(0.5f));
                    break;
            }
        }
        public override void Update()
        {
            // Count is 0 on the first update and 1 on the update after each shot, so shots come
            // every Interval updates. The preshot motion starts 65 frames earlier, which happens
            // only when Interval ≥ 65. The branches are exclusive, so the first match wins.
            if (Count == Interval - PreShotMotionTime)
            {
                Sprite.StrongAddMotionQueue("preshot", -1);
            }
            else if (Count == Interval)
            {
                Sprite.StrongAddMotionQueue("postshot", -1);
                float distance = 90f;
                // Spawn offset of 90 units along (−sin Angle, −cos Angle): Angle 0 gives (0, −90),
                // Angle π/2 gives (−90, 0). After normalizing, the same direction is scaled to the
                // acid speed.
                Vector2 v = new Vector2(-distance * (float)Math.Sin(Angle), -distance * (float)Math.Cos(Angle));
                Vector2 pos = Pos + v;
                v.Normalize();
                v *= Constants.Dict["ENEMY_ACIDGUNACID_SPEED"];
                Floor.Enemies.AddLast(new AcidgunAcid(Floor, pos, v));
                Game.SoundManager.PlaySE("playerAcid");
                Count = 0;
            }
            else if (Count == PostShotMotionTime)
            {
                Sprite.StrongAddMotionQueue("stay", -1);
            }
            Count++;
            base.Update();
        }
        public override void TouchedByDrop(MissionToDepths.Action.Token.Drop.Drop drop, MissionToDepths.Action.Token.Draw.Shape shape)
        {
            // Each hit tints BODY half-transparent white and calls Die once Life is at or below
            // zero, before the base handler runs.
            Damage(drop.Power);
            Sprite.SetColor("BODY", Color.White * 0.5f);
            if (Life <= 0)
            {
                Die();
            }
            base.TouchedByDrop(drop, shape);
        }

        protected override void Die()
        {
            Game.SoundManager.PlaySE("enemyDoggyDie");
            Remove();
            base.Die();
        }
    }
}

/*
 * A breakable wall block. Its constructor registers two vertical collision plates on the floor,
 * and drop hits add up damage until the total reaches Life. At that point Die detaches any walker
 * standing on those plates and removes them. Crossing a quarter, a half and three quarters of Life
 * switches to damage motions 1 to 3, each with an effect and a sound.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace MissionToDepths.Action.Token.Gimmick
{
    class Fragile : Gimmick
    {
        /// <summary>
        /// Damage needed to break the block. It comes from GIMMICK_FRAGILE_LIFE and is halved by
        /// integer division for blocks narrower than 144.
        /// </summary>
        private int Life;
        private int DamageCount;
        /// <summary>
        /// These plates are also inserted into floor.Plates, and Die removes them from both lists.
        /// </summary>
        private LinkedList<Plate> Plates = new LinkedList<Plate>();

        public Fragile(Floor floor, Vector2 pos, float width, float height)
            : base(floor, pos, MotionScriptName(width),true,"")
        {
            this.SubDepth = 0.3f;
            this.Life = (int)Constants.Dict["GIMMICK_FRAGILE_LIFE"];
            if (width < 144.0f)
                this.Life /= 2;
            this.Sprite.StrongAddMotionQueue("0", -1);
            // Two vertical plates a quarter width in from each side, spanning the full height. The
            // left one runs bottom to top and the right one top to bottom.
            Plates.AddLast(new Plate(floor,pos+new Vector2(-width/4.0f,+height/2.0f),pos+new Vector2(-width/4.0f,-height/2.0f)));
            Plates.AddLast(new Plate(floor,pos+new Vector2(+width/4.0f,-height/2.0f),pos+new Vector2(+width/4.0f,+height/2.0f)));
            foreach(Plate plate in Plates)
                floor.Plates.AddLast(plate);
        }

        private static string MotionScriptName(float width)
        {
            if (width >= 144.0f)
                return "gimmick_fragile_l";
            else
                return "gimmick_fragile_s";
        }

        public override void TouchedByDrop(Drop.Drop drop, Draw.Shape shape)
        {
            this.DamageCount += drop.Power;
            // Each stage fires only on the hit whose total crosses its threshold, and the checks
            // run highest first, so a hit crossing several thresholds shows only the highest. With
            // Life 10 the thresholds are 7, 5 and 2, and a first hit of 8 jumps straight to stage
            // 3.
            if (DamageCount >= Life)
                Die();
            else if (DamageCount >= (int)(Life * 3.0f / 4.0f) && DamageCount - drop.Power < (int)(Life * 3.0f / 4.0f))
            {
                Sprite.StrongAddMotionQueue("3", -1);
                Game.Effects.AddLast(new MissionToDepths.Effect.Effect(Game, null, this, true, "kabe", Vector2.Zero));
                Game.SoundManager.PlaySE("gimmickFragileBreak3");
            }
            else if (DamageCount >= (int)(Life / 2.0f) && DamageCount - drop.Power < (int)(Life / 2.0f))
            {
                Sprite.StrongAddMotionQueue("2", -1);
                Game.Effects.AddLast(new MissionToDepths.Effect.Effect(Game, null, this, true, "kabe", Vector2.Zero));
                Game.SoundManager.PlaySE("gimmickFragileBreak2");
            }
            else if (DamageCount >= (int)(Life / 4.0f) && DamageCount - drop.Power < (int)(Life / 4.0f))
            {
                Sprite.StrongAddMotionQueue("1", -1);
                Game.Effects.AddLast(new MissionToDepths.Effect.Effect(Game, null, this, true, "kabe", Vector2.Zero));
                Game.SoundManager.PlaySE("gimmickFragileBreak1");
            }

            base.TouchedByDrop(drop, shape);
        }

        protected override void Die()
        {
            LinkedList<Walker> walkers = new LinkedList<Walker>();
            foreach (Enemy.Enemy enemy in this.Floor.Enemies)
                walkers.AddLast(enemy);
            foreach (Item.Item item in this.Floor.Items)
                walkers.AddLast(item);
            walkers.AddLast(this.Floor.Player);

            // Walkers following these plates take off before the plates leave Floor.Plates, so
            // none keeps a FollowingPlate that the floor no longer holds.
            foreach (Walker walker in walkers)
            {
                if (walker.FollowingPlate != null)
                    if (Plates.Contains(walker.FollowingPlate))
                        walker.TakeOff();
            }

            Sprite.StrongAddMotionQueue("4", -1);
            foreach (Plate plate in Plates)
                this.Floor.Plates.Remove(plate);
            Plates.Clear();
            Game.SoundManager.PlaySE("gimmickFragileBreak4");
            base.Die();
        }
    }
}

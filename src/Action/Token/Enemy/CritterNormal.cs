/*
 * A critter enemy that walks along plates at a fixed speed in the direction it faces, and turns
 * back when pushed. It dies when the player stomps it or when drop damage brings its life to zero.
 * On death it hops up, plays its die motion and becomes bodiless. It is removed only once it is
 * both dead and outside the window.
 */
using System;
using System.Collections.Generic;

using MissionToDepths.Scene;
using MissionToDepths.Action.Token.Draw;
using MissionToDepths.Action.Token.Drop;
using MissionToDepths.Action.Token.Gimmick;
using Microsoft.Xna.Framework;
namespace MissionToDepths.Action.Token.Enemy
{
    class CritterNormal : Enemy
    {
        public CritterNormal(Floor floor, Vector2 pos, Dictionary<string, string> properties, Gate gate)
            : base(floor, pos, "critter_normal", properties["IsFacingRight"] == "true", properties["TriggerID"], gate)
        {
            MaxLife = (int)Constants.Dict["ENEMY_CRITTER_LIFE"];
            Life = MaxLife;
            Sprite.StrongAddMotionQueue("walk",-1);
        }
        public override void  Update()
        {
            // Waiting until the dead critter leaves the window keeps its death hop visible;
            // base.Update still runs in the same frame after Remove.
            if(IsDead && !IsInsideWindow)
            {
                Remove();
            }
	 	    base.Update();
        }

        public override void Land(Plate plate, float t1, float t2)
        {
            base.Land(plate, t1, t2);
            // The constant gives the speed and the facing gives the sign, so a left-facing critter
            // gets the negated walk speed.
            RelativeV = Constants.Dict["ENEMY_CRITTER_WALK_V"];
            RelativeV = RelativeV*(IsFacingRight ? 1 : -1);
        }


        public override void  TouchedByDrop(Drop.Drop drop, Shape shape)
        {
           Damage(drop.Power);

            // Life is checked only after the damage is applied, so a drop whose Power equals the
            // remaining life kills on that hit.
            if(Life <= 0)
            {
                Die();
            }

            Sprite.SetColor("BODY",Color.White*0.5f);

            base.TouchedByDrop(drop, shape);
        }

        public override void SteppedByPlayer(Shape shape)
        {
                Die();
            base.SteppedByPlayer(shape);
        }


        public override void Push(Vector2 vec, Plate plate)
        {
     	    base.Push(vec, plate);
            // Facing is flipped before the speed is set again, so the new speed takes the new sign
            // and the critter walks back the way it came.
            Turn(!IsFacingRight);
            RelativeV = Constants.Dict["ENEMY_CRITTER_WALK_V"];
            RelativeV = RelativeV * (IsFacingRight ? 1 : -1);
        }



        protected override void Die()
        {
            // A negative Y is upward on the screen, so the dying critter pops up before it falls.
            Jump(new Vector2(0,-8));
            Sprite.StrongAddMotionQueue("die",1);
            IsBodiless = true;
            Game.SoundManager.PlaySE("enemyCritterDie");
            base.Die();
        }
    }
}

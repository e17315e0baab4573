/*
 * Stray fish that walks along plates and turns back at edges and when pushed. Landing or a push
 * sets RelativeV to the walk speed, signed by facing. Drop damage can kill it and a stomp always
 * does. After dying it jumps, becomes bodiless and is removed once it is outside the window.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace MissionToDepths.Action.Token.Enemy
{
    /// <summary>
    /// 野良魚
    /// </summary>
    class CritterReturn : Enemy
    {
        public CritterReturn(Floor floor, Vector2 pos, Dictionary<string,string> properties,Gimmick.Gate gate)
            :base(floor,pos,"critter_return",properties["IsFacingRight"] == "true",properties["TriggerID"],gate)
        {
            MaxLife = (int)Constants.Dict["ENEMY_CRITTER_LIFE"];
            Life = MaxLife;

            Sprite.StrongAddMotionQueue("walk", -1);
        }

        public override void Update()
        {
            if (IsDead && !(IsInsideWindow))
                Remove();

            if (FollowingPlate != null && IsBesideEdge)
            {
                // This runs before base.Update, so this frame's base.Update sees the reversed
                // RelativeV.
                Turn(!IsFacingRight);
                RelativeV *= -1;
            }

            base.Update();
        }

        public override void Land(Plate plate, float t1, float t2)
        {
            base.Land(plate, t1, t2);
            RelativeV = Constants.Dict["ENEMY_CRITTER_WALK_V"];
            RelativeV = RelativeV * (IsFacingRight ? 1 : -1);
        }

        public override void TouchedByDrop(Drop.Drop drop, Draw.Shape shape)
        {
            Damage(drop.Power);
            if (Life <= 0)
            {
                Die();
            }
            Sprite.SetColor("BODY", Color.White * 0.5f);
            base.TouchedByDrop(drop, shape);
        }

        public override void SteppedByPlayer(Draw.Shape shape)
        {
            Die();
            base.SteppedByPlayer(shape);
        }

        public override void Push(Vector2 vec, Plate plate)
        {
            base.Push(vec, plate);

            // Turning first makes the speed sign below follow the new facing. A right-facing fish
            // that is pushed becomes left-facing and gets a negative RelativeV.
            Turn(!IsFacingRight);
            RelativeV = Constants.Dict["ENEMY_CRITTER_WALK_V"];
            RelativeV = RelativeV * (IsFacingRight ? 1 : -1);
        }

        protected override void Die()
        {
            Jump(new Vector2(0f, -8f));
            Sprite.StrongAddMotionQueue("die", 1);
            IsBodiless = true;

            Game.SoundManager.PlaySE("enemyCritterDie");

            base.Die();
        }
    }
}

/*
 * Runs a small acid shot for the Zaku boss. For its first 10 frames it fades in, rides along with
 * its owner's velocity and has no hit shape. At frame 10 it gains its hit shape and flies straight
 * along Angle at the configured speed. It keeps flying until it touches the player, loses its life
 * to drops, its owner dies, or 600 frames pass. Die resets the counter, so the dead branch fades
 * it for 30 frames before removal.
 */
using System;
using Microsoft.Xna.Framework;

namespace MissionToDepths.Action.Token.Enemy.Boss
{
    class ZakuSmallAcid : Enemy
    {
        Zaku Owner;
        int count;

        Vector2 toplayer = new Vector2(0);

        Vector2 mV = new Vector2(0);

        int lounchtime = 10;
        int dietime = 600;

        float zakuacidspeed = 6.0f;

        public ZakuSmallAcid(Floor floor, Vector2 pos, Zaku owner, bool IsFacingRight, float angle)
            : base(floor, pos, "zakusmallacid", true, "", null)
        {
            // A shot with an owner gets 20 life and one without gets 10; MaxLife is set first
            // because the Life setter clamps to it.
            MaxLife = owner != null ? 20 : 10;
            Life = MaxLife;
            Sprite.StrongAddMotionQueue("larger", -1);
            Sprite.DisableShape("BODY");
            IsFlying = true;
            IsBodiless = true;
            Owner = owner;
            Alpha = 0;
            toplayer = Floor.Player.Pos - Pos;
            Angle = angle;
            zakuacidspeed = Constants.Dict["ENEMY_ZAKU_SMALLACIDSPEED"];
            SubDepth = 0.42f;
        }

        public override void Update()
        {
            base.Update();
            count++;
            if (IsDead)
            {
                Alpha *= 0.9f;
                if (count > 30)
                {
                    if (!IsInsideWindow) { Remove(); }
                    Remove();
                }
                return;
            }

            if (Owner != null)
            {
                if (Owner.IsDead)
                {
                    Die();
                }
            }

            if (count <= lounchtime)
            {
                // Adds 0.1 per frame over the 10 launch frames, so alpha reaches 1 at launch.
                Alpha += 1.0f / lounchtime;
            }

            if (count == lounchtime)
            {
                Sprite.StrongAddMotionQueue("normal", -1);
                Sprite.EnableShape("BODY");
                Game.SoundManager.PlaySE("enemyZakuSmallAcid");
                Alpha = 1;
            }
            
            AngleV = 0;

            if (count >= lounchtime)
            {
                // Angle 0 points straight up (negative Y); for Angle π/2, sin gives the full speed
                // to the right and -cos gives 0 vertically. The 0.25 and 0.75 shares add up to the
                // full speed.
                mV.X = (float)Math.Sin(Angle) * (zakuacidspeed * 0.25f + zakuacidspeed * 0.75f);
                mV.Y = -(float)Math.Cos(Angle) *(zakuacidspeed *0.25f + zakuacidspeed * 0.75f);
                V = mV;

            }
            else if (Owner != null)
            {
                V = Owner.V;
            }
            if (count >= dietime)
            {
                Die();
            }
        }

        public override void TouchedByDrop(Drop.Drop drop, Draw.Shape shape)
        {
            base.TouchedByDrop(drop, shape);
            // Drops only hurt the shot after launch, once its hit shape is on.
            if (count > lounchtime)
            {
                Damage(drop.Power);
            }
        }

        public override void TouchedByPlayer(Player player, Draw.Shape shape)
        {
            base.TouchedByPlayer(player, shape);
            Die();
        }

        protected override void Die()
        {
            base.Die();
            Game.Effects.AddLast(new Effect.Effect(Game, null, this, true, "zakusmallacidend2", new Vector2(0, 0)));
            Sprite.DisableShape("BODY");
            count = 0;
        }

    }
}

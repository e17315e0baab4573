/*
 * Acid shot of the last boss's funnels. It fades in over lounchtime frames, then enables its BODY
 * shape, plays a sound and flies straight toward where the player stood when it was created,
 * slowing as its Life drops. The two constructors differ only in whether the shot is tied to a
 * Lastbossfunnel owner or is launched from the body (FromBody). Update runs everything from the
 * per-frame count, and Die resets count so the same counter then times the fade-out.
 */
using System;
using Microsoft.Xna.Framework;
using MissionToDepths.Effect;
using MissionToDepths.Action.Token.Drop;
using MissionToDepths.Action.Token.Draw;
using MissionToDepths.Action.Token.Enemy;

namespace MissionToDepths.Action.Token.Enemy.Boss
{
    class LastbossfunnelAcid : Enemy
    {
        /// <summary>
        /// Null for shots from the body. When it is set, the shot dies once the owner is dead and
        /// copies the owner's velocity while fading in.
        /// </summary>
        Lastbossfunnel Owner;

        /// <summary>
        /// Frames since creation. Die resets it to 0, so the dead branch of Update counts its
        /// fade-out from zero.
        /// </summary>
        int count;
        float speed;
        Vector2 toplayer = new Vector2(0, 0);
        Vector2 mV = new Vector2(0);

        /// <summary>
        /// Frames spent fading in before the shot becomes solid and starts moving. dietime is the
        /// frame count at which it dies on its own.
        /// </summary>
        int lounchtime = 10;
        int dietime = 400;
        bool FromBody;

        public LastbossfunnelAcid(Floor floor, Vector2 pos, Lastbossfunnel owner, bool IsFacingRight)
            : base(floor, pos, "lastbossfunnelacid")
        {
            MaxLife = Convert.ToInt32(Constants.Dict["ENEMY_LASTBOSS_FUNNELACIDLIFE"]);
            Life = MaxLife;

            Game.Effects.AddLast(
                    new Effect.Effect(Game, null, owner, true, "zakusmallacid", new Vector2(0, 0))
                    );

            Sprite.StrongAddMotionQueue("larger", 1);
            Sprite.DisableShape("BODY");
            IsFlying = true;
            IsBodiless = true;
            Owner = owner;
            Alpha = 0;
            toplayer = Floor.Player.Pos - this.Pos;
            // Adding about pi/2 makes Update's (sin Angle, -cos Angle) point along toplayer. For a
            // player straight to the right, Atan2 gives 0, Angle is about 1.57 and the velocity is
            // roughly (speed, 0).
            Angle = (float)Math.Atan2(toplayer.Y, toplayer.X) + 1.57f;

            speed = Constants.Dict["ENEMY_LASTBOSS_FUNNELACIDSPEED"];

            SubDepth = 0.42f;
        }

        public LastbossfunnelAcid(Floor floor, Vector2 pos, bool IsFacingRight)
            : base(floor, pos, "lastbossfunnelacid")
        {
            MaxLife = Convert.ToInt32(Constants.Dict["ENEMY_LASTBOSS_FUNNELACIDLIFE"]);
            Life = MaxLife;

            Game.Effects.AddLast(
                    new Effect.Effect(Game, null, this, true, "zakusmallacid", new Vector2(0, 0))
                    );

            Sprite.StrongAddMotionQueue("larger", 1);
            Sprite.DisableShape("BODY");
            IsFlying = true;
            IsBodiless = true;
            Owner = null;
            Alpha = 0;
            toplayer = Floor.Player.Pos - this.Pos;
            Angle = (float)Math.Atan2(toplayer.Y, toplayer.X) + 1.57f;

            speed = Constants.Dict["ENEMY_LASTBOSS_FUNNELACIDSPEED"];

            SubDepth = 0.42f;
            FromBody = true;
        }

        public override void Update()
        {
            base.Update();
            count++;
            // Once dead, the shot loses 10% of its Alpha each frame and is removed after 30
            // frames, or as soon as it leaves the window.
            if (IsDead)
            {
                Alpha *= 0.9f;
                if (count > 30) Remove();
                if (!IsInsideWindow) Remove();
            }
            else
            {
                if (FromBody)
                {
                    if (count <= lounchtime)
                    {
                        // Alpha rises by 1/lounchtime per frame. With lounchtime 10 it reaches 1
                        // at frame 10, where it is also set to exactly 1.
                        Alpha += 1f / lounchtime;
                    }
                    if (count == lounchtime)
                    {
                        Sprite.StrongAddMotionQueue("normal", -1);
                        Sprite.EnableShape("BODY");
                        Game.SoundManager.PlaySE("enemyZakuSmallAcid");
                        Alpha = 1;
                    }
                    if (count >= lounchtime)
                    {
                        // Speed runs from full at full Life down to a quarter at zero Life. At
                        // half Life it is speed * (0.25 + 0.375) = 0.625 * speed. The product is
                        // float from the start, so Life / MaxLife is not truncated.
                        mV.X = (float)(Math.Sin(Angle)) * (speed * 0.25f + speed * 0.75f * Life / MaxLife);
                        mV.Y = -(float)(Math.Cos(Angle)) * (speed * 0.25f + speed * 0.75f * Life / MaxLife);
                        V = mV;
                    }
                    if (count >= dietime) Die();
                }
                else
                {
                    if (Owner != null)
                    {
                        if (Owner.IsDead) Die();
                    }
                    if (count <= lounchtime)
                    {
                        Alpha += 1f / lounchtime;
                        if (!Owner.IsDead) V = Owner.V;
                    }
                    if (count == lounchtime)
                    {
                        Sprite.StrongAddMotionQueue("normal", -1);
                        Sprite.EnableShape("BODY");
                        Game.SoundManager.PlaySE("enemyZakuSmallAcid");
                        Alpha = 1;
                    }
                    if (count >= lounchtime)
                    {
                        mV.X = (float)(Math.Sin(Angle)) * (speed * 0.25f + speed * 0.75f * Life / MaxLife);
                        mV.Y = -(float)(Math.Cos(Angle)) * (speed * 0.25f + speed * 0.75f * Life / MaxLife);
                        V = mV;
                    }
                    if (count >= dietime) Die();
                }
            }
            
        }

        public override void TouchedByDrop(Drop.Drop drop, Draw.Shape shape)
        {
            base.TouchedByDrop(drop, shape);
            // The test is strictly greater, so drops that hit during fade-in or on the launch
            // frame itself do no damage.
            if (count > lounchtime)Damage(drop.Power);
        }

        public override void TouchedByPlayer(Player player, Action.Token.Draw.Shape shape)
        {
            base.TouchedByPlayer(player, shape);
            Die();
        }

        protected override void Die()
        {
            base.Die();
            Game.Effects.AddLast(
                    new Effect.Effect(Game, null, this, true, "zakusmallacidend", new Vector2(0, 0))
                    );
            Sprite.DisableShape("BODY");
            count = 0;
        }
    }
}

/*
 * Turret head for a Pakkun. It turns toward the player by at most 0.02 radians per frame and fires
 * AcidgunAcid along its facing every ENEMY_SHOOTER_INTERVAL frames spent inside the window. Drop
 * hits are passed on to the owner, and once the owner is dead the head fades out and removes
 * itself.
 */
using System;
using Microsoft.Xna.Framework;
using MissionToDepths.Effect;
namespace MissionToDepths.Action.Token.Enemy
{
    internal class Pakkunshooterhead : Enemy
    {

        private int count, fadecount;
        private Pakkun Owner;

        public Pakkunshooterhead(Floor floor, Vector2 pos, Pakkun owner)
            : base(floor, pos, "pakkun_shooterhead")
        {
            MaxLife = 1000;
            Life = MaxLife;
            Owner=owner;

            Sprite.StrongAddMotionQueue("set", 1);


            SubDepth = 0.55f;


            IsFlying = true;
        }

        public override void Update()
        {
            base.Update();
            if (Owner.IsDead)
            {
                fadecount++;
                Alpha *= 0.9f;
                // Alpha falls to about 0.12 (0.9^20) before the head is removed.
                if (fadecount >= 20)
                {
                    Remove();
                }
                return;
            }
            // Unit vector for the current Angle. Angle is stored a quarter turn ahead, and the
            // Angle assignment below adds that quarter turn back.
            Vector2 facing = new Vector2((float)Math.Cos(Angle - (float)Math.PI / 2), (float)Math.Sin(Angle - (float)Math.PI / 2));
            Vector2 toPlayer = Floor.Player.Pos - this.Pos;

            double angleDiff = Math.Acos(Vector2.Dot(toPlayer, facing) / (toPlayer.Length() * facing.Length()));//相対座標同士のなす角を求める

            // NaN arises when the player is exactly on the head (zero length) or when rounding
            // pushes the cosine past 1. Treating it as 0 means no turn.
            if (Double.IsNaN(angleDiff)) angleDiff = 0.0;


            float cross = Cross(facing, toPlayer);//外積

            // Reduces the cross product to +1 or -1 to choose the turning direction; exactly 0
            // gives +1.
            cross = cross < 0 ? -1 : 1;

            // Caps the turn: a gap of 0.5 rad turns only 0.02 this frame, while a gap of 0.01 is
            // closed in one step.
            if (angleDiff > 0.02f)
            {
                facing = RotVector(facing, cross * 0.02f);
            }
            else
            {
                facing = RotVector(facing, cross * angleDiff);
            }

            this.Angle = (float)Math.Atan2(facing.Y, facing.X) + (float)Math.PI / 2;
            if (IsInsideWindow)
            {
                count += 1;
                // count only advances while the head is on screen. With an interval of 60, shots
                // come on the 60th, 120th and later visible frames.
                if (Math.Abs(count) % Convert.ToInt32(Constants.Dict["ENEMY_SHOOTER_INTERVAL"]) == 0)
                {
                    Sprite.StrongAddMotionQueue("shoot", 1);
                    Floor.Enemies.AddLast(new AcidgunAcid(Floor, Pos + 30 * facing, facing));
                    Game.Effects.AddLast(new Effect.Effect(Game, null, this, true, "zakusmallacid", 40 * facing));
                    Game.SoundManager.PlaySE("playerAcid");
                }


            }
        }
        public override void TouchedByDrop(Drop.Drop drop, Draw.Shape shape)
        {
            base.TouchedByDrop(drop, shape);
            Owner.TouchedByDrop(drop, shape);
            Sprite.SetColor("BODY", Color.White * 0.5f);
        }
        protected override void Die()
        {
            base.Die();
        }
    }
}

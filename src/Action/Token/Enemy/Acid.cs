/*
 * A one-hit acid shot enemy that can be placed from level properties or launched with a starting
 * velocity. Each Update removes it, with a "kemuri" smoke effect, once it rides a plate or leaves
 * the window. It is also removed when its CurrentDepth is above zero. Its sprite angle is then set
 * from its velocity. A drop hit deals the drop's power and removes it, player contact kills it,
 * and a push reverses its facing.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using MissionToDepths.Action.Token.Drop;
using MissionToDepths.Action.Token.Draw;
using MissionToDepths.Action.Token.Gimmick;


namespace MissionToDepths.Action.Token.Enemy
{
    class Acid : Enemy
    {
        /// <summary>
        /// 酸弾
        /// </summary>
        /// <param name="floor">生成される床</param>
        /// <param name="pos">生成時の位置</param>
        /// <param name="properties">プロパティ</param>
        /// <param name="gate">ゲート</param>
        public Acid(
            Floor floor, Vector2 pos, Dictionary<string, string> properties, MissionToDepths.Action.Token.Gimmick.Gate gate)
            : base(floor, pos, "enemy_acid", properties["IsFacingRight"] == "true", properties["TriggerID"], gate)
        {
            // The base call indexes properties directly, so both IsFacingRight and TriggerID must
            // be present; facing is right only for the exact string "true".
            Life = 1;
            MaxLife = 1;
            Sprite.StrongAddMotionQueue("stay", -1);
        }


        /// <summary>
        /// 友軍攻撃
        /// </summary>
        /// <param name="floor">生成される床</param>
        /// <param name="pos">生成時の位置</param>
        public Acid(Floor floor, Vector2 pos, Vector2 Vec)
            : base(floor, pos, "enemy_acid", true, "", null)
        {
            Life = 1;
            MaxLife = 1;
            Sprite.StrongAddMotionQueue("stay", -1);
            // This constructor passes no trigger ID and no gate, and sends the shot off along Vec.
            Jump(Vec);
            // Atan2(Y, X) is the angle from the +X axis; for example, Vec (0, 5) gives π/2.
            Angle = (float)Math.Atan2(Vec.Y, Vec.X);//タテ、ヨコ
        }


        public override void Update()
        {
            if (FollowingPlate != null || !IsInsideWindow)
            { Remove(); Game.Effects.AddLast(new Effect.Effect(Game, null, this, false, "kemuri", new Vector2(0f,0f))); }

            if (CurrentDepth > 0f)
            {
                Remove();
            }
            // This is recomputed from V every frame, so the sprite follows the path as the
            // velocity changes.
            Angle = (float)Math.Atan2(V.Y, V.X);//タテ、ヨコ
            base.Update();
        }

        public override void SteppedByPlayer(Shape shape)
        {
            base.SteppedByPlayer(shape);
        }

        public override void TouchedByDrop(Drop.Drop drop, Draw.Shape shape)
        {
            base.TouchedByDrop(drop, shape);
            Damage(drop.Power);
            // The shot is removed after any drop hit, whatever damage remains.
            Remove();
        }
        public override void TouchedByPlayer(Player player, Shape shape)
        {
            base.TouchedByPlayer(player, shape);
            Die();
        }
        public override void Push(Vector2 vec, Plate plate)
        {
            base.Push(vec, plate);
            Turn(!IsFacingRight);
        }

        protected override void Die()
        {
            base.Die();
            // Die always ends in removal, so touching the player consumes the shot.
            Remove();
        }
    }
}

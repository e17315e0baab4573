using System;
using Microsoft.Xna.Framework;

namespace MissionToDepths.Action.Token.Drop
{
    /// <summary>
    /// Spray shot whose lifetime and power come from the constants table.
    /// </summary>
    class Shower : Drop
    {

        // シャワー攻撃の生成
        public Shower(Vector2 pos, Vector2 v, int gravityFreeCount, Token parent)

            : base(pos, v, gravityFreeCount, Convert.ToInt32(Constants.Dict["DROP_SHOWER_REMAIN"]),
            Convert.ToInt32(Constants.Dict["DROP_SHOWER_POWER"]), parent, "drop_shower")
        {

        }

        public override void Init(Vector2 pos, Vector2 v, int gravityFreeCount, Token parent)
        {

            // This runs from the base constructor, before base.Init sets Pos and V, so
            // CurrentDepth and V here refer to the old state; on reuse, V is overwritten
            // immediately by base.Init.
            if (CurrentDepth > 0)
            {
                V *= 0.4f;
            }

            base.Init(pos, v, gravityFreeCount, parent);
        }
    }
}

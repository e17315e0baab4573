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

            // base.Init sets Pos and V first, so CurrentDepth and V here are the new shot's.
            base.Init(pos, v, gravityFreeCount, parent);

            if (CurrentDepth > 0)
            {
                V *= 0.4f;
            }
        }
    }
}

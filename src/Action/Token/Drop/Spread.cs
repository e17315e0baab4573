using System;
using Microsoft.Xna.Framework;

namespace MissionToDepths.Action.Token.Drop
{
    /// <summary>
    /// Water drop with its own remain and power constants; its speed is cut to 40% when it is under
    /// water.
    /// </summary>
    class Spread : Drop
    {
        public Spread(Vector2 pos, Vector2 v, int gravityFreeCount,
            Token parent)
            : base(pos, v, gravityFreeCount,
            Convert.ToInt32(Constants.Dict["DROP_SPREAD_REMAIN"]),
            Convert.ToInt32(Constants.Dict["DROP_SPREAD_POWER"]),
            parent, "drop_water")
        {

        }

        public override void Init(Vector2 pos, Vector2 v, int gravityFreeCount, Token parent)
        {
            // base.Init sets Pos and V first, so the cut applies to the new shot's speed.
            base.Init(pos, v, gravityFreeCount, parent);
            if (CurrentDepth > 0)
                V *= 0.4f;
        }
    }
}

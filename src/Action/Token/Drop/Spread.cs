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
            // Scales V before base.Init, so this depends on V still holding its previous value at
            // that point.
            if (CurrentDepth > 0)
                V *= 0.4f;
            base.Init(pos, v, gravityFreeCount, parent);
        }
    }
}

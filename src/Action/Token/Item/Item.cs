/*
 * A pickup base: a Walker facing right that skips gravity, has no body, and sorts at sub-depth
 * 0.7.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MissionToDepths.Action.Token.Item
{
    class Item : Walker
    {
        public Item(Floor floor, Vector2 pos, string name)
            : base(floor, pos, name, true)
        {
            IsFlying = true;
            IsBodiless = true;
            SubDepth = 0.7f;
        }
    }
}

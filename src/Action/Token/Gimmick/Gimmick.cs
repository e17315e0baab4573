/*
 * Defines the base for level gimmicks and a spike strip built on it. Gimmick stores the trigger ID
 * and makes the token flying and bodiless. Needle turns its Direction and its Width or Height into
 * a count of 48-pixel tiles centred on its position. It registers a Needle trigger covering that
 * span on the floor, then draws each tile rotated to face its direction.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MissionToDepths.Action.Token.Draw;

namespace MissionToDepths.Action.Token.Gimmick
{
    class Gimmick : Token
    {
        /// <summary>
        /// ID linking the gimmick to a trigger; Needle passes an empty string.
        /// </summary>
        public string TriggerID { get; private set; }

        public Gimmick(Floor floor, Vector2 pos, string name, bool isFacingRight, string triggerID)
            : base(floor, pos, name, isFacingRight)
        {
            TriggerID = triggerID;
            IsFlying = true;
            IsBodiless = true;
        }
    }

    class Needle : Gimmick
    {
        Texture2D texture;
        Direction Direction;
        int Num;

        public Needle(Floor floor, Vector2 pos, Dictionary<string, string> properties)
            : base(floor, pos, "", true, "")
        {
            SubDepth = 0.8f;
            texture = floor.Content.Load<Texture2D>(@"Action\Token\Gimmick\Needle\needle");

            // Direction must be n, s, e or w; any other value registers no trigger and leaves Num
            // at 0, so Draw draws nothing. South and east list the trigger ends from the positive
            // side, north and west from the negative side.
            switch (properties["Direction"]) {
                case "n":
                    this.Direction = Direction.North;
                    // Integer division drops any leftover, so Width 100 gives 2 tiles; the trigger
                    // spans Num*24 either side of pos, the strip's full width.
                    Num = Convert.ToInt32(properties["Width"])/48;
                    floor.Triggers.AddLast(new Trigger(floor, "", "Needle", 
                        pos - new Vector2(Num*24, 0), pos + new Vector2(Num*24, 0)));
                    break;
                case "s":
                    this.Direction = Direction.South;
                    Num = Convert.ToInt32(properties["Width"])/48;
                    floor.Triggers.AddLast(new Trigger(floor, "", "Needle", 
                        pos + new Vector2(Num*24, 0), pos - new Vector2(Num*24, 0)));
                    break;
                case "e":
                    this.Direction = Direction.East;
                    Num = Convert.ToInt32(properties["Height"])/48;
                    floor.Triggers.AddLast(new Trigger(floor, "", "Needle", 
                        pos + new Vector2(0, Num*24), pos - new Vector2(0, Num*24)));
                    break;
                case "w":
                    this.Direction = Direction.West;
                    Num = Convert.ToInt32(properties["Height"])/48;
                    floor.Triggers.AddLast(new Trigger(floor, "", "Needle", 
                        pos - new Vector2(0, Num*24), pos + new Vector2(0, Num*24)));
                    break;
            }

        }

        public override void Draw(SpriteBatch spriteBatch) {
            Vector2 origin = new Vector2(24, 24);
            Vector2 position = Vector2.Zero;
            double angle = 0;
            // Opens and closes its own batch, so the SpriteBatch passed in must not already be
            // begun.
            spriteBatch.Begin();
            for (int i=0; i<Num; i++) {
                // Tile centres are 48 apart and centred on Pos: with Num 3 they sit at -48, 0 and
                // 48.
                int n = 48*i + 24 - Num*24;
                switch (Direction) {
                    case Direction.North:
                        position = Pos + new Vector2(n, 0);
                        break;
                    case Direction.South:
                        position = Pos + new Vector2(n, 0);
                        angle = Math.PI;
                        break;
                    case Direction.East:
                        position = Pos + new Vector2(0, n);
                        angle = Math.PI * 0.5;
                        break;
                    case Direction.West:
                        position = Pos + new Vector2(0, n);
                        angle = Math.PI * -0.5;
                        break;
                }
                // Rotation is about the texture centre (24, 24): none for north, π for south, ±π/2
                // for east and west. Subtracting Camera.DrawBase moves the world position into
                // screen space.
                spriteBatch.Draw(texture, position - Floor.Camera.DrawBase,
                    null, Color.White, (float)angle, origin, 1, SpriteEffects.None, 0);
            }
            spriteBatch.End();
        }

    }
}

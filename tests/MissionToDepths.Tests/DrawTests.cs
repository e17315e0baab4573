/*
 * Checks the sprite tree, collision shapes and two gimmicks as drawn. Build wraps sprite and
 * motion XML in a define element and passes its nodes to the Sprite constructor with a token as
 * owner. DrawAlone renders one token onto an 800 by 600 render target cleared to black and reads
 * the pixels back, so a screen point (x, y) is at index y * 800 + x, after the camera's DrawBase
 * is taken off the world position. Start enters a stage 1 floor and waits only for its dialogue to
 * close, so tests that need the player placed do it themselves and wait a couple of frames.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using MissionToDepths.Action;
using MissionToDepths.Action.Token;
using MissionToDepths.Action.Token.Draw;
using MissionToDepths.Action.Token.Enemy;
using MissionToDepths.Action.Token.Gimmick;
using MissionToDepths.Scene;
using Xunit;
using Rectangle = MissionToDepths.Action.Token.Draw.Rectangle;

namespace MissionToDepths.Tests
{
    /// <summary>Sprites, shapes and gimmicks as the floor draws and tests them.</summary>
    [Collection("Game")]
    public class DrawTests
    {
        readonly GameFixture game;
        public DrawTests(GameFixture game) { this.game = game; }

        static Floor CurrentFloor(GameMain g) { return ((SceneAction)g.CurrentScene).CurrentFloor; }

        void Start(string floor)
        {
            game.Enter(g => new SceneAction(g, floor), "stage1");
            game.Press(Keys.Z);
            game.WaitFor(g => !GameFixture.Private<bool>(g.CurrentScene, "IsAdventureMode"));
        }

        /// <summary>A sprite tree read the way Token reads its motion file, owned by token.</summary>
        static Sprite Build(Token token, string sprite, string motions)
        {
            XmlDocument xml = new XmlDocument();
            // A stay motion is put before the given motions, so every built sprite has one.
            xml.LoadXml("<define><group>" + sprite + "</group><motion id=\"stay\"/>" + motions + "</define>");
            return new Sprite(xml.SelectSingleNode("/define/group/sprite"), xml.SelectNodes("/define/motion"), xml.SelectNodes("/define/animescript"), token);
        }

        /// <summary>Draws one token alone on black, as the floor draws it, and returns the pixels.</summary>
        static Color[] DrawAlone(GameMain g, Token token)
        {
            using (RenderTarget2D target = new RenderTarget2D(g.GraphicsDevice, 800, 600))
            using (SpriteBatch batch = new SpriteBatch(g.GraphicsDevice))
            {
                // The target is bound, cleared to black and drawn on, then unbound before its
                // pixels are read back.
                g.GraphicsDevice.SetRenderTarget(target);
                g.GraphicsDevice.Clear(Color.Black);
                token.Draw(batch);
                g.GraphicsDevice.SetRenderTarget(null);
                Color[] pixels = new Color[800 * 600];
                target.GetData(pixels);
                return pixels;
            }
        }

        [Fact]
        public void AGroupWithoutTextureTakesItsKeyedPoseAndItsChildrenFollow()
        {
            Start("1-1-1");
            game.Run(g =>
            {
                Player p = CurrentFloor(g).Player;
                Sprite group = Build(p,
                    "<sprite id=\"G\" texture=\"\" originX=\"0\" originY=\"0\" rX=\"0\" rY=\"0\" rAng=\"0\" order=\"0\">" +
                    "<sprite id=\"C\" texture=\"\" originX=\"0\" originY=\"0\" rX=\"10\" rY=\"0\" rAng=\"0\" order=\"1\"/></sprite>",
                    "<motion id=\"move\"><key time=\"0\"><target id=\"G\" rX=\"0\" rY=\"0\" rAng=\"0\" order=\"0\"/></key>" +
                    "<key time=\"10\"><target id=\"G\" rX=\"50\" rY=\"0\" rAng=\"0\" order=\"0\"/></key></motion>");
                Sprite child = group.Sprites[0];
                // The motion moves G from rX 0 to 50 over ten ticks; after 40 updates G sits 50
                // from the player and C, at rX 10 inside G, sits 60 away, read after Draw to
                // within two decimal places.
                group.StrongAddMotionQueue("move", 1);
                for (int i = 0; i < 40; i++) group.Update();
                group.Draw(null, 1);
                Assert.Equal(60, System.Math.Abs(child.Pos.X - p.Pos.X), 2);
            });
        }

        [Fact]
        public void ADisabledSpriteHidesItsChildren()
        {
            Start("1-1-1");
            game.Run(g =>
            {
                Sprite sprite = CurrentFloor(g).Player.Sprite;
                sprite.DisableSprite("BODY");
                List<Sprite> drawn = new List<Sprite>();
                sprite.AddSprite(drawn);
                // BODY is enabled again before the assertion, so the player's own sprite is left
                // as it was for later steps.
                sprite.EnableSprite("BODY");
                Assert.Empty(drawn);
            });
        }

        [Fact]
        public void ALeftFacingTurnedRectangleMeetsTheCirclesItCovers()
        {
            Start("1-1-1");
            game.Run(g =>
            {
                // A critter facing left, so the built shapes are both turned by rAng 0.5 and
                // mirrored.
                Enemy critter = CurrentFloor(g).Enemies.OfType<CritterNormal>().First(e => !e.IsFacingRight);
                // Both shapes turn and mirror with the same sprite, so each circle stays where it is on the rectangle.
                Sprite sprite = Build(critter,
                    "<sprite id=\"S\" texture=\"\" originX=\"0\" originY=\"0\" rX=\"0\" rY=\"0\" rAng=\"0.5\" order=\"0\">" +
                    "<rect id=\"R\" rX=\"0\" rY=\"0\" width=\"100\" height=\"20\" colPlayer=\"true\" colBullet=\"true\" colStep=\"false\"/>" +
                    "<circle id=\"FAR\" rX=\"90\" rY=\"10\" radius=\"2\" colPlayer=\"true\" colBullet=\"true\" colStep=\"false\"/>" +
                    "<circle id=\"NEAR\" rX=\"-3\" rY=\"10\" radius=\"5\" colPlayer=\"true\" colBullet=\"true\" colStep=\"false\"/></sprite>", "");
                List<Shape> shapes = sprite.GetAllShapes().ToList();
                Rectangle rect = (Rectangle)shapes.Single(s => s.ID == "R");
                // FAR sits near the rectangle's far end and NEAR overlaps its near edge; both must
                // still collide after the turn and mirror.
                Assert.True(rect.Collision((Circle)shapes.Single(s => s.ID == "FAR")));
                Assert.True(rect.Collision((Circle)shapes.Single(s => s.ID == "NEAR")));
            });
        }

        [Fact]
        public void AMovingStepIsDrawnLeftCapCentreRightCap()
        {
            Start("1-1-2");
            game.Run(g => CurrentFloor(g).Player.EnterFloor(CurrentFloor(g), new Vector2(1200, 300)));
            game.Frames(2);
            game.Run(g =>
            {
                Floor f = CurrentFloor(g);
                // The unlocked moving step on 1-1-2; its private plate gives where its left end is
                // drawn.
                MovableStep step = f.Gimmicks.OfType<MovableStep>().Single(s => !s.IsLocked);
                Plate plate = GameFixture.Private<Plate>(step, "mPlate");
                Color[] pixels = DrawAlone(g, step);
                Vector2 at = plate.Start - f.Camera.DrawBase;
                // yuka_moving_11, _12 and _13 differ in their green only.
                int[] greens = Enumerable.Range(0, 3).Select(i => (int)pixels[((int)at.Y + 16) * 800 + (int)at.X + 48 * i + 10].G).ToArray();
                Assert.Equal(new[] { 112, 160, 208 }, greens);
            });
        }

        [Fact]
        public void ShallowWaterIsDrawnOnlyDownToItsBottom()
        {
            Start("1-1-3");
            game.Run(g => CurrentFloor(g).Player.EnterFloor(CurrentFloor(g), new Vector2(800, 300)));
            game.Frames(2);
            game.Run(g =>
            {
                Floor f = CurrentFloor(g);
                Water water = f.Gimmicks.OfType<Water>().Single(w => w.TriggerID == "W1");
                // The still water waits at its low depth of 24, below a texture row 96 high.
                typeof(Water).GetField("_mWaterPos", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(water, Vector2.Zero);
                Color[] pixels = DrawAlone(g, water);
                Vector2 bottom = water.Pos - f.Camera.DrawBase + new Vector2(100, 0);
                // Twelve pixels above the water's bottom must be drawn and twelve below must stay
                // black, at 100 pixels in from Pos.X.
                Assert.NotEqual(Color.Black, pixels[((int)bottom.Y - 12) * 800 + (int)bottom.X]);
                Assert.Equal(Color.Black, pixels[((int)bottom.Y + 12) * 800 + (int)bottom.X]);
            });
        }
    }
}

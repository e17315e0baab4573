/*
 * A base class for objects on a floor. The constructor reads a motion XML script to get a
 * collision rectangle and a Sprite. Each Update applies gravity unless the token is flying, moves
 * position and angle by their velocities, and advances the sprite. Draw renders the sprite and, in
 * debug wire mode, outlines the collision rectangle. CompareTo sorts tokens by depth. Die, Revive,
 * Enable and Disable only toggle flags, while Remove also releases attached effects and looping
 * sound cues.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using MissionToDepths.Action.Token.Draw;
using Rectangle = Microsoft.Xna.Framework.Rectangle;
using MissionToDepths.Action.Token.Gimmick;
using MissionToDepths.Effect;

namespace MissionToDepths.Action.Token
{
    class Token : IComparable
    {
        private Floor mFloor;
        protected Sprite mSprite;
        private Rectangle mRect = Rectangle.Empty;
        private float mAlpha = 1.0f;
        private float mDepth;
        private float mSubDepth;
        private Vector2 mPos = Vector2.Zero;
        private Vector2 mV = Vector2.Zero;
        private float mAngle;
        private float mAngleV;
        private bool mIsFacingRight;
        private bool mIsDead;
        private bool mIsEnabled = true;
        private bool mIsRemoved;
        private bool mIsFlying;
        private bool mIsBodiless;
        /// <summary>
        /// This buffer exists only for tokens built with a non-empty name, and only the debug wire
        /// drawing in Draw uses it.
        /// </summary>
        private VertexBuffer vertexBuffer;

        /// <summary>
        /// These effects are also held in Game.Effects, and Remove takes them out of that list.
        /// </summary>
        protected LinkedList<Effect.Effect> Effects = new LinkedList<Effect.Effect>();

        /// <summary>
        /// Remove stops these cues immediately and empties the list.
        /// </summary>
        public LinkedList<Cue> LoopSECues = new LinkedList<Cue>();

        protected float prevDepth;

        public GameMain Game
        {
            get { return Floor.Game; }
        }

        public Scene.SceneAction Scene
        {
            get { return Floor.Scene; }
        }

        public Floor Floor
        {
            get { return mFloor; }
            protected set { mFloor = value; }
        }

        public Sprite Sprite
        {
            get { return mSprite; }
            protected set { mSprite = value; }
        }

        public Rectangle Rect
        {
            get { return mRect; }
            protected set { mRect = value; }
        }

        public float Alpha
        {
            get { return mAlpha; }
            // Values are clamped to 0..1, so 1.3 is stored as 1.0 and -0.2 as 0.
            protected set { mAlpha = Math.Min(1.0f, Math.Max(0.0f, value)); }
        }

        public float Depth
        {
            get { return mDepth; }
            protected set { mDepth = value; }
        }

        public float SubDepth
        {
            get { return mSubDepth; }
            protected set { mSubDepth = value; }
        }

        public Vector2 Pos
        {
            get { return mPos; }
            protected set { mPos = value; }
        }

        public Vector2 V
        {
            get { return mV; }
            protected set { mV = value; }
        }

        public float Angle
        {
            get { return mAngle; }
            protected set { mAngle = value; }
        }

        public float AngleV
        {
            get { return mAngleV; }
            protected set { mAngleV = value; }
        }

        public bool IsFacingRight
        {
            get { return mIsFacingRight; }
            private set { mIsFacingRight = value; }
        }

        public bool IsDead
        {
            get { return mIsDead; }
            private set { mIsDead = value; }
        }

        public bool IsEnabled
        {
            get { return mIsEnabled; }
            protected set { mIsEnabled = value; }
        }

        public bool IsRemoved
        {
            get { return mIsRemoved; }
            protected set { mIsRemoved = value; }
        }
        /// <summary>
        /// Tests the rectangle's centre against an 800-by-600 box centred at DrawBase + (400, 300),
        /// widened by half the rectangle's size. With Rect.Width 40, the horizontal gap must be
        /// under 420. Integer division drops odd halves.
        /// </summary>
        public bool IsInsideWindow
        {
            get {
                Vector2 camerabase = Floor.Camera.DrawBase + new Vector2(400, 300);
                Vector2 tokenpos = Pos + new Vector2(Rect.Center.X, Rect.Center.Y); 
                return Math.Abs((camerabase - tokenpos).X) < 400 + Rect.Width / 2 &&
                       Math.Abs((camerabase - tokenpos).Y) < 300 + Rect.Height / 2;
            }
        }

        public bool IsFlying
        {
            get { return mIsFlying; }
            protected set { mIsFlying = value; }
        }

        public bool IsBodiless
        {
            get { return mIsBodiless; }
            protected set { mIsBodiless = value; }
        }

        /// <summary>
        /// Returns the first positive depth reported by any Water gimmick, in gimmick order. If
        /// there is none it returns -1, so a reported depth of exactly 0 counts the same as being
        /// outside water.
        /// </summary>
        protected float CurrentDepth
        {
            get
            {
                foreach (var gimmick in Floor.Gimmicks)
                {
                    Water water;
                    if ((water = gimmick as Water) != null)
                    {
                        float depth;
                        if ((depth = water.GetCurrentDepth(this)) > 0)
                            return depth;
                    }
                }

                return -1;
            }
        }

        public Token(Floor floor, Vector2 pos, string name, bool isFacingRight)
        {
            Floor = floor;
            Pos = pos;
            IsFacingRight = isFacingRight;

            // A token built with an empty name keeps an empty Rect and a null Sprite, and Update
            // then skips the sprite step.
            if (name != "")
            {
                // XMLロード
                System.Xml.XmlDocument xml = new System.Xml.XmlDocument();
                // The path is relative, so the motion file is resolved from the process's working
                // directory.
                xml.Load("script/motion/" + name + ".xml");

                // 囲い矩形の定義
                System.Xml.XmlNode solidNode = xml.SelectNodes("/define/group/solid")[0];
                // Only the first solid node is used, and its rX/rY are offsets from Pos, not
                // absolute coordinates.
                Rect = new Rectangle(Convert.ToInt32(solidNode.Attributes["rX"].Value),
                                     Convert.ToInt32(solidNode.Attributes["rY"].Value),
                                     Convert.ToInt32(solidNode.Attributes["width"].Value),
                                     Convert.ToInt32(solidNode.Attributes["height"].Value));

                System.Xml.XmlNode spriteNode = xml.SelectNodes("/define/group/sprite")[0];
                System.Xml.XmlNodeList motionNode = xml.SelectNodes("/define/motion");
                System.Xml.XmlNodeList animeNode = xml.SelectNodes("/define/animescript");
                Sprite = new Sprite(spriteNode, motionNode, animeNode, this);
                // Five vertices let a line strip trace the four rectangle edges and return to the
                // start.
                vertexBuffer = new VertexBuffer(Floor.Game.GraphicsDevice, typeof(VertexPositionColor), 5, BufferUsage.None);
            }
        }

        public virtual void Update()
        {
            // Gravity changes V before Move adds V to Pos, so the new speed takes effect in the
            // same frame.
            if (!IsFlying) Fall();
            Move();
            if (Sprite != null) Sprite.Update();
        }

        public virtual void Draw(SpriteBatch spriteBatch)
        {
            // Each token opens and closes its own batch, so the debug primitives below are drawn
            // outside any SpriteBatch.
            spriteBatch.Begin();
            Sprite.Draw(spriteBatch, Alpha);
            spriteBatch.End();
            if (Floor.Scene.ActDebugManager != null)
            {
                if (Floor.Scene.ActDebugManager.WireCollision)
                {
                    // Horizontal offsets are mirrored when facing left. For example, Rect.X -10
                    // and Width 20 span x from -10 to +10 facing right, and from +10 to -10 facing
                    // left.
                    int asp = IsFacingRight ? 1 : -1;
                    VertexPositionColor[] drawVector = new VertexPositionColor[5];
                    drawVector[0] = new VertexPositionColor(new Vector3(Pos - Floor.Camera.DrawBase + new Vector2(asp * Rect.X, Rect.Y), 0), Color.Green);
                    drawVector[1] = new VertexPositionColor(new Vector3(Pos - Floor.Camera.DrawBase + new Vector2(asp * (Rect.X + Rect.Width), Rect.Y), 0), Color.Green);
                    drawVector[2] = new VertexPositionColor(new Vector3(Pos - Floor.Camera.DrawBase + new Vector2(asp * (Rect.X + Rect.Width), Rect.Y + Rect.Height), 0), Color.Green);
                    drawVector[3] = new VertexPositionColor(new Vector3(Pos - Floor.Camera.DrawBase + new Vector2(asp * Rect.X, Rect.Y + Rect.Height), 0), Color.Green);
                    // Repeating the first vertex closes the outline, and 5 vertices in a line
                    // strip give the 4 primitives drawn below.
                    drawVector[4] = drawVector[0];

                    vertexBuffer.SetData(drawVector);

                    Floor.Game.GraphicsDevice.SetVertexBuffer(vertexBuffer);
                    foreach (var pass in Floor.Game.BasicEffect.CurrentTechnique.Passes)
                    {
                        pass.Apply();
                        Floor.Game.GraphicsDevice.DrawPrimitives(PrimitiveType.LineStrip, 0, 4);
                    }
                    Sprite.ShapeDraw(Floor.Game.GraphicsDevice, Floor.Game.BasicEffect);
                }
            }
        }

        public int CompareTo(object obj)
        {
            if (obj == null)
            {
                throw new ArgumentNullException();
            }

            if (!(obj is Token))
            {
                throw new ArgumentException();
            }

            // The comparison is negated, so a higher Depth sorts first (0.9 before 0.5), and ties
            // sort by higher SubDepth first.
            int ret = -Depth.CompareTo((obj as Token).Depth);
            if (ret != 0)
                return ret;
            else
                return -SubDepth.CompareTo((obj as Token).SubDepth);
        }

        virtual protected void Move()
        {
            Pos += V;
            Angle += AngleV;
        }

        virtual protected void Fall()
        {
            // Gravity is added and the result capped at FALL_MAX. The cap only limits downward
            // speed, so upward (negative) velocities pass through unchanged.
            V = new Vector2(V.X, Math.Min(V.Y + Constants.Dict["GRAVITY"], Constants.Dict["FALL_MAX"]));
        }

        /// <summary>
        /// Dying only sets the flag. Effects and cues stay attached until Remove is called.
        /// </summary>
        virtual protected void Die()
        {
            IsDead = true;
        }

        /// <summary>
        /// Both lists are cleared after being released, so calling Remove again releases nothing
        /// more.
        /// </summary>
        protected void Remove()
        {
            IsRemoved = true;
            foreach (var effect in Effects)
                Game.Effects.Remove(effect);
            Effects.Clear();
            foreach (var seCue in LoopSECues)
                seCue.Stop(AudioStopOptions.Immediate);
            LoopSECues.Clear();
        }

        virtual protected void Turn(bool isFacingRight)
        {
            IsFacingRight = isFacingRight;
        }

        virtual public void TouchedByPlayer(Player player, Shape shape) { }

        virtual public void TouchedByDrop(Drop.Drop drop, Shape shape) { }

        protected void Revive()
        {
            IsDead = false;
        }

        public void Enable()
        {
            IsEnabled = true;
        }

        public void Disable()
        {
            IsEnabled = false;
        }
    }
}

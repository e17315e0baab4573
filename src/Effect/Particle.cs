/*
 * Reads particle definitions from the XML files in script/particle into a static table keyed by
 * file name, so LoadDefinitions must run before particles are created for the definitions to
 * apply. A particle whose name matches a definition takes its texture folder, blend, motion and
 * timeline from it; otherwise the name itself is the texture folder and the caller's blend is
 * used. Each Update spins the particle, moves it along an elliptical orbit, grows or shrinks the
 * orbit and advances a frame counter, and it dies once the timeline ends. Draw maps the counter
 * through the loop rules, interpolates alpha and scale between keyframes, picks a texture frame
 * and positions the particle from its origin or its parent, minus the camera offset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using System.Xml;
using MissionToDepths.Scene;
using System.IO;

namespace MissionToDepths.Effect
{
    /// <summary>
    /// エフェクトのパーティクル（と書くのが間違っているようには思えず）
    /// </summary>
    class Particle : EffectToken
    {
        /// <summary>
        /// Used by Initialize to load textures and by Draw to find the current scene's camera.
        /// </summary>
        private GameMain Game;
        /// <summary>
        /// Set only in follow mode; the particle's position and angle then track the parent on
        /// every frame.
        /// </summary>
        private Effect Parent;

        private Vector2 Origin = Vector2.Zero;
        /// <summary>
        /// One texture per file in the particle's folder, in ordinal name order; a keyframe's Frame
        /// indexes this list.
        /// </summary>
        private List<Texture2D> Textures = new List<Texture2D>();
        private Vector2 TextureOrigin = Vector2.Zero;

        /// <summary>
        /// Semi-axes of the elliptical orbit around Origin or the parent: X horizontal, Y vertical.
        /// </summary>
        private Vector2 Radius = Vector2.Zero;

        private float mRotAngle;
        private float mRevAngle;

        /// <summary>
        /// Per-frame increments for the spin angle, orbit angle and radius; RadV itself changes by
        /// RadAccel every frame.
        /// </summary>
        private float RotV;
        private float RevV;
        private float RadAccel;
        private float RadV;

        /// <summary>
        /// Raw frame count; it only advances when a timeline exists.
        /// </summary>
        private int Counter;

        /// <summary>
        /// When true, Draw skips the camera offset, so the particle stays fixed on screen.
        /// </summary>
        private bool IsAbsolute
        {
            get
            {
                if (this.Parent == null)
                    return false;
                else
                    return this.Parent.IsAbsolute;
            }
        }
        public Vector2 Pos
        {
            get
            {
                // With a parent, RelPos is rotated by the parent's angle: RelPos (10,0) with
                // Parent.Angle π/2 becomes (0,10) before Parent.Pos is added.
                if (Parent == null) return Origin + RelPos;
                else return Parent.Pos + new Vector2(RelPos.X * (float)Math.Cos(Parent.Angle) - RelPos.Y * (float)Math.Sin(Parent.Angle), RelPos.X * (float)Math.Sin(Parent.Angle) + RelPos.Y * (float)Math.Cos(Parent.Angle));
            }
        }
        private Vector2 RelPos
        {
            // A point on the ellipse: Radius (20,10) at RevAngle 0 gives (20,0), and at π/2 gives
            // about (0,10).
            get { return new Vector2(Radius.X * (float)Math.Cos((double)RevAngle), Radius.Y * (float)Math.Sin((double)RevAngle)); }
        }
        private float RotAngle
        {
            get { return this.mRotAngle; }
            // C#'s % keeps the sign of the left operand, so negative angles stay between -2π and 0
            // instead of being brought into 0 to 2π.
            set { mRotAngle = value % (float)(2 * Math.PI); }
        }
        private float RevAngle
        {
            get { return this.mRevAngle; }
            set { mRevAngle = value % (float)(2 * Math.PI); }
        }

        /// <summary>
        /// Maps the raw Counter onto timeline time. Example with LoopStart 10, LoopEnd 30 (LoopTime
        /// 20) and LoopNum 2: Counter 5 gives 5, 35 gives 15, and 55 (past 10 + 20 * 2) gives 55 -
        /// 20 = 35, which runs on into the part after the loop. LoopTime must be above zero once
        /// Counter passes LoopStart, because the last line divides by it.
        /// </summary>
        private int ActualCounter
        {
            get
            {
                //アニメーションのループ構文

                if (!this.TimeKey.HasValue)
                    return 0;
                if (Counter <= this.TimeKey.Value.LoopStart)
                    return Counter;
                if (this.TimeKey.Value.LoopNum != -1)
                {
                    if (Counter > this.TimeKey.Value.LoopStart + this.TimeKey.Value.LoopTime * this.TimeKey.Value.LoopNum)
                        return Counter - this.TimeKey.Value.LoopTime * (this.TimeKey.Value.LoopNum - 1);
                }
                return (Counter - this.TimeKey.Value.LoopStart) % this.TimeKey.Value.LoopTime + this.TimeKey.Value.LoopStart;
            }
        }
        /// <summary>
        /// Shared by all particles and filled once by LoadDefinitions.
        /// </summary>
        private static System.Collections.Generic.Dictionary<string, ParticleDefinition> Definitions = new Dictionary<string, ParticleDefinition>();
        private static Random Rand = new Random();

        /// <summary>
        /// Without a timeline, Counter never moves, Draw uses frame 0 with alpha 1 and scale 1, and
        /// Update never calls Die.
        /// </summary>
        private TimeKey? TimeKey = null;

        /// <summary>
        /// 初期化
        /// </summary>
        public Particle(GameMain game, BlendState blend, string name, Vector2 origin, string id)
        {
            this.Origin = origin;
            ID = id;
            Initialize(game, blend, name);
        }
        public Particle(GameMain game, BlendState blend, string name, Vector2 origin)
        {
            this.Origin = origin;
            Initialize(game, blend, name);
        }
        /// <summary>
        /// RotAngle is set before Initialize, which does not touch it, so the starting spin
        /// survives.
        /// </summary>
        public Particle(GameMain game, BlendState blend, string name, Vector2 origin, float angle, string id)
        {
            ID = id;
            this.Origin = origin;
            RotAngle = angle;
            Initialize(game, blend, name);
        }

        /// <summary>
        /// 親に依存する初期化
        /// </summary>
        public Particle(GameMain game, Effect parent, bool followMode, BlendState blend, string name, float revAngle)
        {
            if (parent != null)
                this.ID = parent.ID;
            Initialize(game, blend, name);

            RevAngle = revAngle;
            RotAngle = revAngle;

            if (followMode)
                Parent = parent;
            else
            {
                // Non-follow mode computes the rotated offset once into Origin and adds the
                // parent's angle to RotAngle once, so later moves of the parent do not affect the
                // particle.
                Origin = parent.Pos + new Vector2(RelPos.X * (float)Math.Cos(parent.Angle) - RelPos.Y * (float)Math.Sin(parent.Angle), RelPos.X * (float)Math.Sin(parent.Angle) + RelPos.Y * (float)Math.Cos(parent.Angle));
                RotAngle += parent.Angle;
            }
        }

        /// <summary>
        /// パーティクルを定義の検索から初期化
        /// </summary>
        private void Initialize(GameMain game, BlendState blend, string name)
        {
            Game = game;

            string texName = name;
            if (Definitions.ContainsKey(name))
            {
                texName = Definitions[name].TextureName;
                this.blendState = Definitions[name].BlendState;

                RadV = Definitions[name].RadSpeed;
                RadAccel = Definitions[name].RadAccel;
                if (Definitions[name].DistType == DistributionType.None)
                    Radius = Definitions[name].Radius;
                else
                {
                    // Only the X radius is sampled. Y is scaled to keep the ellipse's shape: a
                    // defined Radius (20,10) with a sample of 30 becomes (30,15).
                    float r = CalcDistribution(Definitions[name].DistType, Definitions[name].DistParameter, Definitions[name].Radius.X);
                    Radius = new Vector2(r, Definitions[name].Radius.Y / Definitions[name].Radius.X * r);
                }

                TextureOrigin = Definitions[name].TextureOrigin;
                TimeKey = Definitions[name].TimeKey;

                RotV = CalcSpeed(Definitions[name].RotDirection, Definitions[name].RotSpeed);
                RevV = CalcSpeed(Definitions[name].RevDirection, Definitions[name].RevSpeed);
            }
            else
                this.blendState = blend;
            string[] paths = Directory.GetFiles("Content/Particle/" + texName);
            // Directory.GetFiles returns no set order, so sorting makes the frame indices used by
            // keyframes stable.
            Array.Sort(paths, StringComparer.Ordinal);
            for (int i = 0; i < paths.Count(); i++)
                Textures.Add(game.CurrentScene.Content.Load<Texture2D>("Particle/" + texName + "/" + Path.GetFileNameWithoutExtension(paths[i])));
        }

        public override void Update()
        {
            RotAngle += RotV;
            RevAngle += RevV;

            if (Radius.X == 0)
                Radius.Y += RadV;
            else
            {
                // Y grows in proportion to Y/X before X changes, which keeps the ellipse's shape.
                // Example: (20,10) with RadV 2 becomes (22,11). A zero X radius would leave no
                // ratio, so only Y grows then.
                Radius.Y += RadV * Radius.Y / Radius.X;
                Radius.X += RadV;
            }
            // Acceleration is applied after the radius step, so it first affects the next frame.
            RadV += RadAccel;

            if (TimeKey.HasValue)
            {
                Counter++;
                // LoopNum -1 loops forever: reaching LoopEnd jumps back to LoopStart, so the
                // particle never dies here.
                if (TimeKey.Value.LoopNum == -1)
                {
                    // LoopNum -1 never reaches the death check, so an endlessly looping particle
                    // has to be removed some other way.
                    if (Counter >= TimeKey.Value.LoopEnd)
                        Counter = TimeKey.Value.LoopStart;
                }
                else
                {
                    // Total life is the frames before the loop, plus the loop repeats, plus the
                    // frames after LoopEnd. With LoopStart 10, LoopTime 20, LoopNum 2, LoopEnd 30
                    // and a last keyframe at 40, it dies when Counter reaches 10 + 40 + 10 = 60.
                    if (Counter >= TimeKey.Value.LoopStart + TimeKey.Value.LoopTime * TimeKey.Value.LoopNum + TimeKey.Value.EndTime - TimeKey.Value.LoopEnd)
                        Die();
                }
            }
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            int frame = 0;
            Vector2 scale = Vector2.One;
            float alpha = 1;

            if (TimeKey.HasValue)
            {
                // The timeline needs at least one keyframe, and its last keyframe must not be
                // earlier than any mapped counter, or this walk indexes past the list.
                ParticleKeyFrame preKey = TimeKey.Value.KeyFrames[0], nextKey = TimeKey.Value.KeyFrames[0];
                int counter = ActualCounter;
                int i = 1;
                // Stops at the first keyframe whose Time is not below the counter, leaving preKey
                // as the one before it.
                while (counter > nextKey.Time)
                {
                    preKey = nextKey;
                    nextKey = TimeKey.Value.KeyFrames[i];
                    i++;
                }

                // Example: preKey at Time 10 with alpha 1 and nextKey at Time 20 with alpha 0;
                // counter 15 gives point 0.5 and alpha 0.5. When both keys are the same, the guard
                // sets point to 0 instead of dividing by zero.
                float point = nextKey.Time - preKey.Time == 0 ? 0 : (float)(counter - preKey.Time) / (float)(nextKey.Time - preKey.Time);
                alpha = (nextKey.Alpha - preKey.Alpha) * point + preKey.Alpha;
                scale = (nextKey.Scale - preKey.Scale) * point + preKey.Scale;
                // Frames are not interpolated: the earlier key's frame is held until the next key
                // is reached.
                frame = preKey.Frame;
            }

            Vector2 drawPos = this.Pos;
            if (!this.IsAbsolute)
            {
                // The camera offset is only subtracted in an action scene; in any other scene,
                // world and screen positions are the same.
                SceneAction scene = Game.CurrentScene as SceneAction;
                if (scene != null)
                {
                    drawPos = this.Pos - scene.CurrentFloor.Camera.DrawBase;
                }
            }
            // A follow-mode particle adds the parent's current angle each frame, while a
            // non-follow particle already carries the parent's angle in RotAngle.
            float angle = Parent == null ? RotAngle : RotAngle + Parent.Angle;
            spriteBatch.Draw(Textures[frame], drawPos, null, Color.White * alpha, angle, TextureOrigin, scale, SpriteEffects.None, 0);
        }

        /// <summary>
        /// script\particle の定義ファイルを読み込む
        /// </summary>
        public static void LoadDefinitions()
        {
            foreach (string path in Directory.GetFiles("script/particle"))
                LoadDefinition(path);
        }

        private static void LoadDefinition(string path)
        {
            // The file name without ".xml" becomes the name that particles pass to their
            // constructors.
            string name = Path.GetFileName(path).Replace(".xml", "");

            XmlDocument def = new XmlDocument();
            def.Load(path);
            // Dictionary.Add throws on a duplicate name, so loading the same folder twice raises
            // ArgumentException.
            Definitions.Add(name, new ParticleDefinition(def));
        }

        private static float CalcSpeed(Direction direction, float speed)
        {
            switch (direction)
            {
                case Direction.CW: return speed;
                case Direction.CCW: return -speed;
                // Picks either direction with equal odds, once per particle, at creation.
                case Direction.Random: if (Rand.Next(2) == 0) return speed; else return -speed;
                default: return speed;
            }
        }

        private static float CalcDistribution(DistributionType type, float parameter, float center)
        {
            switch (type)
            {
                case DistributionType.Gauss: return CalcGauss(center, parameter);
                case DistributionType.Uniform: return CalcUniform(center, parameter);
                default: return center;
            }
        }

        private static float CalcGauss(float center, float sigma)
        {
            double u1 = Rand.NextDouble();
            double u2 = Rand.NextDouble() * Math.PI * 2;
            // Box–Muller transform: sqrt(-2 ln u1) times sin of a uniform angle gives a standard
            // normal sample, which is then scaled by sigma and shifted to center.
            double g1 = Math.Sqrt(-2 * Math.Log(u1));
            double g2 = Math.Sin(u2);

            return (float)(g1 * g2) * sigma + center;
        }

        private static float CalcUniform(float center, float band)
        {
            // Returns a value in [center - band/2, center + band/2): center 20 with band 10 gives
            // 15 up to 25.
            return band * (float)(Rand.NextDouble() - 0.5) + center;
        }
    }

    struct ParticleKeyFrame
    {
        public int Time;
        public float Alpha;
        public Vector2 Scale;
        public int Frame;

        /// <summary>
        /// A keyframe without a Frame attribute keeps the previous keyframe's frame; the first
        /// keyframe defaults to 0. Time, Alpha, ScaleX and ScaleY are required.
        /// </summary>
        public ParticleKeyFrame(XmlNode node, ParticleKeyFrame? prev)
        {
            Time = Convert.ToInt32(node.Attributes["Time"].Value);
            Alpha = Convert.ToSingle(node.Attributes["Alpha"].Value);
            Scale = new Vector2(Convert.ToSingle(node.Attributes["ScaleX"].Value), Convert.ToSingle(node.Attributes["ScaleY"].Value));
            if (node.Attributes.GetNamedItem("Frame") != null)
                Frame = Convert.ToInt32(node.Attributes["Frame"].Value);
            else if (prev == null)
                Frame = 0;
            else
                Frame = prev.Value.Frame;
        }
    }

    struct TimeKey
    {
        public int LoopNum;
        public int LoopStart, LoopEnd;
        public int LoopTime { get { return LoopEnd - LoopStart; } }

        /// <summary>
        /// The time of the last keyframe, or 0 when there are none; Update uses it to measure the
        /// part of the timeline after LoopEnd.
        /// </summary>
        public int EndTime { get { return KeyFrames.Count == 0 ? 0 : KeyFrames[KeyFrames.Count - 1].Time; } }

        public List<ParticleKeyFrame> KeyFrames;

        /// <summary>
        /// Keyframes are read in document order, and each one receives its predecessor so that a
        /// missing Frame is inherited. LoopNum is required. A missing LoopStart or LoopEnd defaults
        /// to the first or last keyframe's time, so by default the whole timeline loops.
        /// </summary>
        public TimeKey(XmlNode node)
        {
            XmlNodeList keyFrames = node.SelectNodes("keyFrame");
            KeyFrames = new List<ParticleKeyFrame>();
            for (int i = 0; i < keyFrames.Count; i++)
            {
                if (i == 0)
                    KeyFrames.Add(new ParticleKeyFrame(keyFrames[i], null));
                else
                    KeyFrames.Add(new ParticleKeyFrame(keyFrames[i], KeyFrames[i - 1]));
            }

            if (node.Attributes.GetNamedItem("LoopNum") == null)
                throw new NotSupportedException("Can not find LoopNum definition!");

            LoopNum = Convert.ToInt32(node.Attributes["LoopNum"].Value);
            if (KeyFrames.Count == 0)
            {
                LoopStart = 0;
                LoopEnd = 0;
            }
            else
            {
                LoopStart = node.Attributes.GetNamedItem("LoopStart") != null ? Convert.ToInt32(node.Attributes["LoopStart"].Value) : KeyFrames[0].Time;
                LoopEnd = node.Attributes.GetNamedItem("LoopEnd") != null ? Convert.ToInt32(node.Attributes["LoopEnd"].Value) : KeyFrames[KeyFrames.Count - 1].Time;
            }
        }
    }

    struct ParticleDefinition
    {
        public string TextureName;
        public BlendState BlendState;
        public Vector2 TextureOrigin;
        public TimeKey TimeKey;

        public float RadSpeed;
        public float RadAccel;
        public float RotSpeed;
        public Direction RotDirection;
        public float RevSpeed;
        public Direction RevDirection;

        public Vector2 Radius;
        public DistributionType DistType;
        public float DistParameter;

        /// <summary>
        /// timeKey, texture and origin must each appear exactly once, or NotSupportedException is
        /// thrown; every other element is optional and keeps the default set below.
        /// </summary>
        public ParticleDefinition(XmlDocument doc)
        {
            XmlNodeList nodes;

            if ((nodes = doc.SelectNodes("particle/timeKey")).Count != 1)
                throw new NotSupportedException("Can not find TimeKey definition!");
            TimeKey = new TimeKey(nodes[0]);

            RadSpeed = 0; RadAccel = 0; RotSpeed = 0; RevSpeed = 0; Radius = Vector2.Zero; DistType = DistributionType.None; DistParameter = 0;
            RotDirection = Direction.CW; RevDirection = Direction.CW;

            if ((nodes = doc.SelectNodes("particle/texture")).Count != 1)
                throw new NotSupportedException("Can not find TextureName definition!");
            TextureName = nodes[0].InnerText;
            if ((nodes = doc.SelectNodes("particle/origin")).Count != 1)
                throw new NotSupportedException("Can not find TextureOrigin definition!");
            TextureOrigin = new Vector2(Convert.ToSingle(nodes[0].Attributes["X"].Value), Convert.ToSingle(nodes[0].Attributes["Y"].Value));
            BlendState = BlendState.Additive;
            // Blend text other than Add or Alpha leaves the Additive default in place.
            if ((nodes = doc.SelectNodes("particle/blend")).Count > 0)
            {
                switch (nodes[0].InnerText)
                {
                    case "Add":
                        BlendState = BlendState.Additive;
                        break;
                    case "Alpha":
                        BlendState = BlendState.AlphaBlend;
                        break;
                    default: break;
                }
            }

            if ((nodes = doc.SelectNodes("particle/motion/radSpeed")).Count > 0)
                RadSpeed = Convert.ToSingle(nodes[0].InnerText);
            if ((nodes = doc.SelectNodes("particle/motion/radAccel")).Count > 0)
                RadAccel = Convert.ToSingle(nodes[0].InnerText);
            if ((nodes = doc.SelectNodes("particle/motion/rotSpeed")).Count > 0)
                RotSpeed = Convert.ToSingle(nodes[0].InnerText);
            if ((nodes = doc.SelectNodes("particle/motion/revSpeed")).Count > 0)
                RevSpeed = Convert.ToSingle(nodes[0].InnerText);
            if ((nodes = doc.SelectNodes("particle/motion/radius")).Count > 0)
            {
                Radius = new Vector2(Convert.ToSingle(nodes[0].Attributes["X"].Value), Convert.ToSingle(nodes[0].Attributes["Y"].Value));
                nodes = nodes[0].ChildNodes;
                // Each gauss or uniform child overwrites the one before it, so the last one listed
                // is used.
                foreach (XmlNode n in nodes)
                {
                    if (n.Name == "gauss")
                    {
                        DistType = DistributionType.Gauss;
                        DistParameter = Convert.ToSingle(n.Attributes["Sigma"].Value);
                    }
                    else if (n.Name == "uniform")
                    {
                        DistType = DistributionType.Uniform;
                        DistParameter = Convert.ToSingle(n.Attributes["Band"].Value);
                    }
                }
            }
            if ((nodes = doc.SelectNodes("particle/motion/rotDirection")).Count > 0)
            {
                switch (nodes[0].InnerText)
                {
                    case "cw": RotDirection = Direction.CW; break;
                    case "ccw": RotDirection = Direction.CCW; break;
                    // Any text other than cw or ccw, including an empty value, selects a random
                    // direction per particle.
                    default: RotDirection = Direction.Random; break;
                }
            }
            if ((nodes = doc.SelectNodes("particle/motion/revDirection")).Count > 0)
            {
                switch (nodes[0].InnerText)
                {
                    case "cw": RevDirection = Direction.CW; break;
                    case "ccw": RevDirection = Direction.CCW; break;
                    default: RevDirection = Direction.Random; break;
                }
            }
        }
    }
}

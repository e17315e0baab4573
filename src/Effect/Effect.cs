/*
 * Plays timed visual effects described by XML files. LoadDefinitions reads every file in
 * script/effect into a shared dictionary keyed by file name, and it must run before any Effect is
 * constructed. Each Update fires the keyframes whose Time equals ActualCounter, which enqueue
 * particles, child effects or creators on game.CreateEffects, then advances Counter through the
 * definition's loop. An effect either follows a parent effect or token, rebuilding Pos from it on
 * every read, or fixes its Origin at creation.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Xml;
using System.IO;
using MissionToDepths.Action.Token;

namespace MissionToDepths.Effect
{
    class Effect : EffectToken
    {
        public bool IsAbsolute
        {
            get
            {
                return mIsAbsolute;
            }
            private set
            {
                mIsAbsolute = value;
            }
        }

        public GameMain Game
        {
            get
            {
                return mGame;
            }
            private set
            {
                this.mGame = value;
            }
        }

        /// <summary>
        /// A parent effect takes precedence over a parent token. Without follow mode both stay null
        /// and RelPos stays zero, so Pos is the Origin fixed in Initialize.
        /// </summary>
        public Vector2 Pos
        {
            get
            {
                if (Parent == null && ParentToken == null)
                    return Origin + RelPos;
                else if (Parent != null)
                    return Parent.Pos + RelPos;
                else
                    return ParentToken.Pos + RelPos;
            }
        }

        public float Angle
        {
            get
            {
                return mAngle;
            }
            private set
            {
                mAngle = value;
            }
        }

        /// <summary>
        /// Origin is set only without follow mode; RelPos is set only with it.
        /// </summary>
        private Vector2 Origin = Vector2.Zero;
        private Vector2 RelPos = Vector2.Zero;
        private string Name = "";

        private bool mIsAbsolute;
        private GameMain mGame;
        private Effect Parent;
        private Action.Token.Token ParentToken;
        private float mAngle;

        /// <summary>
        /// Frames since start; Update winds it back to LoopStart for infinite loops.
        /// </summary>
        private int Counter;
        /// <summary>
        /// Maps Counter to a timeline time. With LoopStart 10, LoopEnd 30 and LoopNum 2, Counter 25
        /// gives 25 and 35 gives 15 in the second pass. From 50 on the tail continues at Counter −
        /// 20, so 50 gives 30 and 60 gives 40.
        /// </summary>
        private int ActualCounter
        {
            get
            {
                if (Counter <= Definitions[Name].LoopStart)//ループスタート前
                {
                    return Counter;
                }
                else//ループ中 or ループ終了
                {
                    if (Definitions[Name].LoopNum != -1)//有限ループ終了
                        if (Counter >= Definitions[Name].LoopTime * (Definitions[Name].LoopNum) + Definitions[Name].LoopStart)
                            return Counter - Definitions[Name].LoopTime * (Definitions[Name].LoopNum - 1);
                    return ((Counter - Definitions[Name].LoopStart) % Definitions[Name].LoopTime) + Definitions[Name].LoopStart;
                }
            }
        }

        /// <summary>
        /// Calling LoadDefinitions twice throws on the first repeated name, since Dictionary.Add
        /// rejects existing keys.
        /// </summary>
        private static Dictionary<string, EffectDefinition> Definitions = new Dictionary<string, EffectDefinition>();

        public static void LoadDefinitions()
        {
            foreach (string path in Directory.GetFiles("script/effect"))
                LoadDefinition(path);
        }

        private static void LoadDefinition(string path)
        {
            // Replace strips ".xml", so "kabe.xml" is stored as "kabe".
            string name = Path.GetFileName(path).Replace(".xml", "");
            XmlDocument doc = new XmlDocument();
            doc.Load(path);
            Definitions.Add(name, new EffectDefinition(doc));
        }

        /// <summary>
        /// Only this constructor sets ID directly. The IsAbsolute assigned in these three
        /// constructors is then replaced in Initialize by the definition's value.
        /// </summary>
        public Effect(GameMain game, string name, Vector2 pos, string id)
        {
            ID = id;
            IsAbsolute = true;
            Initialize(game, null, null, false, name, pos, 0.0f);
        }

        public Effect(GameMain game, string name, Vector2 pos)
        {
            IsAbsolute = true;
            Initialize(game, null, null, false, name, pos, 0.0f);
        }

        public Effect(GameMain game, string name, Vector2 pos, float rotAngle)
        {
            IsAbsolute = true;
            Initialize(game, null, null, false, name, pos, rotAngle);
        }

        /// <summary>
        /// Passing both a parent effect and a parent token throws; passing neither places the
        /// effect at relPos.
        /// </summary>
        public Effect(GameMain game, Effect parent, Action.Token.Token parentToken, bool followMode, string name, Vector2 relPos)
        {
            if (parent != null && parentToken != null)
                throw new ArgumentException();
            Initialize(game, parent, parentToken, followMode, name, relPos, 0.0f);
        }

        public Effect(GameMain game, Effect parent, Action.Token.Token parentToken, bool followMode, string name, Vector2 relPos, float rotAngle)
        {
            if (parent != null && parentToken != null)
                throw new ArgumentException();
            Initialize(game, parent, parentToken, followMode, name, relPos, rotAngle);
        }

        /// <summary>
        /// Polar form: radius 10 and revAngle π/2 give an offset of about (0, 10).
        /// </summary>
        public Effect(GameMain game, Effect parent, Action.Token.Token parentToken, bool followMode, string name, float radius, float revAngle)
        {
            if (parent != null && parentToken != null)
                throw new ArgumentException();
            Initialize(game, parent, parentToken, followMode, name, new Vector2((float)(radius * Math.Cos(revAngle)), (float)(radius * Math.Sin(revAngle))), 0.0f);
        }

        public Effect(GameMain game, Effect parent, Action.Token.Token parentToken, bool followMode, string name, float radius, float revAngle, float rotAngle)
        {
            if (parent != null && parentToken != null)
                throw new ArgumentException();
            Initialize(game, parent, parentToken, followMode, name, new Vector2((float)(radius * Math.Cos(revAngle)), (float)(radius * Math.Sin(revAngle))), rotAngle);
        }

        /// <summary>
        /// Only a parent effect passes on its ID. An unknown name throws KeyNotFoundException at
        /// the lookup at the end.
        /// </summary>
        private void Initialize(GameMain game, Effect parent, Action.Token.Token parentToken, bool followMode, string name, Vector2 relPos, float rotAngle)
        {
            if (parent != null)
                this.ID = parent.ID;
            this.Game = game;
            this.Angle = rotAngle;
            if (followMode)
            {
                this.ParentToken = parentToken;
                this.Parent = parent;
                this.RelPos = relPos;
            }
            else
            {
                if (parent != null)
                    this.Origin = parent.Pos + relPos;
                else if (parentToken != null)
                    this.Origin = parentToken.Pos + relPos;
                else
                    this.Origin = relPos;
            }

            this.Name = name;
            IsAbsolute = Definitions[Name].IsAbsolute;
        }

        public override void Update()
        {
            // Every keyframe whose Time matches fires in list order. Counter advances afterwards,
            // so time-0 keyframes fire on the first Update.
            foreach (EffectKeyFrame key in Definitions[Name].KeyFrames)
            {
                if (key.Time == ActualCounter)
                    key.Create(Game, this);
            }
            this.Counter++;
            // Infinite loops jump back to LoopStart on reaching LoopEnd, which ActualCounter maps to
            // LoopStart anyway, so each loop fires its keyframes once. A finite effect dies after its
            // loops plus the tail past LoopEnd. LoopStart 10, LoopEnd 30, LoopNum 2 and EndTime 40
            // give a limit of 60, and keyframes at time 40 still fire.
            if (Definitions[Name].LoopNum == -1)//無限ループ中
            {
                if (Counter >= Definitions[Name].LoopEnd)
                    Counter = Definitions[Name].LoopStart;
            }
            else//有限ループ中 or ループ終了
            {
                if (Counter > Definitions[Name].LoopStart + Definitions[Name].LoopTime * Definitions[Name].LoopNum + Definitions[Name].EndTime - Definitions[Name].LoopEnd)
                    this.Die();
            }
        }
    }

    struct EffectKeyFrame
    {
        public KeyFrameType Type;
        public int Time;
        public string Name;
        public Vector2 Pos;
        public bool IsFollowMode;
        /// <summary>
        /// Kept only for the creator types and handed whole to Creator when the keyframe fires.
        /// </summary>
        private XmlNode CreatorNode;

        public EffectKeyFrame(int time, XmlNode node)
        {
            this.Type = KeyFrameType.Particle;
            this.Time = time;
            this.Name = "";
            this.Pos = Vector2.Zero;
            this.IsFollowMode = false;
            this.CreatorNode = null;
            // Every child element needs a Name attribute, and an X attribute needs a matching Y.
            // Element names outside the four cases still give a Particle keyframe.
            this.Name = node.Attributes["Name"].Value;
            switch (node.Name)
            {
                case "particle":
                    if (node.Attributes.GetNamedItem("X") != null)
                        this.Pos = new Vector2(Convert.ToSingle(node.Attributes["X"].Value), Convert.ToSingle(node.Attributes["Y"].Value));
                    break;
                case "effect":
                    if (node.Attributes.GetNamedItem("X") != null)
                        this.Pos = new Vector2(Convert.ToSingle(node.Attributes["X"].Value), Convert.ToSingle(node.Attributes["Y"].Value));
                    if (node.Attributes.GetNamedItem("Follow") != null)
                        this.IsFollowMode = node.Attributes["Follow"].Value == "true";
                    this.Type = KeyFrameType.Effect;
                    break;
                case "particleCreator":
                    this.Type = KeyFrameType.ParticleCreator;
                    this.CreatorNode = node;
                    if (node.Attributes.GetNamedItem("Follow") != null)
                        this.IsFollowMode = node.Attributes["Follow"].Value == "true";
                    break;
                case "effectCreator":
                    this.Type = KeyFrameType.EffectCreator;
                    this.CreatorNode = node;
                    if (node.Attributes.GetNamedItem("Follow") != null)
                        this.IsFollowMode = node.Attributes["Follow"].Value == "true";
                    break;
            }

        }

        public void Create(GameMain game, Effect effect)
        {
            switch (Type)
            {
                case KeyFrameType.Particle:
                    // The keyframe offset is rotated by effect.Angle before it is added to
                    // effect.Pos, so (10, 0) at angle π/2 lands about (0, 10) away. The particle
                    // also takes the angle and the ID.
                    game.CreateEffects.Enqueue(new Particle(game, BlendState.Additive, Name, effect.Pos + new Vector2(Pos.X * (float)Math.Cos(effect.Angle) - Pos.Y * (float)Math.Sin(effect.Angle), Pos.X * (float)Math.Sin(effect.Angle) + Pos.Y * (float)Math.Cos(effect.Angle)), effect.Angle, effect.ID));
                    return;
                case KeyFrameType.Effect:
                    // The child uses this effect as its parent, so it inherits the ID and, in
                    // follow mode, tracks this effect's position. Its own angle is 0.
                    game.CreateEffects.Enqueue(new MissionToDepths.Effect.Effect(game, effect, null, IsFollowMode, Name, this.Pos));
                    return;
                case KeyFrameType.ParticleCreator:
                case KeyFrameType.EffectCreator:
                    game.CreateEffects.Enqueue(new Creator(game, effect, CreatorNode));
                    return;
            }
        }
    }

    struct EffectDefinition
    {
        public int LoopTime
        {
            get { return LoopEnd - LoopStart; }
        }

        public bool IsAbsolute;

        /// <summary>
        /// -1 loops forever; any other value is the number of loop passes.
        /// </summary>
        public int LoopNum;
        public int LoopStart;
        public int LoopEnd;
        public int EndTime;

        public List<EffectKeyFrame> KeyFrames;

        /// <summary>
        /// Requires exactly one effect/absolute element, at least one effect/timeLine/keyFrame and
        /// exactly one effect/timeLine, and throws NotSupportedException otherwise.
        /// </summary>
        public EffectDefinition(XmlDocument doc)
        {
            XmlNodeList nodes = doc.SelectNodes("effect/absolute");
            if ((nodes = doc.SelectNodes("effect/absolute")).Count != 1)
                throw new NotSupportedException("Can not find IsAbsolute definition!");
            this.IsAbsolute = nodes[0].InnerText == "true";
            if ((nodes = doc.SelectNodes("effect/timeLine/keyFrame")).Count == 0)
                throw new NotSupportedException("Can not find KeyFrame definition!");
            // Taken from the last keyFrame in document order, not the largest Time.
            this.EndTime = Convert.ToInt32(nodes[nodes.Count - 1].Attributes["Time"].Value);
            this.KeyFrames = new List<EffectKeyFrame>();
            foreach (XmlNode n in nodes)
            {
                int time = Convert.ToInt32(n.Attributes["Time"].Value);
                // Every child of a keyFrame becomes a keyframe stamped with that keyFrame's Time.
                XmlNodeList keys = n.ChildNodes;
                for (int i = 0; i < keys.Count; i++)
                    this.KeyFrames.Add(new EffectKeyFrame(time, keys[i]));
            }

            if ((nodes = doc.SelectNodes("effect/timeLine")).Count != 1)
                throw new NotSupportedException("Can not find TimeLine definition!");
            this.LoopNum = Convert.ToInt32(nodes[0].Attributes["LoopNum"].Value);
            this.LoopStart = 0;
            // Without LoopStart or LoopEnd, the loop covers the whole timeline from 0 to EndTime.
            this.LoopEnd = this.EndTime;
            if (nodes[0].Attributes.GetNamedItem("LoopStart") != null)
                this.LoopStart = Convert.ToInt32(nodes[0].Attributes["LoopStart"].Value);
            if (nodes[0].Attributes.GetNamedItem("LoopEnd") != null)
                this.LoopEnd = Convert.ToInt32(nodes[0].Attributes["LoopEnd"].Value);
        }
    }
}

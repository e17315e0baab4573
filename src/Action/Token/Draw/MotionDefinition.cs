/*
 * Plain data loaded from XML for sprite motion. A motion definition pairs a list of key frames
 * with a list of animation orders. Sprite blends position, angle and scale between key frames, and
 * starts an animation set when the motion clock equals an order's Time.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MissionToDepths.Action.Token.Draw
{
    //スプライトのベースとなる動作の定義
    struct MotionDefinition
    {
        public string ID;
        public List<MotionKeyFrame> KeyFrames;
        public List<AnimeOrder> AnimeOrders;
        
        public MotionDefinition(string id, List<MotionKeyFrame> frames, List<AnimeOrder> animeOrders)
        {
            ID = id;
            KeyFrames = frames;
            AnimeOrders = animeOrders;
        }
    }
    struct MotionKeyFrame
    {
        /// <summary>
        /// Tick within the motion cycle at which this key is reached. Interpolation expects keys in
        /// ascending Time.
        /// </summary>
        public int Time;
        public Vector2 Pos;
        public float Angle;
        public int OrderInGroup;
        public Vector2 Scale;

        public MotionKeyFrame(int time, Vector2 pos, float angle, int orderInGroup)
        {
            Time = time;
            Pos = pos;
            Angle = angle;
            OrderInGroup = orderInGroup;

            // The shorter constructor keeps the part at unscaled size, so blending with a scaled
            // key starts from 1.
            Scale = Vector2.One;
        }

        public MotionKeyFrame(int time, Vector2 pos, float angle, int orderInGroup, Vector2 scale)
        {
            Time = time;
            Pos = pos;
            Angle = angle;
            OrderInGroup = orderInGroup;

            Scale = scale;
        }
    }
    struct AnimeOrder
    {
        public int Time;
        public string SetName;
        /// <summary>
        /// -1 repeats the set until another order replaces it. Any other value is the number of
        /// passes before a queued set may start.
        /// </summary>
        public int LoopNum;

        public AnimeOrder(int time, string setName, int loopNum)
        {
            Time = time;
            SetName = setName;
            LoopNum = loopNum;
        }
    }
}

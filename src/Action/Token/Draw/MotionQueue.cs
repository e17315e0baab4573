/*
 * Holds a string ID paired with an int loop count, the same shape as AnimeQueue.
 */
using System;

namespace MissionToDepths.Action.Token.Draw
{
    struct MotionQueue
    {
        public string ID;
        public int LoopNum;

        public MotionQueue(string id, int loopnum)
        {
            this.ID = id;
            this.LoopNum = loopnum;
        }
    }
}

/*
 * Holds a string ID paired with an int loop count, as a small value type.
 */
using System;

namespace MissionToDepths.Action.Token.Draw
{
    struct AnimeQueue
    {
        public string ID;
        public int LoopNum;

        public AnimeQueue(string id, int loopnum)
        {
            this.ID = id;
            this.LoopNum = loopnum;
        }
    }
}

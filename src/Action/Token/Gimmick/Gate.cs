/*
 * Spawns a small enemy at the gate's position as soon as the gate is built, then runs a
 * frame-counted spawn cycle in Update. At Count == TimeSpan it queues the appear, stay and
 * disappear motions. Forty frames later it places an ornament, and eighty frames later it swaps
 * that ornament for a new enemy and resets Count. An infinite gate repeats this cycle by itself. A
 * respawn gate starts locked and locks again after each spawn, so it only cycles after Unlock is
 * called.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MissionToDepths.Scene;
using MissionToDepths.Effect;

namespace MissionToDepths.Action.Token.Gimmick
{
    class Gate : Gimmick
    {
        /// <summary>
        /// Kept whole so the same property set can be handed to every enemy and ornament the gate
        /// creates.
        /// </summary>
        Dictionary<string, string> Properties = new Dictionary<string, string>();

        private int mTimeSpan;
        private GateType mGateType;
        private bool mIsLocked;

        /// <summary>
        /// Frames elapsed in the current cycle; it only advances while unlocked and is reset by
        /// Unlock and after each spawn.
        /// </summary>
        private int Count;
        private int TimeSpan
        {
            get { return mTimeSpan; }
            set { mTimeSpan = value; }
        }
        private GateType GateType
        {
            get { return mGateType; }
            set { mGateType = value; }
        }
        private bool IsLocked
        {
            get { return mIsLocked; }
            set { mIsLocked = value; }
        }

        //インスタンスを入れる
        private Ornament MyOrnament;

        /// <summary>
        /// TriggerID must be present in properties, or the indexer throws KeyNotFoundException.
        /// InfiniteGate is checked before RespawnGate, so a gate marked with both behaves as
        /// infinite. An infinite gate takes TimeSpan from its own property or from the
        /// ENEMY_INFINITE_GATE_FRAME constant; a respawn gate always uses ENEMY_RESPAWN_GATE_FRAME.
        /// </summary>
        public Gate(Floor floor, Vector2 pos, Dictionary<string,string> properties)
            : base(floor, pos, "gate", true, properties["TriggerID"])
        {
            this.SubDepth = 0.86f;

            this.Properties = properties;

            Gate myGate = null;
            if (properties.ContainsKey("InfiniteGate") && properties["InfiniteGate"] == "true")
            {
                GateType = GateType.Infinite;
                if (properties.ContainsKey("TimeSpan"))
                    this.TimeSpan = Convert.ToInt32(properties["TimeSpan"]);
                else 
                    TimeSpan = Convert.ToInt32(Constants.Dict["ENEMY_INFINITE_GATE_FRAME"]);
            }
            else if (properties.ContainsKey("RespawnGate") && properties["RespawnGate"] == "true")
            {
                GateType = GateType.Respawn;
                IsLocked = true;
                myGate = this;
                TimeSpan = Convert.ToInt32(Constants.Dict["ENEMY_RESPAWN_GATE_FRAME"]);
            }
            // Only a respawn gate passes itself here, so only its first enemy is linked to this
            // gate; every other gate passes null.
            base.Floor.CreateZakoEnemy(base.Pos, this.Properties, myGate);
            base.Sprite.StrongAddMotionQueue("disappeared", -1);


        }

        public override void Update()
        {
            if (!this.IsLocked)
            {
                // Example with TimeSpan 100: the motions queue at Count 100, the ornament appears
                // at 140 and the enemy spawns at 180. Count then restarts at 1, because the
                // increment below still runs in that frame.
                if (this.Count == this.TimeSpan)
                {
                    base.Sprite.AddMotionQueue("appear", 1);
                    base.Sprite.AddMotionQueue("stay", 1);
                    base.Sprite.AddMotionQueue("disappear", 1);
                    base.Sprite.AddMotionQueue("disappeared", -1);
                }
                else if (Count == TimeSpan + 40)
                {
                    switch (GateType)
                    {
                        case GateType.Respawn:
                            MyOrnament = Floor.CreateZakoEnemyOrnament(Pos, Properties, this);
                            break;
                        case GateType.Infinite:
                            MyOrnament = Floor.CreateZakoEnemyOrnament(Pos, Properties, null);
                            break;
                    }
                }
                else if (Count == TimeSpan + 80)
                {
                    switch (GateType)
                    {
                        case GateType.Respawn:
                            // The ornament from the +40 step is removed before the enemy is
                            // created, so the two are never on the floor together.
                            Floor.Ornaments.Remove(MyOrnament);
                            Floor.CreateZakoEnemy(Pos, Properties, this);
                            // Relocking stops the counter, so the next cycle waits for Unlock.
                            IsLocked = true;
                            break;
                        case GateType.Infinite:
                            Floor.Ornaments.Remove(MyOrnament);
                            Floor.CreateZakoEnemy(Pos, Properties, null);
                            break;
                    }
                    Count = 0;
                }
                Count++;
            }
            base.Update();
        }

        /// <summary>
        /// Restarting Count at zero gives a full TimeSpan + 80 frame wait before the next enemy
        /// appears.
        /// </summary>
        public void Unlock()
        {
            IsLocked = false;
            Count = 0;
        }
    }
}

/*
 * Pools Drop objects per DropType so drops can be reused instead of allocated. The constructor
 * makes one queue per enum value and prefills five of them. CreateDrop takes a drop from the
 * queue, or builds a new one when the queue is empty, and appends it to Floor.Drops. StockDrop
 * puts a finished drop back for later reuse.
 */
using System;

using System.Collections.Generic;


using Microsoft.Xna.Framework;

using MissionToDepths.Action.Token.Drop;



namespace MissionToDepths.Action

{
    class DropFactory

    {

        /// <summary>
        /// There is one queue per DropType value, all created in the constructor, so indexing by
        /// any enum value finds a queue.
        /// </summary>
        Dictionary<DropType, Queue<Drop>> Stocks = new Dictionary<DropType, Queue<Drop>>();



        public GameMain Game { get { return Floor.Game; } }
        public Scene.SceneAction Scene { get { return Floor.Scene; } }

        private Floor mFloor;
        public Floor Floor
        {
            get { return mFloor; }
            private set { mFloor = value; }
        }



        public DropFactory(Floor floor)

        {
            Floor = floor;

            foreach (DropType t in Enum.GetValues(typeof(DropType)))

            {

                Stocks.Add(t, new Queue<Drop>());

            }
            // Prefill counts are 100 Normal, 100 Spread, 15 Snipe, 20 Shower and 2 Grenade, each
            // parked at the origin. They take Floor.Player as parent, so Floor.Player must already
            // be set when the factory is built.
            for (int i = 0; i < 100; i++)
            {
                Stocks[DropType.Normal].Enqueue(new Normal(Vector2.Zero, Vector2.Zero, 0, Floor.Player));
            }
            for (int i = 0; i < 100; i++)
            {
                Stocks[DropType.Spread].Enqueue(new Spread(Vector2.Zero, Vector2.Zero, 0, Floor.Player));
            }
            for (int i = 0; i < 15; i++)
            {
                Stocks[DropType.Snipe].Enqueue(new Snipe(Vector2.Zero, Vector2.Zero, 0, Floor.Player));
            }
            for (int i = 0; i < 20; i++)
            {
                Stocks[DropType.Shower].Enqueue(new Shower(Vector2.Zero, Vector2.Zero, 0, Floor.Player));
            }
            for (int i = 0; i < 2; i++)
            {
                Stocks[DropType.Grenade].Enqueue(new Grenade(Vector2.Zero, Vector2.Zero, 0, Floor.Player));
            }

        }



        public void CreateDrop(DropType type, Vector2 pos, Vector2 v, int gravityFreeCount, MissionToDepths.Action.Token.Token parent)

        {
            Drop drop;
            // An empty queue is not an error: a new drop is constructed with the caller's
            // arguments and added directly, and StockDrop can pool it later. A type absent from
            // this switch adds nothing.
            if (Stocks[type].Count == 0)
            {
                switch (type)
                {
                    case DropType.Normal:
                        Floor.Drops.AddLast(new Normal(pos, v, gravityFreeCount, parent));
                        break;
                    case DropType.Spread:
                        Floor.Drops.AddLast(new Spread(pos, v, gravityFreeCount, parent));
                        break;
                    case DropType.Snipe:
                        Floor.Drops.AddLast(new Snipe(pos, v, gravityFreeCount, parent));
                        break;
                    case DropType.Shower:
                        Floor.Drops.AddLast(new Shower(pos, v, gravityFreeCount, parent));
                        break;
                    case DropType.Grenade:
                        Floor.Drops.AddLast(new Grenade(pos, v, gravityFreeCount, parent));
                        break;
                }
            }
            else
            {
                drop = Stocks[type].Dequeue();
                drop.Init(pos, v, gravityFreeCount, parent);
                Floor.Drops.AddLast(drop);
            }

        }
        public void StockDrop(Drop drop)
        {
            // The first matching is test wins, so a class derived from another must be tested
            // before its base. Drops of other classes are not pooled. This method does not take
            // the drop out of Floor.Drops.
            if (drop is Spread)
                Stocks[DropType.Spread].Enqueue(drop);
            else if (drop is Normal)
                Stocks[DropType.Normal].Enqueue(drop);
            else if (drop is Shower)
                Stocks[DropType.Shower].Enqueue(drop);
            else if (drop is Snipe)
                Stocks[DropType.Snipe].Enqueue(drop);
            else if (drop is Grenade)
                Stocks[DropType.Grenade].Enqueue(drop);
        }
    }

}

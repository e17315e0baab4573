/*
 * Holds behaviour shared by all enemies, built on Walker. Life is kept between 0 and MaxLife, and
 * death unlocks an attached gate. It also spawns acids and coins, probes for edges and walls along
 * the current plate, and runs an A* path search toward the player on the floor's 48-pixel tile
 * grid. Subclasses call Damage, Die, CreateCoins, CreateAcids and SolveAStar from their own Update
 * and touch handlers. The A* node grid is rebuilt from floor.MapForAStar on every call, so its
 * cost grows with the map size.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace MissionToDepths.Action.Token.Enemy
{
    /// <summary>
    /// 敵共通
    /// </summary>
    partial class Enemy : Walker
    {
        #region "プロパティ"
        /// <summary>
        /// 解除するトリガーのID
        /// </summary>
        public string TriggerID
        {
            get { return mTriggerID; }
            private set { mTriggerID = value; }
        }
        
        /// <summary>
        /// 敵のライフ
        /// </summary>
        public int Life
        {
            get
            {
                return mLife;
            }
            protected set
            {
                // Clamps to the range 0..MaxLife: a value of -5 stores 0 and a value above MaxLife
                // stores MaxLife.
                mLife = Math.Min(value, MaxLife);
                mLife = Math.Max(Life, 0);
            }
        }

        /// <summary>
        /// 敵の最大ライフ
        /// </summary>
        public int MaxLife
        {
            get
            {
                return mMaxLife;
            }
            protected set
            {
                mMaxLife = value;
                // Lowering MaxLife trims Life down to it, but raising it leaves Life unchanged, so
                // subclasses set Life = MaxLife afterwards.
                if (Life > mMaxLife)
                {
                    Life = mMaxLife;
                }
            }
        }

        protected bool IsBesideEdge
        {
            get
            {
                if (FollowingPlate == null)
                {
                    return false;
                }
                // True when the next plate is vertical and runs downward (End.Y greater than
                // Start.Y), the enemy is within EDGE_WIDTH of this plate's end, and it is moving
                // forward along the plate: a drop-off lies ahead.
                if (FollowingPlate.Next != null && FollowingPlate.Next.Start.X == FollowingPlate.Next.End.X &&
                    FollowingPlate.Next.End.Y - FollowingPlate.Next.Start.Y > 0 &&
                    FollowingPlate.Length - Distance < Constants.Dict["EDGE_WIDTH"] && RelativeV > 0)
                {
                    return true;
                }
                // Mirror case at the plate start while moving backward, with the previous plate
                // vertical and running upward.
                if (FollowingPlate.Prev != null && FollowingPlate.Prev.Start.X == FollowingPlate.Prev.End.X &&
                    FollowingPlate.Prev.End.Y - FollowingPlate.Prev.Start.Y < 0 &&
                    Distance < Constants.Dict["EDGE_WIDTH"] && RelativeV < 0)
                {
                    return true;
                }
                // Having no neighbouring plate at all also counts as an edge when within
                // EDGE_WIDTH of that end.
                if (FollowingPlate.Next == null && FollowingPlate.Length - Distance < Constants.Dict["EDGE_WIDTH"] && RelativeV > 0)
                {
                    return true;
                }
                if (FollowingPlate.Prev == null && Distance < Constants.Dict["EDGE_WIDTH"] && RelativeV < 0)
                {
                    return true;
                }
                return false;
            }
        }
        protected bool IsBesideWall
        {
            get
            {
                if (FollowingPlate == null)
                {
                    return false;
                }
                // Same probe as IsBesideEdge but with the vertical neighbour running the other
                // way, so it rises ahead of the enemy; a missing neighbour never counts as a wall.
                if (FollowingPlate.Next != null && FollowingPlate.Next.Start.X == FollowingPlate.Next.End.X &&
                    FollowingPlate.Next.End.Y - FollowingPlate.Next.Start.Y < 0 &&
                    FollowingPlate.Length - Distance < Constants.Dict["EDGE_WIDTH"] && RelativeV > 0)
                {
                    return true;
                }
                if (FollowingPlate.Prev != null && FollowingPlate.Prev.Start.X == FollowingPlate.Prev.End.X &&
                    FollowingPlate.Prev.End.Y - FollowingPlate.Prev.Start.Y > 0 &&
                    Distance < Constants.Dict["EDGE_WIDTH"] && RelativeV < 0)
                {
                    return true;
                }
                return false;
            }
        }
        #endregion
        #region "フィールド"
        private String mTriggerID = "";
        /// <summary>
        /// Both start at 6000 until a subclass assigns MaxLife.
        /// </summary>
        int mLife = 6000;
        int mMaxLife = 6000;

        Gimmick.Gate ParentGate;
        
        /// <summary>
        /// One static generator serves every enemy's coin scatter.
        /// </summary>
        static System.Random Rand = new Random();
        #endregion
        #region "クラス"
        /// <summary>
        /// 敵の次の目的地
        /// </summary>
        private class AStar
        {
            public AStar Parent { get;  set; }
            public AStarState State { get; set; }
            public int X { get; set; }
            public int Y { get; set; }
            /// <summary>
            /// A* priority: steps taken so far plus the Manhattan estimate to the player's tile.
            /// </summary>
            public int Score { get { return Cost + Heuristic; } }

            int mCost;
            public int Cost
            {
                get
                {
                    return mCost;
                }
                set
                {
                    mCost = value;
                }
            }

            int mHeuristic;
            public int Heuristic
            {
                get
                {
                    return mHeuristic;
                }
                set
                {
                    mHeuristic = value;
                }
            }

            public AStar(AStar parent, int x, int y)
            {
                Parent = parent;
                X = x;
                Y = y;
            }
        }
        #endregion
        
        public Enemy(Floor floor, Vector2 pos, String name, bool isFacingRight, string triggerID, MissionToDepths.Action.Token.Gimmick.Gate gate) : base(floor, pos, name, isFacingRight)
        {
            TriggerID = triggerID;
            // An enemy bound to a trigger starts disabled.
            if (TriggerID != "")
            {
                IsEnabled = false;
            }
            SubDepth = 0.6f;
            ParentGate = gate;
        }

        public Enemy(Floor floor, Vector2 pos, String name) : this(floor, pos, name, true) { }

        public Enemy(Floor floor, Vector2 pos, String name, bool isFacingRight) : this(floor, pos, name, isFacingRight, "", null) { }

        public virtual void SteppedByPlayer(MissionToDepths.Action.Token.Draw.Shape shape)
        {
        }

        /// <summary>
        /// ダメージを受ける
        /// ライフが0以下なら死ぬ
        /// </summary>
        /// <param name="damage"></param>
        protected virtual void Damage(int damage)
        {
            Life -= damage;
            if (Life <= 0) { Die(); }
        }

        protected override void Die()
        {
            if (ParentGate != null) { ParentGate.Unlock(); }//ゲートの解除
            base.Die();
        }

        protected void CreateAcids(Vector2 pos, Vector2 velocity, int num)
        {
            // Every acid gets the same position and velocity.
            for (int i = 1; i <= num; i++)
            {
                Floor.Enemies.AddLast(new Acid(Floor, pos, velocity));
            }
        }

        static float CalcGauss(float center, float sigma)
        {
            double rand1 = Rand.NextDouble();
            double rand2 = Rand.NextDouble();
            // Box–Muller transform: two uniform samples give one normally distributed sample,
            // scaled by sigma and shifted to center.
            double a = Math.Sqrt(-2 * Math.Log(rand1));
            double b = Math.Sin(rand2 * Math.PI * 2);
            return sigma * (float)(a * b) + center;
        }

        /// <summary>
        /// 敵が死んだ後に使うCreateCoins
        /// </summary>
        /// <param name="num"></param>
        /// <param name="v"></param>
        protected void CreateCoins(int num, float v)
        {
            float theta = 6 * (float)Math.PI / 180;
            float defaulttheta = (float)Math.PI / 10;
            float sigma = 0.05f;

            // Caps the fan's total spread at π/10. With num = 5, 4·6° ≈ 0.42 rad exceeds π/10 ≈
            // 0.31, so theta becomes π/40 ≈ 0.079 and coins fly at 0, ±0.079 and ±0.157 rad.
            if ((num - 1) * theta > defaulttheta) { theta = defaulttheta / (num - 1); }//幅を定めてるだけ

            Vector2 defaultvector = new Vector2(0, -v);
            // Even counts straddle straight up at half-step offsets (num = 2 gives ±3°). Odd
            // counts put one coin straight up at exactly speed v and the rest at whole-step
            // offsets. Side coins get a speed jittered around v with sigma 0.05.
            if (num % 2 == 0)
            {
                for (int i = 1; i <= num / 2; i++)
                {
                    Floor.Items.AddLast(new Item.Coin(Floor, Pos, RotVector(defaultvector * CalcGauss(1, sigma), theta * (i - 0.5))));
                    Floor.Items.AddLast(new Item.Coin(Floor, Pos, RotVector(defaultvector * CalcGauss(1, sigma), -theta * (i - 0.5))));
                }
            }
            else
            {
                Floor.Items.AddLast(new Item.Coin(Floor, Pos, defaultvector));
                for (int i = 1; i <= (num - 1) / 2; i++)
                {
                    Floor.Items.AddLast(new Item.Coin(Floor, Pos, RotVector(defaultvector * CalcGauss(1, sigma), theta * i)));
                    Floor.Items.AddLast(new Item.Coin(Floor, Pos, RotVector(defaultvector * CalcGauss(1, sigma), -theta * i)));
                }
            }
        }
        
        protected static Vector2 RotVector(Vector2 vec, double theta)
        {
            // Standard 2D rotation; with Y pointing down, a positive theta tilts (0, -v) to the
            // right, because X becomes v·sin θ.
            return new Vector2((float)(vec.X * Math.Cos(theta) - vec.Y * Math.Sin(theta)), (float)(vec.X * Math.Sin(theta) + vec.Y * Math.Cos(theta)));
        }

        protected static float Cross(Vector2 a, Vector2 b)
        {
            // Z component of the 2D cross product; its sign tells on which side of a the vector b
            // lies.
            return a.X * b.Y - a.Y * b.X;
        }

        /// <summary>
        /// 画面内にぜんぶ入っているかみる
        /// </summary>
        /// <returns></returns>
        public bool IsSpriteInsideWindow()
        {
            return Sprite.IsInsideWindow();
        }

        #region "A*アルゴリズム"
        /// <summary>
        /// 自分のいるタイルからプレイヤーのいるタイルまでの経路を探す（48pxタイル、4方向）
        /// Returns null when the player is on the same tile, outside the map or out of reach.
        /// </summary>
        protected LinkedList<Direction> SolveAStar(Floor floor, Vector2 pos)
        {
            int[,] data = floor.MapForAStar;
            int w = data.GetLength(1), h = data.GetLength(0);
            // i is the tile column from X and j the row from Y; the map data is indexed [row,
            // column], while the node grid below is [column, row].
            int si = (int)pos.X / 48, sj = (int)pos.Y / 48;
            int gi = (int)floor.Player.Pos.X / 48, gj = (int)floor.Player.Pos.Y / 48;
            if (si < 0 || sj < 0 || si >= w || sj >= h || gi < 0 || gj < 0 || gi >= w || gj >= h) { return null; }
            if (si == gi && sj == gj) { return null; }

            AStar[,] Map = new AStar[w, h];
            for (int i = 0; i < w; i++)
            {
                for (int j = 0; j < h; j++)
                {
                    Map[i, j] = new AStar(null, i, j);
                    if (IsMapSolid(data[j, i])) { Map[i, j].State = AStarState.BLOCK; }
                }
            }

            LinkedList<AStar> Open = new LinkedList<AStar>();
            Map[si, sj].Heuristic = GetHeuristic(si, sj, floor);
            Open.AddFirst(Map[si, sj]);
            while (Open.Count > 0)
            {
                AStar current = Open.First.Value;
                // Linear scan for the lowest score; on a tie the node found earlier in the list is
                // kept.
                foreach (AStar node in Open)
                {
                    if (node.Score < current.Score) { current = node; }
                }
                Open.Remove(current);
                current.State = AStarState.CLOSE;
                // Reaching the player's tile ends the search; an emptied open list falls through
                // to null.
                if (current.X == gi && current.Y == gj) { return SetDirections(ref Map, gi, gj, si, sj); }

                // Only the four orthogonal neighbours are searched, clipped at the grid border.
                if (current.X > 0) { OpenNewNode(ref Open, ref Map, current.X - 1, current.Y, ref current, floor); }
                if (current.X < w - 1) { OpenNewNode(ref Open, ref Map, current.X + 1, current.Y, ref current, floor); }
                if (current.Y > 0) { OpenNewNode(ref Open, ref Map, current.X, current.Y - 1, ref current, floor); }
                if (current.Y < h - 1) { OpenNewNode(ref Open, ref Map, current.X, current.Y + 1, ref current, floor); }
            }
            return null;
        }

        private void OpenNewNode(ref LinkedList<AStar> Open, ref AStar[,] Map, int i, int j,
            ref AStar Parent, Floor floor)
        {
            if (Map[i, j].State == AStarState.BLOCK) { return; }
            // Every step costs 1, so Cost is the number of steps from the start tile.
            int Cost = Parent.Cost + 1;
            int Heuristic = GetHeuristic(i, j, floor);
            // Three cases follow. An untouched tile joins the open list. An open tile is
            // re-parented if this route scores lower. A closed tile is re-parented and reopened if
            // this route scores lower.
            if (Map[i, j].State == AStarState.NONE && !ExistInOpenList(Open, i, j))
            {
                Map[i, j].Parent = Parent;
                Map[i, j].Cost = Cost;
                Map[i, j].Heuristic = Heuristic;
                Open.AddFirst(Map[i, j]);
            }
            else if (ExistInOpenList(Open, i, j))
            {
                if (Map[i, j].Score > Cost + Heuristic)
                {
                    Map[i, j].Parent = Parent;
                    Map[i, j].Cost = Cost;
                    Map[i, j].Heuristic = Heuristic;
                }
            }
            else if (Map[i, j].State == AStarState.CLOSE && Map[i, j].Score > Cost + Heuristic)
            {
                Map[i, j].Parent = Parent;
                Map[i, j].Cost = Cost;
                Map[i, j].Heuristic = Heuristic;
                Open.AddFirst(Map[i, j]);
            }
        }
        private LinkedList<Direction> SetDirections(ref AStar[,] Map, int gi, int gj, int si, int sj)
        {
            LinkedList<Direction> OutputDirections = new LinkedList<Direction>();
            int i = gi, j = gj;
            // Walks parent links back from the goal, and AddFirst makes the list read from start
            // to goal. A parent with a smaller X means the step went east, and likewise for the
            // other directions. The loop stops at the start tile, whose Parent is null.
            do
            {
                if (Map[i, j].Parent.X < i) { OutputDirections.AddFirst(Direction.EAST); }
                if (Map[i, j].Parent.X > i) { OutputDirections.AddFirst(Direction.WEST); }
                if (Map[i, j].Parent.Y < j) { OutputDirections.AddFirst(Direction.SOUTH); }
                if (Map[i, j].Parent.Y > j) { OutputDirections.AddFirst(Direction.NORTH); }
                int before_i = i;
                // before_i keeps the old column so that j is read from the same node after i
                // changes.
                i = Map[before_i, j].Parent.X;
                j = Map[before_i, j].Parent.Y;
            } while (Map[i, j].Parent != null);
            return OutputDirections;
        }
        private bool ExistInOpenList(LinkedList<AStar> Open, int i, int j)
        {
            bool output = false;
            foreach (AStar elem in Open)
            {
                if (elem.X == i && elem.Y == j) { output = true; }
            }
            return output;
        }
        protected bool IsMapSolid(int num)
        {
            // The listed tile values block the search; any other value can be walked.
            if (num == 2 || num == 3 || num == 4 || num == 7 || num == 8
                || num == 9 || num == 10 || num == 11 || num == 12 || num == 13
                || num == 14 || num == 15 || num == 16)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// ヒューリスティック関数演算子
        /// </summary>
        /// <param name="i"></param>
        /// <param name="j"></param>
        /// <param name="floor"></param>
        /// <returns></returns>
        private int GetHeuristic(int i, int j, Floor floor)
        {
            // Manhattan distance in tiles: a player at tile (5, 2) and a node at (2, 6) give 3 + 4
            // = 7.
            return Math.Abs((int)floor.Player.Pos.X / 48 - i) + Math.Abs((int)floor.Player.Pos.Y / 48 - j);
        }
        #endregion
    }
}

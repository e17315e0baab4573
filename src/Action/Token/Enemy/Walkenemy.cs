/*
 * A walker enemy that crawls along chained plates, including slopes and undersides, and tilts its
 * sprite to match the plate. Drop hits build a decaying peel counter; past a threshold the walker
 * either drops off its plate or rolls away from the player, and a rolling walker crashes when
 * pushed. Crossing the water surface toggles flight, and while unattached underwater it sways on a
 * pendulum path. It is removed when it leaves the map, or when it is far from its start point
 * while off screen.
 */
using System;
using MissionToDepths.Scene;
using System.Collections.Generic;

using MissionToDepths.Action.Token.Draw;
using MissionToDepths.Action.Token.Drop;
using MissionToDepths.Action.Token.Gimmick;

using Microsoft.Xna.Framework;
namespace MissionToDepths.Action.Token.Enemy
{
    class Walkenemy : Enemy
    {
        /// <summary>
        /// Set only for type "Fast"; it multiplies the walk speed in Update.
        /// </summary>
        bool IsFast;
        /// <summary>
        /// Set only by RollAway and never cleared in this class; while it is true, Move uses free
        /// motion and a Push causes a crash.
        /// </summary>
        bool IsRolling;
        /// <summary>
        /// Centre of the territory box that IsInOutsideOfTerritory checks.
        /// </summary>
        Vector2 InitialPos = Vector2.Zero;

        //はがれカウント
        private int mPeelCount;


        //垂れたら水
        private int WaterCount;

        /// <summary>
        /// The setter clamps negatives to 0, so the one-per-update decay in Update stops at zero.
        /// The recursive assignment of 0 ends after one step.
        /// </summary>
        private int PeelCount
        {
            set
            {
                mPeelCount = value;
                if (PeelCount < 0)
                {
                    PeelCount = 0;
                }
            }
            get
            {
                return mPeelCount;
            }
        }
        

        //マップの内部にいるか
        private bool IsInsideMap
        {
            get
            {
                // The comparisons are strict, so a position exactly on the map edge counts as
                // outside.
                return Pos.X > 0 && Pos.X < Floor.MapSize.X
                    && Pos.Y > 0 && Pos.Y < Floor.MapSize.Y;
            }
        }

        //初期化処理
        public Walkenemy(Floor floor, Vector2 pos, Dictionary<string,string> properties, Gate gate)
            : base(floor, pos, SwitchSpriteScript(properties["Type"]), properties["IsFacingRight"] == "true", properties["TriggerID"], gate)
        {
            // "Normal" and "Needle" differ only in their sprite script; only "Fast" changes
            // behaviour.
            if(properties["Type"]=="Fast")
            {
                IsFast = true;
            }
            MaxLife = (int)Constants.Dict["ENEMY_WALKENEMY_LIFE"];
            Life = MaxLife;
            // SetAngle reads FollowingPlate, so it runs after the plate search has had its chance
            // to land the walker.
            FindTouchingPlate();
            SetAngle();
            InitialPos = Pos;
        }
        /// <summary>
        /// Used for walkers spawned mid-air: it has no trigger and no gate, does no plate search,
        /// and launches with the given jump.
        /// </summary>
        public Walkenemy(Floor floor, Vector2 pos, Vector2 jump,string type,bool IsFacingRight)
            : base(floor, pos, SwitchSpriteScript(type), IsFacingRight, "", null)
        {
            if (type == "Fast")
            {
                IsFast = true;
            }
            MaxLife = (int)Constants.Dict["ENEMY_WALKENEMY_LIFE"];
            Life = MaxLife;
            Jump(jump);
            InitialPos = Pos;
        }

        //スプライトスクリプト名の切り替え
        private static string SwitchSpriteScript(string type)
        {
            switch (type)
            {
                case "Normal":
                    return "walker_normal";

                 case "Needle":
                    return "walker_needle";

                case "Fast":
                    return "walker_fast";

                default:
                    // Any other type yields an empty script name.
                    return "";
            }
        }

        //乗っている地面を探す
        private void FindTouchingPlate()
        {
            foreach (Plate plate in Floor.Plates)
            {
                Vector2 v1 = plate.Vec;
                Vector2 v2 = Pos - plate.Start;
                // Point-on-segment test: the cross product is zero (collinear), the signs match
                // and the offset is no longer than the plate. For example, Start (0,0), Vec
                // (100,50) and Pos (40,20) give 2000 == 2000, so the walker lands at t =
                // 44.7/111.8 = 0.4. The equality is exact in floats, and the first match wins.
                if (v1.Y * v2.X == v1.X * v2.Y && v1.X * v2.X >= 0 && v1.Y * v2.Y >= 0 && v1.Length() >= v2.Length())
                {
                    Land(plate, v2.Length() / v1.Length(), 0);
                    break;
                }
            }
        }
        /// <summary>
        /// Maps the plate direction to a sprite angle. Axis-aligned plates get multiples of π/2. A
        /// shallow diagonal is drawn as a 1:2 slope, atan(1/2) ≈ 26.6°, and a steep one as 45°. For
        /// example, Vec (2,-1) is shallow with X&gt;0 and Y&lt;0, giving atan(1/2).
        /// </summary>
        private void SetAngle()
        {
            if (FollowingPlate == null)
            {
                Angle = 0;
                return;
            }

            if (FollowingPlate.Vec.X == 0)
            {
                if (FollowingPlate.Vec.Y > 0)
                {
                    Angle = 3 * (float)Math.PI / 2;
                }
                else
                {
                    Angle = (float)Math.PI / 2;
                }
            }
            else if (FollowingPlate.Vec.Y == 0)
            {
                if (FollowingPlate.Vec.X > 0)
                {
                    Angle = 0;
                }
                else
                {
                    Angle = (float)Math.PI;
                }
            }
            else
            {
                if (FollowingPlate.Vec.X > 0)
                {
                    if (FollowingPlate.Vec.Y > 0)
                    {
                        if (FollowingPlate.Vec.X > FollowingPlate.Vec.Y)
                        {
                            Angle = (float)(2 * Math.PI - Math.Atan(1.0 / 2.0));
                        }
                        else
                        {
                            Angle = (float)(7 * Math.PI / 4);
                        }
                    }
                    else
                    {
                        if (Math.Abs(FollowingPlate.Vec.X) > Math.Abs(FollowingPlate.Vec.Y))
                        {
                            Angle = (float)(Math.Atan(1.0 / 2.0));
                        }
                        else
                        {
                            Angle = (float)(Math.PI / 4);
                        }
                    }
                }
                else
                {
                    if (FollowingPlate.Vec.Y > 0)
                    {
                        if (Math.Abs(FollowingPlate.Vec.X) > Math.Abs(FollowingPlate.Vec.Y))
                        {
                            Angle = (float)(Math.PI + Math.Atan(1.0 / 2.0));
                        }
                        else
                        {
                            Angle = (float)(5 * Math.PI / 4);
                        }
                    }
                    else
                    {
                        if (Math.Abs(FollowingPlate.Vec.X) > Math.Abs(FollowingPlate.Vec.Y))
                        {
                            Angle = (float)(Math.PI - Math.Atan(1.0 / 2.0));
                        }
                        else
                        {
                            Angle = (float)(3 * Math.PI / 4);
                        }
                    }
                }
            }

            // Right-facing walkers use the mirrored angle.
            if (IsFacingRight)
            {
                Angle = -Angle;
            }
        }

        //更新
        public override void Update()
        {
            // All three checks can call Remove in the same frame, and the rest of Update still
            // runs afterwards.
            if(IsDead && !IsInsideWindow)
            {
                Remove();
            }
            
            if(!IsInsideMap)
            {
                Remove();
            }

            if (IsInOutsideOfTerritory())
            {
                Remove();
            }

            float currentDepth = CurrentDepth;
            // The product is negative only when the depth changes sign between frames, that is,
            // when the walker crosses the surface. A zero depth on either frame does not count.
            // WaterCount resets so the sway starts from its phase origin.
            if (prevDepth * currentDepth < 0)
            {
                Game.SoundManager.PlaySE("gimmickWater");
                WaterCount = 0;
                IsFlying = !IsFlying;
            }
            if (FollowingPlate != null)
            {
                if (!IsRolling)
                {
                    // For example, a walk speed of 2 with a fast ratio of 1.5 gives 2 × 1.5 × 0.4
                    // = 1.2 for a fast walker underwater.
                    RelativeV = IsFacingRight ? Constants.Dict["WALKER_WALK_V"] : -Constants.Dict["WALKER_WALK_V"];
                    if (IsFast)
                    {
                        RelativeV *= Constants.Dict["WALKER_FAST_V_RATIO"];
                    }
                    if (currentDepth > 0)
                    {
                        RelativeV *= 0.4f;
                    }
                    Sprite.StrongAddMotionQueue("walk", -1);

                    // A plate pointing left is drawn upside down (π for a flat one). A walker on
                    // one drops when it is above the player and within the horizontal range.
                    if (FollowingPlate.Vec.X < 0 && Math.Abs((Floor.Player.Pos - Pos).X) < Constants.Dict["WALKER_PEELOFF_RANGE"] && Pos.Y < Floor.Player.Pos.Y)
                    {
                        PeelOff();
                    }
                }
                else
                {
                    // The sign is the reverse of walking, so a rolling walker moves against its
                    // facing, away from the player it was turned toward.
                    RelativeV = !IsFacingRight ? Constants.Dict["WALKER_ROLL_V"] : -Constants.Dict["WALKER_ROLL_V"];
                }
                SetAngle();
            }
            else if(currentDepth>0 && !IsDead)
            {
                // theta is the arc position R·Θ/2·cos(ωt) with ω = 2π/T, and v is its time
                // derivative. At WaterCount 0 the walker sits at full swing with v = 0. The
                // velocity follows the tangent at theta/R, plus a constant 2 downward.
                float theta = Constants.Dict["WALKER_WATER_R"] * Constants.Dict["WALKER_WATER_THETA"] / 2 * (float)Math.Sin(2*Math.PI/Constants.Dict["WALKER_WATER_T"]*WaterCount +Math.PI/2);
                float v = (Constants.Dict["WALKER_WATER_R"]*Constants.Dict["WALKER_WATER_THETA"]*(float)Math.PI/Constants.Dict["WALKER_WATER_T"]*(float)Math.Cos(2*Math.PI/Constants.Dict["WALKER_WATER_T"]*WaterCount+Math.PI/2));
                V = new Vector2(v * (float)Math.Cos(theta / Constants.Dict["WALKER_WATER_R"]), -v * (float)Math.Sin(theta / Constants.Dict["WALKER_WATER_R"]) + 2);
                Angle = -theta / Constants.Dict["WALKER_WATER_R"];
                WaterCount++;
            }
            // The counter decays by one per update, so hits must come faster than the decay to
            // reach the peel threshold.
            PeelCount-=1;
            // Saved after use so the next update can detect a surface crossing.
            prevDepth = currentDepth;

            base.Update();
        }

        //はがれた時の挙動
        private void PeelOff()
        {
            Game.SoundManager.PlaySE("enemyWalkenemyFall");
            Angle = 0;
            // The walker keeps its current horizontal speed as it falls, and the 70-pixel shift
            // moves it down, below the plate it left.
            Jump(new Vector2(V.X,0));
            Turn(!IsFacingRight);
            Pos += new Vector2(0, 70);
            Sprite.StrongAddMotionQueue("stay", -1);
            IsBodiless = false;
            PeelCount = 0;
        }

        //カウントが切れた時ころがってくる挙動
        private void RollAway()
        {
            // Trace: with the player to the right, n = -1, so the walker faces right and jumps
            // (-5,-8), up and left, away from the player.
            int n = (Floor.Player.Pos - Pos).X > 0 ? -1 : 1;
            Turn(n == -1);
            Jump(new Vector2(n * 5, -8));
            Sprite.StrongAddMotionQueue("roll", -1);
            IsBodiless = false;
            IsRolling = true;
            PeelCount = 0;
            Sprite.DisableShape("BODY");
        }

        //ころがってきてクラッシュしたとき
        private void Crash()
        {
            // A crashed walker runs its death handling and is removed at once, skipping the
            // off-window wait.
            Die();
            Remove();
        }

        //いっかいめに触れたとき
        private void GoAway()
        {
            // Launches the walker upward, flipped by π, and makes it bodiless. A stomp calls it
            // after Die, while a drop kill calls it alone.
            Jump(new Vector2(0, -13));
            Angle = (float)Math.PI;
            Sprite.StrongAddMotionQueue("die", -1);
            IsBodiless = true;
        }

        //二回目に触れたとき
        protected override void Die()
        {
            // Clearing IsFlying before base.Die drops any water-flight state.
            IsFlying = false;
            Game.SoundManager.PlaySE("enemyWalkenemyDie");
            base.Die();
        }

        //撃破範囲から外れているか
        private bool IsInOutsideOfTerritory()
        {
            // The screen centre assumes an 800×600 view. The walker is never out while within 600
            // + w/2 by 450 + h/2 of that centre, which leaves a 200/150 margin on each side.
            Vector2 screenCenter = Floor.Camera.DrawBase + new Vector2(400, 300);
            Vector2 EnemyPos = Pos + new Vector2(Rect.Center.X, Rect.Center.Y);

            if (Math.Abs((screenCenter - EnemyPos).X) < 600+Rect.Width/2 && Math.Abs((screenCenter - EnemyPos).Y) < 450+Rect.Height/2)
            {
                return false;
            }

            float EXPAND = 2.0f;
            // Off screen, the walker is out beyond ±800 in X or ±600 in Y from InitialPos. For
            // example, a start of (1000,500) with Pos (1900,500) gives 1900 > 1800, so it is out.
            if (!(Pos.X > InitialPos.X - (800f * EXPAND) / 2 && Pos.X < InitialPos.X + (800f * EXPAND) / 2
            && Pos.Y > InitialPos.Y - (600f * EXPAND) / 2 && Pos.Y < InitialPos.Y + (600f * EXPAND) / 2))
            {
                return true;
            }
            return false;
        }

        //踏みつけられた
        public override void SteppedByPlayer(Shape shape)
        {
            Die();
            GoAway();
            base.SteppedByPlayer(shape);
        }

        //飛沫もしくは液体が触れた
        public override void TouchedByDrop(Drop.Drop drop, Shape shape)
        {
            Damage(drop.Power);

            Sprite.SetColor("BODY", Color.White * 0.5f);

            // A drop kill only triggers GoAway; the peel logic below still runs if the walker is
            // on a plate.
            if (Life <= 0)
            {
                GoAway();
            }
            if (FollowingPlate != null)
            {
                PeelCount += (int)Constants.Dict["WALKER_PEEL_ADD"];
                // The counter must exceed the threshold strictly. On a right-pointing plate the
                // walker rolls away; otherwise it peels off.
                if (PeelCount > Constants.Dict["WALKER_PEEL_COUNT"])
                {
                    if (FollowingPlate.Vec.X > 0)
                    {
                        RollAway();
                    }
                    else
                    {
                        PeelOff();
                    }
                }
                // base.TouchedByDrop is reached only while the walker is attached to a plate.
                base.TouchedByDrop(drop, shape);
            }
        }

        //岩につぶされた
        public override void Push(Vector2 vec, Plate plate)
        {
            // A push from a plate next to the current one is ignored. Any other plate re-lands the
            // walker at the fraction of that plate where Pos + vec falls.
            if (FollowingPlate != null && FollowingPlate.Next != plate && FollowingPlate.Prev != plate)
            {
                Land(plate, ((Pos + vec) - plate.Start).Length() / plate.Length, 0);
            }
            // A rolling walker crashes on any push, whether or not it was re-landed.
            if (IsRolling)
            {
                Crash();
            }
        }

        //移動処理
        protected override void Move()
        {
            // Rolling and airborne walkers use the base free movement. Only an attached,
            // non-rolling walker follows the plate chain.
            if (IsRolling)
            {
                base.Move();
                return;
            }
            if (FollowingPlate == null)
            {
                base.Move();
            }
            else
            {
                MoveOnAllPlate();
            }
        }

        //足場から離れたとき
        public override void TakeOff()
        {
            base.TakeOff();
            Angle = 0;
            if (!IsRolling)
            {
                // A rolling walker keeps its roll motion when it leaves a plate.
                Sprite.StrongAddMotionQueue("stay", -1);
            }
            IsBodiless = false;
        }
    }
}

/*
 * Drives a flying enemy that chases the player through the tile grid. Every 10 frames it runs the
 * A* search from Enemy, moves along one axis toward the first step and faces the first horizontal
 * step found. Between searches it keeps the last chosen velocity with a vertical bob added, halved
 * while its depth is positive. It groans every 400 frames and spawns an effect whenever its depth
 * changes sign. Inside one fixed rectangle of the map it stops and dies, and after death it sways
 * sideways and fades out over 180 frames.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using MissionToDepths.Action.Token.Draw;
using MissionToDepths.Effect;

namespace MissionToDepths.Action.Token.Enemy
{
    class Cancerdead : Enemy
    {
        LinkedList<Direction> Directions; //移動戦略
        int count;//AI思考のフレーム
        bool goright;//AI思考の結果
        Vector2 lastpos = new Vector2(0);
        Vector2 mV = new Vector2(0);//AIが決めた動き
        Vector2 lastV = new Vector2(0);//前フレームの動き

        /// <summary>
        /// カンサデッドを作る。
        /// </summary>
        /// <param name="floor"></param>
        /// <param name="pos"></param>
        public Cancerdead(Floor floor, Vector2 pos, Dictionary<String,String> properties)
            : base(floor, pos, "cancerdead", properties["IsFacingRight"]=="true",properties["TriggerID"],null)
        {
            IsFlying = true;
            IsBodiless = true;
            SubDepth = 0.6f;
            Sprite.StrongAddMotionQueue("walk", -1);
        }

        public override void Update()
        {
            base.Update();
            if (IsDead)
            {
                count++;
                // While dead, X speed is f·L·cos(f·count) with f = π/30: a 60-frame sway peaking
                // near 1.05 px per frame. Alpha falls linearly from 1 at count 0 (reset by Die) to
                // 0 at count 180.
                float L = 10.0f;
                float f = (float)(Math.PI / 30.0);
                mV.X = f * L * (float)Math.Cos(f * count);

                V = mV;
                Alpha = Math.Max(0, 1 - count / 180f);
                if(Alpha <= 0)
                {
                    Remove();
                }
                return;
            }

            //デカられ動かないエリア
            if (2064f < Pos.X && Pos.X < 2400f && 2208f < Pos.Y && Pos.Y < 2544f)
            {
                V = new Vector2(0);
                Die();
                return;
            }

            float NextDepth;
            NextDepth = CurrentDepth;
            // A negative product means the previous and current depth have opposite signs, so the
            // surface was crossed this frame.
            if (prevDepth * NextDepth < 0)//深度が負になったら'吐く
            {
                if (!IsDead)
                {
                    Game.Effects.AddLast(new Effect.Effect(Game, null, this, false, "canceracid2", new Vector2(0)));
                    Game.SoundManager.PlaySE("enemyZakuGroan");
                    SubDepth = 0.05f;
                }
            }
            prevDepth = NextDepth;

            //思考
            mV = new Vector2(0);
            // count is 0 on the first frame and after each 400-frame wrap, so a search also runs
            // on those frames.
            if (count % 10 == 0)//10フレームに一回再検索
            {
                Directions = SolveAStar(Floor, Pos);
                if (Directions != null)
                {
                    //200%になるのを防ぐツラミ
                    if (Directions.First.Value == Direction.EAST)
                    {
                        mV.X += Constants.Dict["ENEMY_CANCERDEAD_VELOCITY"];
                    }
                    else if (Directions.First.Value == Direction.WEST)
                    {
                        mV.X -= Constants.Dict["ENEMY_CANCERDEAD_VELOCITY"];
                    }
                    else if (Directions.First.Value == Direction.SOUTH)
                    {
                        mV.Y += Constants.Dict["ENEMY_CANCERDEAD_VELOCITY"];
                    }
                    else if (Directions.First.Value == Direction.NORTH)
                    {
                        mV.Y -= Constants.Dict["ENEMY_CANCERDEAD_VELOCITY"];
                    }


                    // Scans at most 100 steps for the first EAST or WEST, removing the vertical
                    // steps before it; if none is found, goright keeps its old value.
                    for (int j = 0, i = 100; (j < i) && (Directions.Count != 0); j++)
                    {
                        if (Directions.First.Value == Direction.EAST)
                        {
                            goright = true;
                            break;
                        }
                        else if (Directions.First.Value == Direction.WEST)
                        {
                            goright = false;
                            break;
                        }
                        Directions.RemoveFirst();
                    }
                }
                // lastV changes only on search frames, so the chosen move holds for the next nine
                // frames; a null path stores zero and the enemy only bobs.
                lastV = mV;
            }

            V = CalcVec(mV, lastV);

            if (IsFacingRight == true && goright == false)
            {
                Turn(!IsFacingRight);
            }
            else if (IsFacingRight == false && goright == true)
            {
                Turn(!IsFacingRight);
            }
            count++;
            if (count == 400)
            {
                count = 0;
                Game.SoundManager.PlaySE("enemyZakuGroan");
            }
        }

        Vector2 CalcVec(Vector2 mv, Vector2 lastv)
        {
            float L = 10.0f;
            float f = (float)(Math.PI / 60.0);
            // The bob adds f·L·cos(f·count) with f = π/60, a 120-frame cycle peaking near 0.52 px
            // per frame; the values passed in mv are overwritten.
            mv.Y = lastv.Y + f * L * (float)Math.Cos(f * count);//往復運動
            mv.X = lastv.X;
            if (CurrentDepth > 0)
            {
                mv *= 0.5f;
            }
            return mv;
        }

        public override void SteppedByPlayer(Draw.Shape shape)
        {
            base.SteppedByPlayer(shape);
            Game.SoundManager.PlaySE("enemyDoggyStepped");
        }
        public override void TouchedByDrop(Drop.Drop drop, Draw.Shape shape)
        {
            base.TouchedByDrop(drop, shape);
            Damage(drop.Power);
            Sprite.SetColor("BODY", Color.DarkOrange * 0.7f);
        }

        protected override void Die()
        {
            base.Die();
            count = 0;
            Game.SoundManager.PlaySE("enemyZakuGroan");
            Game.Effects.AddLast(new Effect.Effect(Game, null, this, true, "yararekemuri", new Vector2(0, -40)));
        }
    }
}

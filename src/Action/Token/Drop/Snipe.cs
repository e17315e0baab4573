using System;
using Microsoft.Xna.Framework;
using MissionToDepths.Action.Token.Draw;
using MissionToDepths.Effect;
namespace MissionToDepths.Action.Token.Drop
{
    /// <summary>
    /// 狙い撃ち
    /// </summary>
    class Snipe : Drop
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="pos">生成座標</param>
        /// <param name="v">初速度ベクトル</param>
        /// <param name="gravityFreeCount">重力無視カウント</param>
        /// <param name="parent">持ち主のインスタンス</param>
        public Snipe(Vector2 pos, Vector2 v, int gravityFreeCount, Token parent)
            : base(pos, v, gravityFreeCount, Convert.ToInt32(Constants.Dict["DROP_SNIPE_REMAIN"]), Convert.ToInt32(Constants.Dict["DROP_SNIPE_POWER"]), parent, "drop_snipe")
        {
        }
        /// <summary>
        /// 初期化
        /// </summary>
        /// <param name="pos">生成座標</param>
        /// <param name="v">初速度ベクトル</param>
        /// <param name="gravityFreeCount">重力無視カウント</param>
        /// <param name="parent">持ち主のインスタンス</param>
        public override void Init(Vector2 pos, Vector2 v, int gravityFreeCount, Token parent)
        {
            // base.Init sets Pos and V first, so the depth is read at the new position.
            base.Init(pos, v, gravityFreeCount, parent);
            //奈落に撃つと減速
            // Example: at depth above zero, a speed of 10 becomes 4.
            if (CurrentDepth > 0) V *= 0.4f;
        }
        /// <summary>
        /// 何かに接触したときの動作
        /// </summary>
        public override void TouchSomething()
        {
            Game.SoundManager.PlaySE("shotHit");
            Game.Effects.AddLast(new Effect.Effect(Game, null, this, false, "snipeshock2", new Vector2(0, 0), Angle));
        }
        /// <summary>
        /// 更新処理
        /// </summary>
        public override void Update()
        {
            // Leaving the map bounds on any side ends the shot without playing the hit effect.
            if (Pos.X < 0 || Pos.X > Floor.MapSize.X || Pos.Y < 0 || Pos.Y > Floor.MapSize.Y)
            {
                Die();
                Remove();
            }
            base.Update();
        }
    }
}

/*
 * An extra-life pickup drawn at half alpha that adds one to the player's stock on touch, removes
 * itself and queues the same effects and sound as the heal pickup.
 */
using System;
using Microsoft.Xna.Framework;
using MissionToDepths.Effect;
using MissionToDepths.Action.Token.Draw;
namespace MissionToDepths.Action.Token.Item
{
    /// <summary>
    /// 残機回復アイテム
    /// </summary>
    class OneUp : Item
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="floor">配置フロア</param>
        /// <param name="pos">座標</param>
        public OneUp(Floor floor, Vector2 pos)
            : base(floor, pos, "item_oneup")
        {
            Sprite.StrongAddMotionQueue("stay", -1);
            Alpha = 0.5f;
        }
        /// <summary>
        /// プレイヤーと接触したときの動作
        /// </summary>
        /// <param name="player">プレイヤーのインスタンス</param>
        /// <param name="shape">プレイヤーの当たり判定</param>
        public override void TouchedByPlayer(Player player, Shape shape)
        {
            Game.SoundManager.PlaySE("itemHealGet");
            // Adds to the player stock, not to life; the rest of the sequence matches Heal.
            player.AddPlayerNum(1);
            Die();
            base.TouchedByPlayer(player, shape);
            Game.Effects.AddLast(new Effect.Effect(Game, null, player, true, "itemget", new Vector2(0, 0)));
            Game.Effects.AddLast(new Effect.Effect(Game, null, this, false, "heart", new Vector2(0, 0)));
        }
        /// <summary>
        /// 除去処理
        /// </summary>
        protected override void Die()
        {
            Remove();
            base.Die();
        }
    }
}

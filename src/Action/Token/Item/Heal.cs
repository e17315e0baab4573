/*
 * A pickup that restores one life when the player touches it, then removes itself and queues
 * pickup effects.
 */
using System;
using Microsoft.Xna.Framework;
using MissionToDepths.Effect;
using MissionToDepths.Action.Token.Draw;
namespace MissionToDepths.Action.Token.Item
{
    /// <summary>
    /// 体力回復アイテム
    /// </summary>
    class Heal : Item
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="floor">配置フロア</param>
        /// <param name="pos">座標</param>
        public Heal(Floor floor, Vector2 pos)
            : base(floor, pos, "heal")
        {
            Sprite.StrongAddMotionQueue("stay", -1);
        }
        /// <summary>
        /// プレイヤーと接触したときの動作
        /// </summary>
        /// <param name="player">プレイヤーのインスタンス</param>
        /// <param name="shape">プレイヤーの当たり判定</param>
        public override void TouchedByPlayer(Player player, Shape shape)
        {
            Game.SoundManager.PlaySE("itemHealGet");
            player.AddLife(1);
            // Die calls Remove before base.Die; the effects are queued afterwards, the heart
            // effect still anchored to this removed item.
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

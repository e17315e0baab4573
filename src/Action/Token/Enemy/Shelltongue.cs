/*
 * A tongue attached to a Shell owner, placed at a given angle, that passes drop hits on to that
 * owner. It becomes visible and hittable one frame late, then is removed as soon as the owner's
 * attackdest is set, or fades out once the owner is dead.
 */
using System;
using Microsoft.Xna.Framework;
using MissionToDepths.Action.Token.Draw;
using MissionToDepths.Action.Token.Drop;
namespace MissionToDepths.Action.Token.Enemy
{
    /// <summary>
    /// シェロンギュ（シェミーの周りを回っている敵キャラの舌）
    /// </summary>
    class Shelltongue : Enemy
    {
        /// <summary>
        /// 親キャラの参照
        /// </summary>
        private Shell Owner;
        /// <summary>
        /// シェロンギュ（シェミーの周りを回っている敵キャラの舌）のコンストラクタ
        /// </summary>
        /// <param name="floor">配置フロア</param>
        /// <param name="pos">座標</param>
        /// <param name="owner">親キャラの参照</param>
        public Shelltongue(Floor floor, Vector2 pos, Shell owner, float angle)
            : base(floor, pos, "shelltongue", true, "", null)
        {
            MaxLife = 1000;
            Life = MaxLife;
            count = 0;
            // BODY collision and visibility wait for the second Update, so on its first frame the
            // tongue neither hits nor shows.
            Sprite.DisableShape("BODY");
            Alpha = 0;
            Owner = owner;
            Sprite.StrongAddMotionQueue("attack", 1);
            SubDepth = 0.575f;
            Angle = angle;
            IsFlying = true;
            IsBodiless = true;
        }
        private int count;
        /// <summary>
        /// 更新処理
        /// </summary>
        public override void Update()
        {
            count++;
            if (count == 2)
            {
                Sprite.EnableShape("BODY");
                Alpha = 1;
            }
            base.Update();
            if (Owner.attackdest)
            {
                Remove();
            }
            else if (Owner.IsDead)
            {
                // count is not reset here and rises by two per frame; from 0, as set by this
                // tongue's Die, removal comes after 10 frames at about 0.35 of the alpha.
                count++;
                Alpha *= 0.9f;
                if (count >= 20) Remove();
            }
        }
        /// <summary>
        /// ドロップに接触したときの動作
        /// </summary>
        /// <param name="drop">ドロップのインスタンス</param>
        /// <param name="shape">ドロップの判定</param>
        public override void TouchedByDrop(Drop.Drop drop, Shape shape)
        {
            base.TouchedByDrop(drop, shape);
            // Forwarding makes the owner take the same drop.
            Owner.TouchedByDrop(drop, shape);
            Sprite.SetColor("BODY", Color.White * 0.5f);
        }
        /// <summary>
        /// 除去処理
        /// </summary>
        protected override void Die()
        {
            base.Die();
            count = 0;
        }
    }
}

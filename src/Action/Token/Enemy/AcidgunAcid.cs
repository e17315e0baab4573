/*
 * Drives a flying acid projectile. It starts with velocity v scaled by a constant speed, turns
 * toward the player by at most a fixed angle per tick until ENEMY_ACIDGUNACID_HOMING ticks have
 * passed, and dies after ENEMY_ACIDGUNACID_REMAIN ticks. Landing, pushing or touching the player
 * kills and removes it at once. A death by time instead fades Alpha by 0.05 per tick before
 * removal. The sprite is turned to face the direction of travel every tick.
 */
using System;
using Microsoft.Xna.Framework;
using MissionToDepths.Action.Token.Draw;

namespace MissionToDepths.Action.Token.Enemy
{
    class AcidgunAcid : Enemy
    {
        /// <summary>
        /// Ticks alive. It stops counting once the projectile is dead, because the increment sits
        /// in the else branch.
        /// </summary>
        int RemainCount;

        //コンストラクタ：前進あるのみ
        public AcidgunAcid(Floor floor, Vector2 pos, Vector2 v)
            : base(floor, pos, "acidGunAcid", false, "", null)
        {
            //スプライトにこれしかないのであらかじめセットしてもええかな
            Sprite.StrongAddMotionQueue("stay", -1);
            V = v * Constants.Dict["ENEMY_ACIDGUNACID_SPEED"];
            IsFlying = true;
        }

        public override void Update()
        {
            //死んだらフェードして消える
            if (IsDead)
            {
                if ((Alpha -= 0.05f) <= 0)
                {
                    Remove();
                }
            }
            //一定時間たったら（表に出て）自滅
            else if (RemainCount++ > Constants.Dict["ENEMY_ACIDGUNACID_REMAIN"])
            {
                Die();
            }

            //一定時間たつまでホーミング
            if (RemainCount < Constants.Dict["ENEMY_ACIDGUNACID_HOMING"])
            {
                //こっからベクトルの向き計算
                Vector2 toPlayer = Floor.Player.Pos - Pos;
                // Gets the angle between the velocity and the line to the player from the dot
                // product. A NaN result, from a zero-length vector or a cosine rounded past 1,
                // counts as already aimed.
                double angle = Math.Acos(Vector2.Dot(toPlayer, V) / (toPlayer.Length() * V.Length()));
                if (Double.IsNaN(angle))
                {
                    angle = 0;
                }
                // The sign of the cross product picks the turn direction; 0 turns as positive.
                float cross = Enemy.Cross(V, toPlayer);
                cross = cross < 0 ? -1 : 1;

                //回転
                if (angle > Constants.Dict["ENEMY_ACIDGUNACID_ROTANGLE"])
                {
                    // The turn is capped at ENEMY_ACIDGUNACID_ROTANGLE per tick, in the direction
                    // given by the sign of the cross product.
                    V = RotVector(V, cross * Constants.Dict["ENEMY_ACIDGUNACID_ROTANGLE"]);
                }
                else
                {
                    V = RotVector(V, cross * angle);
                }
            }

            //画像を進行方向に向ける
            Angle = -(float)Math.Atan2(-V.Y, -V.X);

            base.Update();
        }

        //着地したら自滅
        public override void Land(Plate plate, float t1, float t2)
        {
            // Dies and removes itself before the base handler runs.
            Die();
            Remove();
            base.Land(plate, t1, t2);
        }

        //プレイヤーを押したら自滅
        public override void Push(Vector2 vec, Plate plate)
        {
            Die();
            Remove();
            base.Push(vec, plate);
        }

        //プレイヤーに触れても自滅
        public override void TouchedByPlayer(Player player, Shape shape)
        {
            Die();
            Remove();
            base.TouchedByPlayer(player, shape);
        }
    }
}

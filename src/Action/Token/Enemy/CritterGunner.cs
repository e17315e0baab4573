/*
 * A ranged critter enemy that, while FollowingPlate is set, either walks back and forth or fires
 * three-shot volleys at the player. Each Update takes one branch: a running volley timed by
 * ShootCount, a new volley when the player enters the view cone, or walking with random turns
 * timed by Count. GoToShotState fixes the aim once per volley in ShootAngle, which CreateBullet,
 * CreateBulletEffect and Draw read back with the same facing-based mirroring.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using MissionToDepths.Action.Token.Gimmick;
using MissionToDepths.Action.Token.Drop;
using MissionToDepths.Action.Token.Draw;
using MissionToDepths.Effect;
using Microsoft.Xna.Framework.Graphics;
namespace MissionToDepths.Action.Token.Enemy
{
    /// <summary>
    /// クリッター（遠距離）
    /// </summary>
    class CritterGunner : Enemy
    {
        /// <summary>
        /// 発射中か
        /// </summary>
        private bool IsShooting;
        /// <summary>
        /// 発射カウント
        /// </summary>
        private int ShootCount;
        /// <summary>
        /// 発射角度
        /// </summary>
        private float ShootAngle;
        /// <summary>
        /// プレイヤーが視界に入っているか
        /// </summary>
        private bool IsPlayerInEyeSight
        {
            get
            {
                Vector2 pv = Floor.Player.Pos - Pos;
                if (pv.Length() > Constants.Dict["ENEMY_GUNNER_EYE_RADIUS"])
                {
                    return false;
                } 
                // Mirroring X when facing left measures the angle from the facing direction, so 0
                // is straight ahead and, with Y growing downward, negative angles point up.
                // Example: a player 100 px ahead and 100 px above gives -π/4, in sight only if
                // ENEMY_GUNNER_EYE_UP exceeds about 0.785; a player behind gives about ±π.
                float pangle = IsFacingRight ? (float)Math.Atan2(pv.Y, pv.X) : (float)Math.Atan2(pv.Y, -pv.X);
                return pangle > -Constants.Dict["ENEMY_GUNNER_EYE_UP"] && pangle < Constants.Dict["ENEMY_GUNNER_EYE_DOWN"];
            }
        }
        /// <summary>
        /// カウント
        /// </summary>
        private int mCount;
        /// <summary>
        /// 進行方向切り替え
        /// </summary>
        private int Count
        {
            get
            {
                return mCount;
            }
            set
            {
                // Wraps the counter into 0..ENEMY_GUNNER_CHECK_FRAME; with a check frame of 60 it
                // runs 0 to 60 and back to 0, so the turn roll comes once per 61 walking frames.
                mCount = value % ((int)Constants.Dict["ENEMY_GUNNER_CHECK_FRAME"] + 1);
            }
        }

        /// <summary>
        /// 乱数
        /// </summary>
        private Random Rand = new Random();

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="floor">配置フロア</param>
        /// <param name="pos">座標</param>
        /// <param name="properties">tmxプロパティ</param>
        /// <param name="gate">専用門のポインタ</param>
        public CritterGunner(Floor floor,Vector2 pos,Dictionary<string,string> properties,Gate gate )
            : base(floor,pos,"critter_gunner",properties["IsFacingRight"]=="true"?true:false,properties["TriggerID"],gate)
        {
            MaxLife = (int)Constants.Dict["ENEMY_CRITTER_LIFE"];
            Life = MaxLife;
            Sprite.StrongAddMotionQueue("walk", -1);
            ArmTexture = floor.Content.Load<Texture2D>(@"Action\Token\Enemy\Critter\Gunner\Arm\gunner_shoot_arm_001");
        }
        /// <summary>
        /// 銃用画像
        /// </summary>
        Texture2D ArmTexture;
        /// <summary>
        /// 更新処理
        /// </summary>
        public override void Update()
        {
            // A dead gunner keeps moving and animating through base.Update until it leaves the
            // window.
            if (IsDead && !IsInsideWindow) Remove();
            if (FollowingPlate != null)
            {
                if (IsShooting)
                {
                    // A volley lasts 66 frames: ShootCount is not advanced at 66, and either
                    // GoToShotState restarts it at 0 with a fresh aim or the gunner walks again
                    // with Count reset.
                    if (ShootCount == 66)
                    {
                        if (IsPlayerInEyeSight) GoToShotState();
                        else
                        {
                            IsShooting = false;
                            Count = 0;
                        }
                    }
                    else
                    {
                        // Timeline from ShootCount 0: muzzle effects at 24, 30 and 36, bullets at
                        // 30, 36 and 42, so each effect leads its bullet by six frames.
                        if(ShootCount == 24) CreateBulletEffect();
                        if (ShootCount == 30) { CreateBullet(); CreateBulletEffect(); }
                        if (ShootCount == 36) { CreateBullet(); CreateBulletEffect(); }
                        if (ShootCount == 42) CreateBullet();
                        ShootCount++;
                    }
                }
                else if (IsPlayerInEyeSight)
                {
                    GoToShotState();
                }
                else
                {
                    // Speed is reapplied every walking frame with the facing's sign, e.g. a walk
                    // speed of 2 becomes -2 facing left.
                    RelativeV = Constants.Dict["ENEMY_CRITTER_WALK_V"];
                    RelativeV = RelativeV * (IsFacingRight? 1 : -1);
                    Sprite.StrongAddMotionQueue("walk", -1);
                    // Turns always at an edge; otherwise only when Count reaches the check frame,
                    // with probability ENEMY_GUNNER_TURN_PROB. RelativeV was signed for the old
                    // facing, so it is negated after Turn.
                    if (IsBesideEdge || (Count == (int)Constants.Dict["ENEMY_GUNNER_CHECK_FRAME"] && Rand.NextDouble() <= Constants.Dict["ENEMY_GUNNER_TURN_PROB"]))
                    {
                        Turn(!IsFacingRight);
                        RelativeV *= -1;
                    }
                    Count += 1;
                }
            }
            base.Update();
        }
        /// <summary>
        /// 弾生成
        /// </summary>
        private void CreateBullet()
        {
            //斜め下を狙っているときの係数
            Vector2 fixv = IsFacingRight ? new Vector2((float)Math.Cos(ShootAngle), (float)Math.Sin(ShootAngle)) : new Vector2(-(float)Math.Cos(ShootAngle), -(float)Math.Sin(ShootAngle));
            //弾を発射する
            Floor.Enemies.AddLast(new CritterBullet(Floor, Pos + fixv * 70, fixv * Constants.Dict["ENEMY_GUNNER_BULLET_V"]));
            // CreateBulletEffect plays the same sound, so frames 30 and 36 request it twice.
            Game.SoundManager.PlaySE("enemyGunnerShot");
        }
        /// <summary>
        /// 弾開始時のエフェクト生成処理
        /// </summary>
        private void CreateBulletEffect()
        {
            //斜め下を狙っているときの係数
            Vector2 fixv = IsFacingRight ? new Vector2((float)Math.Cos(ShootAngle), (float)Math.Sin(ShootAngle)) : new Vector2(-(float)Math.Cos(ShootAngle), -(float)Math.Sin(ShootAngle));
            //発射時用のエフェクトを生成する
            Game.Effects.AddLast(new Effect.Effect(Game, null, this, false, "gunnneracid", fixv * 70));
            Game.SoundManager.PlaySE("enemyGunnerShot");
        }
        /// <summary>
        /// 発射状態に移行
        /// </summary>
        private void GoToShotState()
        {
            // The aim is fixed here for the whole volley and not updated while it runs.
            RelativeV = 0;
            IsShooting = true;
            ShootCount = 0;
            Sprite.StrongAddMotionQueue("shot", 1);
            // Facing left, the vector to the player is negated before Atan2, and CreateBullet
            // negates cos and sin back. Example: player 100 px straight left gives Atan2(0, 100) =
            // 0 and a bullet direction of (-1, 0).
            ShootAngle = IsFacingRight ? (float)Math.Atan2((Floor.Player.Pos - Pos).Y, (Floor.Player.Pos - Pos).X) : (float)Math.Atan2(-(Floor.Player.Pos - Pos).Y, -(Floor.Player.Pos - Pos).X);
        }
        /// <summary>
        /// 描画処理
        /// </summary>
        /// <param name="spriteBatch">スプライトバッチ</param>
        public override void Draw(SpriteBatch spriteBatch)
        {
            base.Draw(spriteBatch);
            if (IsShooting)
            {
                //反転処理
                SpriteEffects spriteEffect = IsFacingRight ? SpriteEffects.None : SpriteEffects.FlipHorizontally;
                //銃の描画処理
                spriteBatch.Begin();
                // The arm pivots on texture pixel (82, 63) and flips with the body; this Begin/End
                // pair needs the batch closed on entry, since XNA's Begin throws otherwise.
                spriteBatch.Draw(ArmTexture, Pos - Floor.Camera.DrawBase, null, Color.White, ShootAngle, new Vector2(82f, 63f), 1f, spriteEffect, 0f);
                spriteBatch.End();
            }
        }
        /// <summary>
        /// 着地時の処理
        /// </summary>
        /// <param name="plate">着地したプレート</param>
        /// <param name="t1">イベント時刻１</param>
        /// <param name="t2">イベント時刻２</param>
        public override void Land(Plate plate, float t1, float t2)
        {
            base.Land(plate, t1, t2);
            // Landing restarts walking at once in the facing direction.
            RelativeV = Constants.Dict["ENEMY_CRITTER_WALK_V"];
            RelativeV = RelativeV * (IsFacingRight ? 1 : -1);
        }
        /// <summary>
        /// ドロップに接触したときの動作
        /// </summary>
        /// <param name="drop">ドロップのインスタンス</param>
        /// <param name="shape">ドロップの判定</param>
        public override void TouchedByDrop(Drop.Drop drop, Shape shape)
        {
            // Each drop hit costs drop.Power life; at zero or below the gunner dies.
            Damage(drop.Power);
            if (Life <= 0) Die();
            Sprite.SetColor("BODY", Color.White * 0.5f);
            base.TouchedByDrop(drop, shape);
        }
        /// <summary>
        /// プレイヤーに踏まれたときの動作
        /// </summary>
        /// <param name="shape">プレイヤーの判定</param>
        public override void SteppedByPlayer(Shape shape)
        {
            // A stomp kills regardless of remaining life.
            Die();
            base.SteppedByPlayer(shape);
        }
        /// <summary>
        /// プレイヤーに横から押されたときの動作
        /// </summary>
        public override void Push(Vector2 vec, Plate plate)
        {
            base.Push(vec, plate);
            // Speed is set after Turn, so it follows the new facing.
            Turn(!IsFacingRight);
            RelativeV = Constants.Dict["ENEMY_CRITTER_WALK_V"];
            RelativeV = RelativeV * (IsFacingRight ? 1 : -1);
        }
        /// <summary>
        /// 除去処理
        /// </summary>
        protected override void Die()
        {
            Jump(new Vector2(0, -8));
            Sprite.StrongAddMotionQueue("die", 1);
            IsBodiless = true;
            // Ends the volley branch in Update and hides the arm in Draw.
            IsShooting = false;
            Game.SoundManager.PlaySE("enemyCritterDie");
            base.Die();
        }
    }
}

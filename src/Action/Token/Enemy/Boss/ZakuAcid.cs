/*
 * A homing acid shot spawned by a Zaku boss, or with no owner as a smaller 40-life variant. For
 * lounchtime frames it fades in, rides on the owner's velocity and has its BODY shape disabled. At
 * that frame it becomes hittable, plays the throw sound, and moves along its Angle. It turns
 * toward the player by at most 0.02 rad per frame until 60 frames after launch, then flies
 * straight. Speed scales with remaining life. It dies at dietime, on touching the player, or when
 * the owner dies or is damaged. Death restarts count and fades it for 30 frames before removal and
 * Owner.AcidEnd.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MissionToDepths.Action.Token.Draw;
using MissionToDepths.Effect;

namespace MissionToDepths.Action.Token.Enemy.Boss
{
    class ZakuAcid : Enemy
    {
        /// <summary>
        /// May be null. The constructor then picks the small sprite and 40 life, and every use of
        /// Owner here is guarded.
        /// </summary>
        private Zaku Owner;

        private Vector2 toplayer = new Vector2(0);
        private Vector2 mV = new Vector2(0);
        private bool shrinkStarted;
        private bool linear;

        private int count;
        private int smallcount;
        /// <summary>
        /// Frame counts: the shot launches at count 100 and dies at count 300.
        /// </summary>
        private int lounchtime = 100;
        private int dietime = 300;

        private float zakuacidspeed;
        public ZakuAcid(Floor floor, Vector2 pos, Zaku owner, bool IsFacingRight)

            : base(floor, pos, owner == null?"zakuacidsmall":"zakuacid", true)
        {
            MaxLife = owner == null?40:80;

            Life = MaxLife;

            Sprite.StrongAddMotionQueue("larger", -1);

            Sprite.DisableShape("BODY");

            this.IsFlying = true;
            this.IsBodiless = true;
            this.Owner = owner;

            this.Alpha = 0f;

            toplayer = this.Floor.Player.Pos - Pos;
            // Angle 0 means moving up the screen (see the velocity below), so adding about π/2 to
            // the atan2 heading converts the direction toward the player into that convention.
            this.Angle = (float)Math.Atan2(toplayer.Y, toplayer.X) + 1.57f;

            zakuacidspeed = Constants.Dict["ENEMY_ZAKU_ACIDSPEED"];

            this.SubDepth = 0.42f;
        }

        public override void Update()
        {

            base.Update();
            // Incremented after base.Update, so the first frame sees count 1.
            count++;

            if (IsDead)
            {
                // 徐々に消える
                Alpha *= 0.9f;
                // Die resets count to 0, so removal comes 31 frames after death. Alpha has by then
                // shrunk by 0.9^31, about 0.038.
                if (count > 30)
                {
                    if (Owner != null)
                    {
                        Owner.AcidEnd();
                    }
                    Remove();
                }
                return;
            }

            if (Owner != null)
            {
                if (Owner.IsDead || Owner.State == ZakuState.Damaged)
                {
                    Die();
                }
            }

            if (count <= lounchtime)
            {
                // Adds 0.01 per frame over counts 1..100. The line below then pins it to exactly 1
                // so float steps cannot leave it short.
                Alpha += 1f / lounchtime;
            }

            if (count == lounchtime)
            {
                Sprite.StrongAddMotionQueue("normal", -1);

                Sprite.EnableShape("BODY");
                Alpha = 1f;

                this.Floor.Game.SoundManager.PlaySE("enemyCyclopsNage");

            }

            if (!linear)
            {//基本の角度を自分の方向と平行に定める
                // Unit heading vector, with π/2 taken off to undo the Angle convention.
                Vector2 basedAngle = new Vector2((float)Math.Cos(this.Angle - Math.PI / 2), (float)Math.Sin(this.Angle - Math.PI / 2));

                //自分から見たプレイヤーの相対座標を求める
                Vector2 relatively = this.Floor.Player.Pos - this.Pos;

                //内積からその微少回転量を求める
                //内積の値の範囲外のとき、NaNになるので注意
                double rot = Math.Acos(Vector2.Dot(relatively, basedAngle) / (relatively.Length() * basedAngle.Length()));

                if (double.IsNaN(rot))
                {
                    rot = 0;
                }


                //外積からどちら側に回転するべきか求める
                float cross = Cross(basedAngle, relatively);
                // A cross value of 0 (player dead ahead or directly behind) turns the same way as a
                // positive one.
                cross = cross < 0 ? -1 : 1;

                //毎フレーム0.02ラジアンずつ回転する
                if (rot > 0.02f)
                {
                    // The turn is clamped, so with a static player a 0.5 rad gap takes 25 frames
                    // to close. The else branch turns by exactly the remaining gap, so the heading
                    // settles without overshoot.
                    basedAngle = RotVector(basedAngle, cross * 0.02f);

                }
                else
                {
                    basedAngle = RotVector(basedAngle, cross * (float)rot);
                }

                this.Angle = (float)Math.Atan2(basedAngle.Y, basedAngle.X) + (float)Math.PI / 2;
            }
            else
            {
                AngleV = 0;
            }

            // Homing runs from count 1, during the fade-in too, through count 160. The flag set
            // here takes effect from the next frame.
            if (count >= lounchtime + 60)
            {
                linear = true;
            }
            if (count >= lounchtime)
            {
                // Speed is s·(0.25 + 0.75·Life/MaxLife), computed in float, so at full life it is
                // s, and at Life 40 of 80 it is 0.625·s.
                mV.X = (float)Math.Sin(Angle) * (zakuacidspeed * 0.25f + zakuacidspeed * 0.75f * Life / MaxLife);
                mV.Y = -(float)Math.Cos(Angle) * (zakuacidspeed * 0.25f + zakuacidspeed * 0.75f * Life / MaxLife);

                V = mV;
            }
            else if (Owner != null)
            {
                // Before launch an ownerless acid keeps whatever V it already has.
                V = Owner.V;
            }

            if (count >= dietime)
            {
                Die();
            }


            // The float casts avoid integer division. The threshold is Life ≤ 76 of 80, or Life ≤
            // 38 of 40.
            if ((float)Life / (float)MaxLife <= 0.95)
            {
                if (!shrinkStarted)
                {
                    Sprite.StrongAddMotionQueue("smaller1", 1);

                    shrinkStarted = true;

                    Game.Effects.AddLast(new Effect.Effect(Game, null, this, true, "zakuacidend", new Vector2(0)));
                }

                // Keeps counting every frame below the threshold. The second motion is queued
                // exactly 50 frames after the first.
                smallcount++;

                if (smallcount == 50)
                {
                    Sprite.StrongAddMotionQueue("small1", 1);
                }
            }
        }

        public override void TouchedByDrop(MissionToDepths.Action.Token.Drop.Drop drop, Shape shape)
        {

            base.TouchedByDrop(drop, shape);

            // Drops before launch do no damage. Damage applies from count 101.
            if (count > lounchtime)
                Damage(drop.Power);
        }

        public override void TouchedByPlayer(Player player, Shape shape)
        {

            base.TouchedByPlayer(player, shape);
            Die();
        }

        protected override void Die()
        {

            base.Die();

            Game.Effects.AddLast(new Effect.Effect(Game, null, this, true, "zakuacidend", new Vector2(0)));

            Sprite.DisableShape("BODY");

            // Restarts count so the 30-frame death fade in Update is timed from here.
            count = 0;
        }
    }
}

/*
 * A projectile token launched by a parent token. After Init it flies free of gravity. Once
 * GravityFreeCountMax frames have passed, IsFlying is cleared, unless CurrentDepth is above zero,
 * which keeps it flying. After RemainCountMax living frames it dies, then fades over 20 frames and
 * removes itself. Every frame its Angle is re-derived from its velocity. Touch handlers play the
 * hit sound, kill and remove the drop, and add a "kemuri" effect at it.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MissionToDepths.Action.Token.Drop
{
    class Drop : Token
    {
        // 親トークン
        private Token mParentToken;

        // 落下し始めまでの時間
        protected int GravityFreeCount;
        /// <summary>
        /// GravityFreeCount counts updates since Init and is incremented at the end of each Update.
        /// Max is the grace period before IsFlying can be cleared.
        /// </summary>
        protected int GravityFreeCountMax;

        // 存在可能時間
        private int RemainCount;
        /// <summary>
        /// RemainCount counts living updates. Max is the lifetime limit that triggers Die.
        /// </summary>
        private int RemainCountMax;

        // ダメージ
        private int mPower;
        const int MaxPower = 9999;

        public Token ParentToken
        {
            get { return mParentToken; }
            private set { mParentToken = value; }
        }

        /// <summary>
        /// While debug key Y (攻撃力最大) is on, every drop hits with MaxPower, enough to beat any enemy at once.
        /// </summary>
        public int Power
        {
            get { return (Floor.Scene.ActDebugManager != null && Floor.Scene.ActDebugManager.InfinitePower) ? MaxPower : mPower; }
            private set { mPower = value; }
        }

        /// <summary>
        /// Counts updates since death and drives the fade-out Alpha.
        /// </summary>
        private int FadeCount;

        // 攻撃用オブジェクト
        public Drop(Vector2 pos, Vector2 v, int gravityFreeCount, int remainCount, int power, Token parent, string name)

            : base(parent.Floor, pos, name, true)
        {

            // Init is virtual, so an override such as Shower's runs here before the subclass
            // constructor body. RemainCountMax and Power are set after it and are left alone by
            // Init, so calling Init again keeps them.
            Init(pos, v, gravityFreeCount, parent);

            RemainCountMax = remainCount;
            Power = power;
        }

        public virtual void Init(Vector2 pos, Vector2 v, int gravityFreeCount, Token parent)
        {

            this.Floor = parent.Floor;
            this.Pos = pos;
            this.V = v;
            this.GravityFreeCountMax = gravityFreeCount;
            this.ParentToken = parent;
            RefreshAngle();
            this.SubDepth = 0.4f;
            this.Alpha = 1f;
            Revive();

            this.IsEnabled = true;
            this.IsRemoved = false;

            this.IsFlying = true;
            this.IsBodiless = false;
            this.prevDepth = 0f;

            // All per-shot counters restart, so calling Init again gives a fresh flying drop.
            GravityFreeCount = 0;
            RemainCount = 0;
            FadeCount = 0;
        }

        public override void Update()
        {

            if (IsDead)
            {

                // FadeCount runs 1..20, so Alpha steps from 0.95 down to 0, and Remove is called
                // on the 20th update after death.
                if (++FadeCount == 20)
                {
                    Remove();
                }

                Alpha = 1f - (FadeCount / 20f);
            }
            else
            {
                // 消えていないトークンの一定時間自動消滅
                if (RemainCount++ > RemainCountMax)
                {
                    Die();
                }
            }

            // 水中にあるかどうかの判定
            if (CurrentDepth > 0)
            {

                IsFlying = true;
            }
            else
            {
                if (IsFlying)
                {

                    // GravityFreeCount equals k-1 during update k. With GravityFreeCountMax 10,
                    // IsFlying is cleared on the 11th update if not under water.
                    if (GravityFreeCount >= GravityFreeCountMax)
                    {
                        IsFlying = false;
                    }
                }
            }

            this.RefreshAngle();

            this.GravityFreeCount++;
            base.Update();
        }

        private void RefreshAngle()
        {
            // Atan only spans -π/2..π/2, so adding π for negative V.X recovers leftward headings.
            // For example, V (-3,0) gives Atan(-0) + π = π. A V.X of zero with non-zero V.Y
            // divides to ±infinity, and Atan returns ±π/2.
            this.Angle = (float)Math.Atan(V.Y / V.X);

            if (V.X < 0f)
            {
                this.Angle += (float)Math.PI;
            }
        }

        /// <summary>
        /// 何かに触れた(盾とプレイヤーを除く)際のアクション
        /// </summary>
        public virtual void TouchSomething()
        {

            this.Floor.Game.SoundManager.PlaySE("shotHit");

            Die();
            Remove();

            Game.Effects.AddLast(new Effect.Effect(Game, null, this, false, "kemuri", new Vector2(0)));
        }

        /// <summary>
        /// 盾に触れた際のアクション
        /// </summary>
        public virtual void TouchPlate(Plate plate)
        {

            // Runs the same steps as TouchSomething, but as a separate virtual that subclasses may
            // override independently.
            this.Floor.Game.SoundManager.PlaySE("shotHit");

            Die();
            Remove();

            Game.Effects.AddLast(new Effect.Effect(Game, null, this, false, "kemuri", new Vector2(0)));
        }
    }
}

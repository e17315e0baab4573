/*
 * Enemy whose life comes from a constructor argument. A boss gauge is registered on the floor when
 * it is created and removed when it dies, and its life is printed as debug text on each update.
 */
using Microsoft.Xna.Framework;

namespace MissionToDepths.Action.Token.Enemy.Boss
{
    class Boss : Enemy
    {
        protected int StageClearCount = 0;

        /// <summary>イベントの前かどうか</summary>
        public bool BeforeIvent = true;

        /// <summary>Constructor</summary>
        public Boss(Floor floor, Vector2 pos, string name, bool isFacingRight, string triggerID, int maxLife)
            : base(floor, pos, name, isFacingRight, triggerID, null)
        {
            MaxLife = maxLife;
            Life = MaxLife;

            floor.InitBossGauge(this);
        }

        /// <summary>Call once per frame</summary>
        public override void Update()
        {
            //デバッグ出力
            Game.StringManager.SetQueue(new Vector2(0, 169), "BossLife = " + this.Life + "/" + this.MaxLife, Color.White);

            base.Update();
        }

        /// <summary>Call when CharacterClass is dead</summary>
        protected override void Die()
        {
            // The gauge is removed before the base death handling runs.
            this.Floor.DisposeBossGauge(this);

            base.Die();

        }

    }
}

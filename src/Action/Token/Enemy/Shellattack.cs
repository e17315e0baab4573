/*
 * Attack sprite spawned for a Shell. It lives until the owner dies or the owner sets attackdest.
 */
using System;
using Microsoft.Xna.Framework;

namespace MissionToDepths.Action.Token.Enemy{
    class Shellattack : Enemy{
        private Shell Owner;
        public Shellattack(Floor floor, Vector2 pos, Shell owner)
            : base(floor, pos, "shellattack")
        {
            MaxLife = 1000;
            Life = MaxLife;
            Owner = owner;
            Sprite.StrongAddMotionQueue("attack", -1);
            SubDepth = 0.55f;
            IsFlying = true;
        }

        public override void Update()
        {
            base.Update();
            if (Owner.IsDead)
            {
                Remove();
            }
            if (Owner.attackdest)
            {
                // Clearing the flag makes it a one-time signal, so the next attack the Shell
                // spawns is not removed at once.
                Owner.attackdest = false;
                Remove();
            }
        }
        
        protected override void Die()
        {
            base.Die();
        }
    }
}

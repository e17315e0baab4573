/*
 * A stationary shell enemy that charges an attack while the player stays inside a cone above it.
 * Clap sounds mark the last 40 frames of the charge. It then spawns a tongue and an attack object
 * aimed at where the player is, and rests before it can charge again. Life, coin count and wait
 * time come from map properties, falling back to constants. It drops coins on death and is removed
 * once dead and off-window.
 */
using System;
using Microsoft.Xna.Framework;
using System.Collections.Generic;

using MissionToDepths.Effect;
using MissionToDepths.Action.Token.Draw;
using MissionToDepths.Action.Token.Drop;
using MissionToDepths.Scene;
namespace MissionToDepths.Action.Token.Enemy
{
    class Shell : Enemy
    {
        /// <summary>
        /// Number of coins spawned by CreateCoins on death.
        /// </summary>
        private int coinnum;
        /// <summary>
        /// Consecutive updates the player has spent inside the cone; it returns to 0 when the
        /// player leaves the cone or after a shot.
        /// </summary>
        private int count=0;
        
        private int restcount = 0;
        /// <summary>
        /// Charge length in updates; the clap cues fire at waittime-40, -30, -20 and -10. For
        /// example, with 100 they fire at counts 60, 70, 80 and 90, and the attack fires at 100.
        /// </summary>
        private int waittime;
        /// <summary>
        /// Angle in radians from the shell to the player, recomputed every update and handed to the
        /// tongue when it fires.
        /// </summary>
        private float theta = 0;
        
        /// <summary>
        /// Public flag that the spawned attack objects consult; the constructor clears it, and the
        /// shell sets it true only when a rest period ends.
        /// </summary>
        public bool attackdest=false;
        public Shell(Floor floor, Vector2 pos, Dictionary<string, string> properties)
            : base(floor, pos, "shell", properties["IsFacingRight"] == "true", properties["TriggerID"],null)
        {
            // A per-map Life property overrides the shared constant, and the same pattern repeats
            // for CoinNum and WaitTime.
            if (properties.ContainsKey("Life"))
            {
                MaxLife = Convert.ToInt32(properties["Life"]);
            }
            else
            {
                MaxLife = Convert.ToInt32(Constants.Dict["ENEMY_SHELL_LIFE"]);
            }
            Life = MaxLife;

            if (properties.ContainsKey("CoinNum"))
            {
                coinnum = Convert.ToInt32(properties["CoinNum"]);
            }
            else
            {
                coinnum = Convert.ToInt32(Constants.Dict["ENEMY_SHELL_COINNUM"]);
            }
            
            
            if (properties.ContainsKey("WaitTime"))
            {
                waittime = Convert.ToInt32(properties["WaitTime"]);
            }
            else
            {
                waittime= Convert.ToInt32(Constants.Dict["ENEMY_SHELL_WAITTIME"]);
            }
            Sprite.StrongAddMotionQueue("normal",-1);
            attackdest = false;
        }
        /// <summary>
        /// restcount == 0 means charging toward an attack; any other value means resting after one.
        /// </summary>
        public override void Update()
        {
            if (IsDead && !IsInsideWindow)
            {
                Remove();
            }
            // base.Update runs before the dead check, so a dead shell still gets the base update
            // but skips all charge and attack logic.
            base.Update();
            if(IsDead)
            {
                return;
            }
            // Screen Y grows downward, so a player directly above gives -π/2 and a player level to
            // the right gives 0.
            theta = (float)Math.Atan2((double)(Floor.Player.Pos.Y - Pos.Y), (double)(Floor.Player.Pos.X - Pos.X));
            if (restcount == 0)
            {
                // The cone runs from -144° to -36°, that is, within 54° of straight up. A player
                // at -π/2 keeps charging, while one at 0 resets the count.
                if (-Math.PI/5 > theta && -Math.PI*4/5 < theta)
                {
                    count++;
                }
                else
                {

                    // Leaving the cone resets the count, so the charge has to be uninterrupted.
                    Sprite.StrongAddMotionQueue("normal", -1);
                    count = 0;
                }
                if(count == waittime-40)
                {
                 Sprite.StrongAddMotionQueue("pakupaku", -1);
                    if (IsInsideWindow)
                    {
                        Game.SoundManager.PlaySE("enemyShellClap");
                    }
                 
                 }
                if(count == waittime - 30)
                {
                    if (IsInsideWindow)
                    {
                        Game.SoundManager.PlaySE("enemyShellClap");
                    }
                }
                if(count == waittime - 20)
                {
                    if (IsInsideWindow)
                    {
                        Game.SoundManager.PlaySE("enemyShellClap");
                    }
                }
                if(count == waittime - 10)
                {
                    if (IsInsideWindow)
                    {
                        Game.SoundManager.PlaySE("enemyShellClap");
                    }
                }
           if (count == waittime)
            {
                        Sprite.StrongAddMotionQueue("attack", -1);
                        if (IsInsideWindow)
                        {
                            Game.SoundManager.PlaySE("playerAcid");
                        }
                        // The tongue gets the current theta, so it points where the player was on
                        // the firing frame. It goes in before the attack so that it still sees
                        // attackdest before Shellattack clears it.
                        Floor.Enemies.AddLast(new Shelltongue(Floor, Pos, this, theta));
                        Floor.Enemies.AddLast(new Shellattack(Floor, Pos, this));
                        // Setting restcount to 1 switches Update to the resting branch on the next
                        // frame.
                        count = 0;
                        restcount = 1;
                        

                    }
            }

            else
            {
                restcount++;
                // Rest counts from 1 up to 131, so the shell waits 130 updates before it charges
                // again.
                if (restcount == 131)
                {
                    Sprite.StrongAddMotionQueue("normal", -1);
                    restcount = 0;
                    attackdest = true;
                }
                
            }
        }
        public override void SteppedByPlayer(Shape shape)
        {
            base.SteppedByPlayer(shape);
        }
        public override void TouchedByDrop(Drop.Drop drop, Shape shape)
        {
            // Drops that hit after death are ignored, so the coins and death effect cannot be
            // triggered twice from here.
            if (!IsDead)
            {
                base.TouchedByDrop(drop, shape);
                Damage(drop.Power);
                Sprite.SetColor("BODY", Color.White * 0.5f);
            }
        }
        protected override void Die()
        {
            // Coins and the away effect are produced after base.Die has run.
            base.Die();
            Game.SoundManager.PlaySE("enemyZakuSmallAcid");
            CreateCoins(coinnum, 20);
            Game.Effects.AddLast(new Effect.Effect(Game, null, this, true, "awayarare", new Vector2(0, 0)));
            Sprite.StrongAddMotionQueue("yarare", -1);
        }
    }
}

/*
 * A stationary biting enemy configured from map properties, with three variants chosen by Type.
 * Normal and Purple run a two-phase cycle in Update: while attackcount is 0 it waits for the
 * player to enter a box just above it and counts toward preattack and bite, then attackcount
 * drives the timed bite, retreat and reset. Shooter instead appears once when the player lands
 * nearby and spawns a Pakkunshooterhead. Hit shapes stay off except during an attack, and death
 * drops coinnum coins.
 */
using System;
using System.Collections.Generic;
using MissionToDepths.Effect;
using Microsoft.Xna.Framework;
using MissionToDepths.Action.Token.Drop;
using MissionToDepths.Action.Token.Draw;
namespace MissionToDepths.Action.Token.Enemy
{
    /// <summary>
    /// パックン
    /// </summary>
    class Pakkun : Enemy
    {
        /// <summary>
        /// ドロップするお金の枚数
        /// </summary>
        private int coinnum;
        /// <summary>
        /// Frames since the Normal/Purple trigger, or since the Shooter appeared; the Shooter path
        /// never resets it.
        /// </summary>
        private int count;
        /// <summary>
        /// 0 while waiting; otherwise the frame of the running attack, from 1 to 147.
        /// </summary>
        private int attackcount;
        /// <summary>
        /// The bite comes waittime + togewaittime frames after the trigger, with the preattack
        /// motion at togewaittime.
        /// </summary>
        private int waittime;
        private int togewaittime;
        private bool IsShooter;
        private bool ShootertobeAttack;
        /// <summary>
        /// Whether the player stood on a plate last frame, so a landing shows as a change from
        /// false to true.
        /// </summary>
        private bool PlayerLandPrev;
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="floor">配置フロア</param>
        /// <param name="pos">座標</param>
        /// <param name="properties">tmxプロパティ</param>
        public Pakkun(Floor floor, Vector2 pos, Dictionary<string, string> properties)
            : base(floor, pos, SwitchSpriteScript(properties["Type"]), properties["IsFacingRight"] == "true" ? true : false, properties["TriggerID"], null)
        {
            // Map properties override Life, CoinNum and the wait times; missing keys fall back to
            // constants, and a non-numeric value makes Convert.ToInt32 throw.
            if (properties.ContainsKey("Life"))
            {
                MaxLife = Convert.ToInt32(properties["Life"]);
            }
            else
            {
                MaxLife = Convert.ToInt32(Constants.Dict["ENEMY_PAKKUN_LIFE"]);
            }
            Life = MaxLife;
            if (properties.ContainsKey("CoinNum"))
            {
                coinnum = Convert.ToInt32(properties["CoinNum"]);
            }
            else
            {
                coinnum = Convert.ToInt32(Constants.Dict["ENEMY_PAKKUN_COINNUM"]);
            }
            if (properties["Type"] == "Normal")
            {
                if (properties.ContainsKey("WaitTime"))
                {
                    waittime = Convert.ToInt32(properties["WaitTime"]);
                }
                else
                {
                    waittime = Convert.ToInt32(Constants.Dict["ENEMY_PAKKUN_WAITTIME"]);
                }
                if (properties.ContainsKey("TogeWaitTime"))
                {
                    togewaittime = Convert.ToInt32(properties["TogeWaitTime"]);
                }
                else
                {
                    togewaittime = Convert.ToInt32(Constants.Dict["ENEMY_PAKKUN_TOGEWAITTIME"]);
                }
            }
            else if (properties["Type"] == "Purple")
            {
                if (properties.ContainsKey("WaitTime"))
                {
                    waittime = Convert.ToInt32(properties["WaitTime"]);
                }
                else
                {
                    waittime = Convert.ToInt32(Constants.Dict["ENEMY_PAKKUN_PURPLE_WAITTIME"]);
                }
                if (properties.ContainsKey("TogeWaitTime"))
                {
                    togewaittime = Convert.ToInt32(properties["TogeWaitTime"]);
                }
                else
                {
                    togewaittime = Convert.ToInt32(Constants.Dict["ENEMY_PAKKUN_PURPLE_TOGEWAITTIME"]);
                }

            }
            else
            {
                // Shooter does not use the wait times, since its Update returns before reading
                // them.
                waittime = 0;
                togewaittime = 0;
            }
            if (properties["Type"] == "Shooter")
            {
                IsShooter = true;
            }
            Sprite.StrongAddMotionQueue("normal", 1);
            // Starts with collisions off; shapes return only when an attack begins.
            DisableShape();
        }
        /// <summary>
        /// プロパティからスプライト登録文字列への変換
        /// </summary>
        /// <param name="type">プロパティ文字列</param>
        /// <returns>スプライト登録文字列</returns>
        private static string SwitchSpriteScript(string type)
        {
            switch (type)
            {
                case "Normal":         return "pakkun";
                case "Purple":         return "pakkun_p";
                case "Shooter":        return "pakkun_shooter";
                // Any other Type yields an empty sprite name.
                default: return "";
            }
        }
        /// <summary>
        /// 更新処理
        /// </summary>
        public override void Update()
        {
            if (IsDead && !IsInsideWindow) Remove();
            // base.Update still runs for a dead Pakkun; only the attack logic below is skipped.
            base.Update();
            if (IsDead) return;
            if (IsShooter)
            {
                // Fires only on the frame the player lands within ENEMY_SHOOTER_APPEARRANGE;
                // walking into range does not. ShootertobeAttack is never cleared, so the Shooter
                // appears once.
                if (!PlayerLandPrev && Floor.Player.FollowingPlate != null)
                {
                    if ((Floor.Player.Pos - Pos).Length() < Constants.Dict["ENEMY_SHOOTER_APPEARRANGE"])
                    {
                        ShootertobeAttack = true;
                    }
                }
                if (Floor.Player.FollowingPlate == null)
                {
                    PlayerLandPrev = false;
                }
                else
                {
                    PlayerLandPrev = true;
                }
                if (ShootertobeAttack)
                {
                    count++;
                    // Frame 1 shows the attack and enables hits; at 19 the head spawns 78 px
                    // above. count keeps growing, so neither step repeats.
                    if (count == 1)
                    {
                        Sprite.StrongAddMotionQueue("attack", 1);
                        EnableShape();
                    }
                    if (count == 19)
                    {
                        Sprite.StrongAddMotionQueue("attackking", -1);
                        Floor.Enemies.AddLast(new Pakkunshooterhead(Floor, new Vector2(Pos.X, Pos.Y - 78), this));
                    }
                }
                return;
            }
            if (attackcount == 0)
            {
                // count advances only from the frame after TobeAttack is set, since the box test
                // comes below.
                if (TobeAttack)
                {
                    count++;
                }
                // Trigger box: player within 70 px horizontally and 0 to 150 px above (Y grows
                // downward). TobeAttack then holds until the attack ends, even if the player
                // leaves.
                if (Floor.Player.Pos.X<Pos.X+70 && Floor.Player.Pos.X>Pos.X - 70 && Floor.Player.Pos.Y<Pos.Y && Floor.Player.Pos.Y>Pos.Y-150)
                {
                    TobeAttack = true;
                }
                // Example: togewaittime 30 and waittime 20 give preattack at count 30 and the bite
                // at 50. A togewaittime of 0 matches while count is still 0 before any trigger,
                // requeuing preattack each waiting frame.
                if (count == togewaittime)
                {
                    Sprite.StrongAddMotionQueue("preattack", 1);
                }
                if (count == waittime + togewaittime)
                {
                    Sprite.StrongAddMotionQueue("attack", 1);
                    EnableShape();
                    count = 0;
                    attackcount = 1;
                }
            }
            else
            {
                // Looping bite motion from frame 12, retreat and shapes off at 105, ready again at
                // 147, so the Pakkun can hurt and be hit from frame 1 to 104.
                attackcount++;
                if (attackcount == 12)
                {
                    Sprite.StrongAddMotionQueue("attacked", -1);
                }
                if (attackcount == 105)
                {
                    Sprite.StrongAddMotionQueue("return", 1);
                    DisableShape();
                }
                if (attackcount == 147)
                {
                    Sprite.StrongAddMotionQueue("normal", -1);
                    attackcount = 0;
                    TobeAttack = false;
                }
            }
        }
        private bool TobeAttack;
        /// <summary>
        /// 判定の消去
        /// </summary>
        private void DisableShape()
        {
            Sprite.DisableShape("STAND");
            Sprite.DisableShape("STANDBY");
            Sprite.DisableShape("RIGHT");
            Sprite.DisableShape("LEFT");
        }
        /// <summary>
        /// 判定の復帰
        /// </summary>
        private void EnableShape()
        {
            Game.SoundManager.PlaySE("enemyPakkunAppear");
            Sprite.EnableShape("STAND");
            Sprite.EnableShape("STANDBY");
            Sprite.EnableShape("RIGHT");
            Sprite.EnableShape("LEFT");
        }
        /// <summary>
        /// ドロップに接触したときの動作
        /// </summary>
        /// <param name="drop">ドロップのインスタンス</param>
        /// <param name="shape">ドロップの判定</param>
        public override void TouchedByDrop(Drop.Drop drop, Shape shape)
        {
            // Hits are ignored once dead.
            if (IsDead) return;
            base.TouchedByDrop(drop, shape);
            Damage(drop.Power);
            Sprite.SetColor("BODY", Color.White*0.5f);
        }
        /// <summary>
        /// 除去処理
        /// </summary>
        protected override void Die()
        {
            base.Die();
            Sprite.StrongAddMotionQueue("yarare", 1);
            Game.SoundManager.PlaySE("enemyPakkunDie");
            // The coin count comes from CoinNum or ENEMY_PAKKUN_COINNUM.
            CreateCoins(coinnum, 20f);
        }
    }
}

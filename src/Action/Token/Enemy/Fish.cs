/*
 * Drives a fish enemy that switches behaviour on the sign of its depth. Under water (positive
 * depth) it swims back and forth within limit pixels of its start point, turning toward the player
 * while at full life. Its swim follows a sine stroke that drifts about 2·amp pixels vertically per
 * half cycle, and near the surface with the player above it leaps out. Out of water it turns solid
 * as it falls, jumps toward the player whenever it stands on a plate, and may spit acid near the
 * top of a jump. Level properties override the defaults read in the constructor, and a dead fish
 * is removed once it leaves the window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using MissionToDepths.Action.Token.Item;
using MissionToDepths.Effect;

namespace MissionToDepths.Action.Token.Enemy
{
    class Fish:Enemy
    {
        bool IsWithAcid;
        int JumpAbs;
        int randresult;
        System.Random cRandom = new System.Random();
        int coinnum;
        float amp;
        float near;
        float limit;
        int T;
        int timer;
        int touched;

        Vector2 BasicVelocity;
        Vector2 DefaultPos;

        bool up;
        bool firstdepth;

        public Fish(Floor floor, Vector2 pos, Dictionary<String, String> properties, MissionToDepths.Action.Token.Gimmick.Gate gate)
            : base(floor, pos, "fish", properties["IsFacingRight"] == "true", properties["TriggerID"], gate)
        {

            // MaxLife must be set before Life because the Life setter clamps to MaxLife.
            if (properties.ContainsKey("Life")) { MaxLife = Convert.ToInt32(properties["Life"]); }
            else { MaxLife = Convert.ToInt32(Constants.Dict["ENEMY_FISH_LIFE"]); }
            Life = MaxLife;
            if (properties.ContainsKey("CoinNum")) { coinnum = Convert.ToInt32(properties["CoinNum"]); }
            else { coinnum = Convert.ToInt32(Constants.Dict["ENEMY_FISH_COINNUM"]); }

            firstdepth = true;
            if (properties.ContainsKey("JumpVector")) { V = InterpretVector(properties["JumpVector"]); }
            else
            {
                // The default jump uses the configured X speed in the facing direction and the
                // configured Y value negated, so it goes upward.
                V = IsFacingRight ? new Vector2(Constants.Dict["ENEMY_FISH_JUMPVECTOR_X"], -Constants.Dict["ENEMY_FISH_JUMPVECTOR_Y"]) : new Vector2(-Constants.Dict["ENEMY_FISH_JUMPVECTOR_X"], -Constants.Dict["ENEMY_FISH_JUMPVECTOR_Y"]);
            }

            if (properties.ContainsKey("IsWithAcid")) { IsWithAcid = Convert.ToBoolean(properties["IsWithAcid"]); }
            else { IsWithAcid = true; }

            // JumpAbs is stored ten times larger, and jump speeds later divide a random draw below
            // it by 10 with integer division. For example, JumpAbs 8 is stored as 80, and a draw
            // of 57 gives 5 upward.
            if (properties.ContainsKey("JumpAbs")) { JumpAbs = 10 * Convert.ToInt32(properties["JumpAbs"]); }
            else { JumpAbs = 10 * Convert.ToInt32(Constants.Dict["ENEMY_FISH_JUMPABS"]); }

            if (properties.ContainsKey("Amp")) { amp = (float)Convert.ToDouble(properties["Amp"]); }//正弦波の変位
            else { amp = 20; }
            if (properties.ContainsKey("Velocity")) { BasicVelocity = InterpretVector(properties["Velocity"]); }
            else { BasicVelocity = new Vector2(IsFacingRight ? 1f : -1, 0); }//周期の平均x速度
            // T is given in seconds and stored in frames at 60 per second: T = 1.5 gives 90.
            if (properties.ContainsKey("T")) { T = (int)(60.0 * Convert.ToDouble(properties["T"])); }
            else { T = 180; }//正弦波の周期
            if (properties.ContainsKey("Limit")) { limit = Convert.ToInt32(properties["Limit"]); }//移動距離
            else { limit = 480; }
            near = 150;

            // Starting at JumpAbs lets the first out-of-water acid check pass its top-quarter
            // test.
            randresult = JumpAbs;
            DefaultPos = Pos;
        }

        Vector2 InterpretVector(string line)
        {
            Vector2 ret = new Vector2(0);
            foreach (var it in line.Split(','))
            {
                if (it.StartsWith("x"))
                {
                    ret.X = Convert.ToSingle(it.Substring(1));
                }
                else if (it.StartsWith("y"))
                {
                    ret.Y = Convert.ToSingle(it.Substring(1));
                }
            }
            return ret;
        }


        public override void Update()
        {
            base.Update();

            if (IsDead && !IsInsideWindow)
            {
                Remove();
            }

            // Motion and flags are chosen on the first Update, after base.Update, rather than in
            // the constructor.
            if (firstdepth)
            {
                if (CurrentDepth <= 0)
                {
                    IsBodiless = true;
                    Sprite.StrongAddMotionQueue("pakupaku", -1);
                }
                else
                {
                    IsFlying = true;
                    Sprite.StrongAddMotionQueue("swim", -1);
                }
                firstdepth = false;
            }

            // After a turn caused by player contact, this counts up to PLAYER_INVINCIBLE_TIME and
            // then resets, so contact reverses the fish at most once in that window.
            if (touched != 0)
            {
                touched++;
                if (touched == Convert.ToInt32(Constants.Dict["PLAYER_INVINCIBLE_TIME"]))
                {
                    touched = 0;
                }
            }

            float NextDepth;
            NextDepth = CurrentDepth;
            // A negative product means depth changed sign this frame: the fish crossed the
            // surface, so flying toggles and the sine timer restarts.
            if (prevDepth * NextDepth < 0 && !IsDead)//深度が＋⇔-のとき飛んで来る
            {
                if (IsInsideWindow) { Game.SoundManager.PlaySE("gimmickWater"); }
                IsFlying = !IsFlying;
                if (NextDepth <= 0)
                {
                    Sprite.StrongAddMotionQueue("pakupaku", -1);
                }
                else
                {
                    Sprite.StrongAddMotionQueue("swim", -1);
                }
                timer = 0;
            }
            prevDepth = NextDepth;

            if (NextDepth <= 0)
            {
                // Out of water it stays bodiless while rising and turns solid only once V.Y is
                // positive (falling).
                if (!IsDead && V.Y > 0) { IsBodiless = false; }
                // Acid fires near the top of an airborne arc (|V.Y| under 2), and only when the
                // last draw was above 75% of JumpAbs, that is, after the higher jumps.
                if (IsWithAcid && !IsDead && Math.Abs(V.Y) < 2 && FollowingPlate == null && randresult > JumpAbs * 0.75)
                {
                    if (IsFacingRight) { CreateAcids(Pos + new Vector2(50, 0), new Vector2(V.X + 5, 0), 1); }
                    else { CreateAcids(Pos - new Vector2(50, 0), new Vector2(V.X - 5, 0), 1); }//画像に合わせて出す。X速度も足す
                    if (IsInsideWindow) { Game.SoundManager.PlaySE("playerAcid"); }
                }
                
                if (!IsBodiless && !IsDead && FollowingPlate!= null)
                {
                    randresult = cRandom.Next(JumpAbs);
                    if (Floor.Player.Pos.X > Pos.X)
                    {
                        // Upward speed is randresult/10 with a floor of 3: with JumpAbs 80, a draw
                        // of 20 gives 2, which is raised to 3.
                        Jump(new Vector2(Constants.Dict["ENEMY_FISH_XVELOCITY"], -Math.Max(randresult / 10, 3)));
                        if (!IsFacingRight) { Turn(!IsFacingRight); BasicVelocity = -BasicVelocity; }
                    }
                    else
                    {
                        Jump(new Vector2(-Constants.Dict["ENEMY_FISH_XVELOCITY"], -Math.Max(randresult / 10, 3)));
                        if (IsFacingRight) { Turn(!IsFacingRight); BasicVelocity = -BasicVelocity; }
                    }
                }
                
            }
            else
            {
                // At full life it turns toward a player more than near (150) px behind it, but
                // only while the player is within limit of the start point.
                if (Life == MaxLife)//HPがマックスなら自分で移動する
                {
                    if (IsFacingRight && Floor.Player.Pos.X < Pos.X - near && (Math.Abs(DefaultPos.X - Floor.Player.Pos.X) < limit))
                    {
                        Turn(!IsFacingRight);
                        BasicVelocity = -BasicVelocity;
                    }
                    else if (!IsFacingRight && Floor.Player.Pos.X > Pos.X + near && (Math.Abs(DefaultPos.X - Floor.Player.Pos.X) < limit))
                    {
                        Turn(!IsFacingRight);
                        BasicVelocity = -BasicVelocity;
                    }
                }

                // Whatever the player does, passing limit px from DefaultPos in the facing
                // direction turns the fish back.
                if (IsFacingRight && DefaultPos.X + limit < Pos.X)
                {
                    Turn(!IsFacingRight);
                    BasicVelocity = -BasicVelocity;
                }
                else if (!IsFacingRight && DefaultPos.X - limit > Pos.X)
                {
                    Turn(!IsFacingRight);
                    BasicVelocity = -BasicVelocity;
                }
                
                if (FollowingPlate != null)
                {
                    Jump(new Vector2(0, -0.15f));
                    timer = 0;
                }

                // Within 3 of the surface with the player higher up, it leaps at 70% of the
                // configured X speed and at least 6 upward.
                if (CurrentDepth < 3 && !IsDead && Floor.Player.Pos.Y < Pos.Y)
                {
                    randresult = cRandom.Next(JumpAbs);
                    if (Floor.Player.Pos.X > Pos.X)
                    {
                        V = new Vector2(Constants.Dict["ENEMY_FISH_XVELOCITY"] * 0.7f, -Math.Max(randresult / 10, 6));
                        if (!IsFacingRight) { Turn(!IsFacingRight); BasicVelocity = -BasicVelocity;  }
                    }
                    else
                    {
                        V = new Vector2(-Constants.Dict["ENEMY_FISH_XVELOCITY"] * 0.7f, -Math.Max(randresult / 10, 6));
                        if (IsFacingRight) { Turn(!IsFacingRight); BasicVelocity = -BasicVelocity; }
                    }
                }
                else if (!IsDead)
                {
                    timer++;
                    Vector2 velocity = new Vector2(0);
                    velocity += BasicVelocity;
                    if (timer == 1)
                    {
                        if (Floor.Player.Pos.Y < Pos.Y) { up = true; }
                        else { up = false; }
                    }
                    if (up)
                    {
                        // Y speed is amp·2π/T·sin(2πt/T), which sums to about 2·amp over a half
                        // cycle; amp 20 and T 180 give roughly 40 px, peaking near 0.70 px per
                        // frame. The direction, toward the player's Y, is picked when timer is 1.
                        velocity.Y -= amp * 2 * (float)Math.PI * (float)Math.Sin(timer * 2 * Math.PI / T) / T;
                    }
                    else
                    {
                        velocity.Y += amp * 2 * (float)Math.PI * (float)Math.Sin(timer * 2 * Math.PI / T) / T;
                    }

                    V = velocity;
                    // Resetting at T/2 - 1 keeps each stroke within a half period, where the sine
                    // stays positive.
                    if (timer == (T / 2 - 1)) { timer = 0; }
                }
            }
        }

        public override void SteppedByPlayer(Draw.Shape shape)
        {
            base.SteppedByPlayer(shape);
            Die();
        }

        public override void TouchedByPlayer(Player player, Draw.Shape shape)
        {
            base.TouchedByPlayer(player, shape);

            // The fish turns only under water, and only when the touched window is not already
            // running.
            if (touched == 0 && CurrentDepth > 0)
            {
                Turn(!IsFacingRight);
                BasicVelocity = -BasicVelocity;
                touched = 1;
            }
        }

        public override void TouchedByDrop(Drop.Drop drop, Draw.Shape shape)
        {
            base.TouchedByDrop(drop, shape);
            Damage(drop.Power);
            Sprite.SetColor("BODY", Color.White * 0.5f);
        }

        public override void Push(Vector2 vec, Plate plate)
        {
            base.Push(vec, plate);
            // Being pushed while under water reverses the swimming direction.
            if (CurrentDepth > 0)
            {
                Turn(!IsFacingRight);
                BasicVelocity = -BasicVelocity;
            }
        }

        protected override void Die()
        {
            base.Die();
            Game.SoundManager.PlaySE("enemyWalkenemyDie");
            AngleV = 0.2f;
            Alpha = 0.7f;
            IsFlying = false;
            Sprite.StrongAddMotionQueue("open", -1);
            IsBodiless = true;
            // Coins scatter upward at speed 20; a fish in the air gets an upward velocity
            // directly, while one on a plate jumps off it.
            CreateCoins(coinnum, 20);
            if (FollowingPlate == null)
            {
                V = new Vector2(0, -12);
            }
            else
            {
                Jump(new Vector2(0, -12));
            }
        }
    }
}

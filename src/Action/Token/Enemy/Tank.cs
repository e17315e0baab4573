/*
 * Runs a ground enemy that walks toward a player within 400 units horizontally, switches to a dash
 * within 250, and jumps back whenever Push is called. Push clears the walk and dash flags, so the
 * next Update starts the approach over. Footsteps repeat every 12 frames when dashing and every 20
 * when walking, and play only on screen. On death it calls CreateCoins with its coin count, then
 * adds an effect and fades out before removal.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using MissionToDepths.Action.Token.Draw;
using MissionToDepths.Action.Token.Drop;
using MissionToDepths.Action.Token.Gimmick;
using MissionToDepths.Effect;

namespace MissionToDepths.Action.Token.Enemy
{
	class Tank : Enemy
	{
		bool walk;
		bool dash;
		bool IsStepped;
		int coinnum;
		int count;

		int footcount;
		int walkcount;

		public Tank(Floor floor, Vector2 pos, Dictionary<string, string> properties, Gate gate)
			: base(floor, pos, "tank", properties["IsFacingRight"] == "true", properties["TriggerID"] ,gate)
		{
			// Life and CoinNum fall back to constants when the map has no entry. IsStepped goes
			// through Convert.ToBoolean, which accepts "true" or "false" in any letter case.
			if (properties.ContainsKey("Life")) MaxLife = Convert.ToInt32(properties["Life"]);
			else MaxLife = Convert.ToInt32(Constants.Dict["ENEMY_TANK_LIFE"]);
			Life = MaxLife;

			if (properties.ContainsKey("CoinNum")) coinnum = Convert.ToInt32(properties["CoinNum"]);
			else coinnum = Convert.ToInt32(Constants.Dict["ENEMY_TANK_COINNUM"]);

			if (properties.ContainsKey("IsStepped")) IsStepped = Convert.ToBoolean(properties["IsStepped"]);
			else IsStepped = false;
			this.Sprite.StrongAddMotionQueue("normal", -1);

			count = 0;
		}

		public override void Update()
		{
			base.Update();

			if (IsDead && !IsInsideWindow) Remove();

			if (IsDead)
			{
				if (FollowingPlate != null) RelativeV = 0;

				// Death timeline, starting from Die's Alpha of 1: the effect is added at frame 50,
				// then alpha drops by 0.02 per frame, reaching 0 at frame 99, and the tank is
				// removed at 100.
				count++;
				if (count == 50) Game.Effects.AddLast(new Effect.Effect(Game, null, this, true, "yararekemuri", new Vector2(0, 40)));
				if (count >= 50) Alpha -= 0.02f;
				if (count == 100) Remove();

				return;
			}

			//足音
			if (dash)
			{
				// Each footstep counter resets while its mode is off, so a new walk or dash waits
				// the full interval before the first sound.
				footcount++;
				if (footcount == 12)
				{
					if (IsInsideWindow) Game.SoundManager.PlaySE("enemyTankDash");
					footcount = 0;
				}
			}
			else footcount = 0;

			//足音
			if (walk && !dash)
			{
				walkcount++;
				if (walkcount == 20)
				{
					if (IsInsideWindow) Game.SoundManager.PlaySE("enemyTankDash");
					walkcount = 0;
				}
			}
			else walkcount = 0;

			// The chase logic runs only while on a plate and inside the window.
			if (FollowingPlate != null)
			{
				if (IsInsideWindow)
				{
					// When idle it re-queues the stand motion. It starts walking at ±1 toward a
					// player strictly within 400 on either side; a player at exactly the same X
					// starts nothing.
					if (!walk && !dash)
					{
						Sprite.StrongAddMotionQueue("normal", -1);

						if (Floor.Player.Pos.X - this.Pos.X > 0 && Floor.Player.Pos.X - this.Pos.X < 400)
						{
							if (!IsFacingRight) Turn(!IsFacingRight);
							Sprite.StrongAddMotionQueue("walk", -1);

							RelativeV = 1;
							walk = true;
						}
						else if (Floor.Player.Pos.X - this.Pos.X < 0 && Floor.Player.Pos.X - this.Pos.X > -400)
						{
							if (IsFacingRight) Turn(!IsFacingRight);
							Sprite.StrongAddMotionQueue("walk", -1);

							RelativeV = -1;
							walk = true;
						}
					}
					else if(!dash)
					{
						if (Floor.Player.Pos.X - this.Pos.X > 0 && Floor.Player.Pos.X - this.Pos.X < 250)
						{
							if (!IsFacingRight) Turn(!IsFacingRight);
							Sprite.StrongAddMotionQueue("dash", -1);

							RelativeV = 3;
							dash = true;
						}
						else if (Floor.Player.Pos.X - this.Pos.X < 0 && Floor.Player.Pos.X - this.Pos.X > -250)
						{
							if (IsFacingRight) Turn(!IsFacingRight);
							Sprite.StrongAddMotionQueue("dash", -1);

							RelativeV = -3;
							dash = true;


						}
					}
				}
			}
		}

		public override void SteppedByPlayer(Shape shape)
		{
			base.SteppedByPlayer(shape);

			// A stomp kills only when the map set IsStepped; the sound plays either way.
			if (IsStepped) Die();
			Game.SoundManager.PlaySE("enemyDoggyStepped");
		}

		public override void TouchedByDrop(Drop.Drop drop, Shape shape)
		{
			base.TouchedByDrop(drop, shape);
			Damage(drop.Power);
			Sprite.SetColor("BODY", Color.White * 0.75f);
		}

		public override void Push(Vector2 vec, Plate plate)
		{
			base.Push(vec, plate);

			if (IsInsideWindow) Game.SoundManager.PlaySE("enemyTankWall");
			Sprite.StrongAddMotionQueue("jump", 1);
			// Jumps with X speed reversed and 15 upward. Clearing the flags lets the idle check
			// turn it toward the player again.
			Jump(new Vector2(-V.X, -15));

			walk = false;
			dash = false;
		}

		protected override void Die()
		{
			base.Die();
			Game.SoundManager.PlaySE("enemyTankDie");
			Sprite.StrongAddMotionQueue("yarare", 1);
			Alpha = 1.0f;

			if (FollowingPlate != null) RelativeV = 0;

			CreateCoins(coinnum, 20);
		}
	}
}

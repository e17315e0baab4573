/*
 * Runs an enemy that, while alive, replans a path every tenth frame and walks along it, jumps when
 * pressed against a wall, and tilts to match its velocity. Once dead it sways sideways, drifts in
 * +Y and fades out. Push and wall contact set the pushed flag, and the next planning tick in
 * Update consumes it to choose a jump. The jump's side is stored and used for a mid-air push.
 * While dead it adds a Marker to the floor every frame, and each Marker removes itself on its next
 * update.
 */
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using System.Linq;
using MissionToDepths.Effect;
using MissionToDepths.Action.Token.Drop;
using MissionToDepths.Action.Token.Draw;

namespace MissionToDepths.Action.Token.Enemy
{
	class Canceralive : Enemy
	{
		/// <summary>
		/// Scratch copy used to change single components of V before writing it back.
		/// </summary>
		Vector2 mV = new Vector2(0);
		Vector2 lastpos = new Vector2(0);
		/// <summary>
		/// Path returned by SolveAStar, read and consumed from the front.
		/// </summary>
		LinkedList<Direction> Directions;
		/// <summary>
		/// While alive it cycles 0 to 9, and planning runs only at 0. After death it counts frames
		/// and drives the sway and the fade.
		/// </summary>
		int count;
		/// <summary>
		/// Set by wall contact or Push while on a plate; cleared at the next planning tick.
		/// </summary>
		bool pushed;
		/// <summary>
		/// Side of the last wall jump; decides which way the mid-air push goes.
		/// </summary>
		bool goright;
		/// <summary>
		/// Tilt that is eased toward the velocity angle. It is negated with Angle on every turn so
		/// the tilt stays mirrored.
		/// </summary>
		float obligeangle;


		int footcount;


		public Canceralive(Floor floor, Vector2 pos, Dictionary<string, string> properties)
			: base(floor, pos, "canceralive", properties["IsFacingRight"] == "true", properties["TriggerID"],null)
		{
			Sprite.StrongAddMotionQueue("walk", -1);
			SubDepth = 0.05f;
		}

		public override void Update()
		{
			base.Update();
			if (IsDead)
			{
				count++;
				// Adds one copy at the current pose each frame; each copy removes itself on its
				// first update.
				Floor.Enemies.AddLast(new Marker(Floor, Pos,IsFacingRight,Angle));

				if (FollowingPlate != null) RelativeV = 0;
				else
				{
					// With a = 10 and w = 2π/60, the X speed is a cosine with a period of 60
					// frames and a peak of about 1.05 per frame, while Y stays at 0.7.
					float a = 10;
					float w = (float)(2 * Math.PI / 60);
					mV.X = w * a * (float)Math.Cos(w * count);
					mV.Y = 0.7f;

					V = mV;

				}

				// Fades out linearly over 360 frames, and is removed once it leaves the window.
				Alpha = System.Math.Max(0, 1 - (float)(count) / 360);
				if (!IsInsideWindow) Remove();
				return;
			}
			else
			{
				// Dies as soon as CurrentDepth is positive; the rest of this branch still runs
				// this frame.
				if (this.CurrentDepth > 0) Die();

				//足音
				if (FollowingPlate != null)
				{
					Sprite.StrongAddMotionQueue("walk", -1);
					footcount++;
					if (footcount == 15)
					{
						Game.SoundManager.PlaySE("enemyTankDash");
						footcount = 0;
					}
				}
				
				// Against a wall on a plate: stop, and flag it so the next planning tick looks for
				// a jump.
				if (FollowingPlate != null && IsBesideWall)
				{
					RelativeV = 0;
					pushed = true;
				}


				if (count == 0)
				{
					// Replans only while on a plate, and only on frames where count is 0.
					if (FollowingPlate != null)
					{
						Directions = SolveAStar(Floor, Pos);

						if (Directions != null)
						{
							// Drops steps until the first one pointing the way the enemy faces.
							// That step's 1-based index c sets the upward speed to sqrt(c)*10,
							// e.g. a third step of EAST while facing right gives about 17.3. If no
							// step matches, the whole path is consumed and no jump happens.
							if (pushed)
							{
								int c = 0;
								while (Directions.Count != 0)
								{
									c++;
									if (IsFacingRight && Directions.First.Value == Direction.EAST)
									{
										Jump(new Vector2(0, -(float)Math.Sqrt(c) * 10));
										c = -1;
										goright = true;

										Sprite.StrongAddMotionQueue("jump", -1);
										Game.SoundManager.PlaySE("enemyBullCharge");
										break;
									}
									else if (!IsFacingRight && Directions.First.Value == Direction.WEST)
									{
										Jump(new Vector2(0, -(float)Math.Sqrt(c) * 10));
										c = -1;
										goright = false;

										Sprite.StrongAddMotionQueue("jump", -1);
										Game.SoundManager.PlaySE("enemyBullCharge");
										break;
									}

									Directions.RemoveFirst();
								}
								// Cleared even when nothing matched, so each push allows one jump
								// attempt.
								pushed = false;
							}
							else
							{

								// Skips up to 500 leading steps that are none of SOUTH, EAST or
								// WEST. SOUTH leaves RelativeV as it was, and EAST or WEST sets
								// the walking speed with that sign.
								for (int i = 0, max = 500; i < max; i++)
								{
									if (Directions.Count == 0) break;

									if (Directions.First.Value == Direction.SOUTH)
									{
										break;
									}
									else if (Directions.First.Value == Direction.EAST)
									{
										RelativeV = Constants.Dict["ENEMY_CANCERDEAD_VELOCITY"];

										break;
									}
									else if (Directions.First.Value == Direction.WEST)
									{
										RelativeV = -Constants.Dict["ENEMY_CANCERDEAD_VELOCITY"];

										break;
									}
									else Directions.RemoveFirst();
								}
							}
						}

					}
				}
				//地面に埋まった際
				if (FollowingPlate == null)
				{
					// Off the plate, while V.Y is strictly between 0 and 1, X speed gains 1 per
					// frame toward the side in goright.
					if (V.Y < 1f && V.Y > 0f)
					{
						if (goright)
						{
							mV = V;
							mV.X ++;
							V = mV;
						}
						else
						{
							mV = V;
							mV.X-- ;
							V = mV;
						}
					}
				}

				// When standing still it faces the player; when moving it faces its direction of
				// motion.
				if (V.X == 0)
				{
					if ((IsFacingRight && Floor.Player.Pos.X < Pos.X) || (!IsFacingRight && Floor.Player.Pos.X > Pos.X))
					{
						Turn(!IsFacingRight);
						Angle = -Angle;
						obligeangle = -obligeangle;
					}
				}
				else
				{
					if (((V.X > 0) && !IsFacingRight) || ((V.X < 0) && IsFacingRight))
					{
						Turn(!IsFacingRight);
						Angle = -Angle;
						obligeangle = -obligeangle;
					}
					
				}

				// Eases the tilt toward the velocity angle, with X mirrored when facing left. It
				// steps 0.02 rad per frame and snaps once within 0.025. E.g. going from 0 toward
				// 0.3, it needs 14 steps to reach 0.28, then snaps.
				if(FollowingPlate!= null){
					if (IsFacingRight)
					{
						if (Angle > Math.Atan2(V.Y, V.X) + 0.025)
						{
							obligeangle -= 0.02f;
							Angle = obligeangle;
						}
						else if (Angle < Math.Atan2(V.Y, V.X) - 0.025)
						{
							obligeangle += 0.02f;
							Angle = obligeangle;
						}
						else
						{
							Angle = (float)Math.Atan2(V.Y, V.X);
							obligeangle = Angle;
						}
					}
					else
					{
						if (Angle > Math.Atan2(V.Y, -V.X) + 0.025)
						{
							obligeangle -= 0.02f;
							Angle = obligeangle;
						}
						else if (Angle < Math.Atan2(V.Y, -V.X) - 0.025)
						{
							obligeangle += 0.02f;
							Angle = obligeangle;
						}
						else
						{
							Angle = (float)Math.Atan2(V.Y, -V.X);
							obligeangle = Angle;
						}
					}
				}

				
			}
			// Wraps at 10 so planning repeats every 10 frames. The dead branch returns before this
			// line, so after death count keeps growing.
			count++;
			if (count == 10) count = 0;
		}

		public override void SteppedByPlayer(Shape shape)
		{
			base.SteppedByPlayer(shape);
			Game.SoundManager.PlaySE("enemyDoggyStepped");
		}

		public override void TouchedByDrop(Drop.Drop drop, Shape shape)
		{
			base.TouchedByDrop(drop, shape);
		}

		public override void Land(Plate plate, float t1, float t2)
		{
			base.Land(plate, t1, t2);
			if (!IsDead)
			{
				Game.Effects.AddLast(new Effect.Effect(Game, null, this, false, "stampbig2", new Vector2(0)));
				Game.SoundManager.PlaySE("enemyCyclopsWalk");
			}									
		}
		public override void Push(Vector2 vec, Plate plate)
		{
			base.Push(vec, plate);

			// Treated like a wall contact: stop, and flag a jump for the next planning tick.
			if (FollowingPlate != null)
			{
				RelativeV = 0;
				pushed = true;
			}
		}


		protected override void Die()
		{
			base.Die();
			// Velocity is cleared here; the dead branch of Update then sets it each frame while
			// off a plate.
			V = new Vector2(0); 
			Game.SoundManager.PlaySE("enemyZakuGroan");

			SubDepth = 0.6f;

			IsFlying = true;
			Game.Effects.AddLast(new Effect.Effect(Game, null, this, false, "canceracid", new Vector2(0)));
			Floor.Enemies.AddLast(new Marker(Floor,Pos,IsFacingRight,Angle));
		}
	}
}

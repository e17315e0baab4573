/*
 * Turns keyboard and first-gamepad state into per-frame game inputs. GameKeys keeps the press
 * state of this frame and the last to report a fresh press. GameStick builds a direction vector
 * from the left stick, replaced by the direction keys when any is held, and reports entry into a
 * direction sector. Initialize must run before Update because it creates LeftStick and loads
 * bindings. Update then refreshes the directions, the stick, and the other keys in that order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace MissionToDepths
{
	public class GameKeys
	{
		private bool prevPressed = false;
		private bool currentPressed = false;
		public bool Pressed { get{return currentPressed; }}
		/// <summary>
		/// True only on the first frame of a press, since RefreshState runs once per Update.
		/// </summary>
		public bool Clicked { get { return (!prevPressed && currentPressed); }}

		private Keys mKeyboard;
		public Keys Keyboard 
		{
			get { return mKeyboard; }
			private set { mKeyboard = value; }
		}
		
		private Buttons mButton;
		public Buttons Button
		{
			get { return mButton; }
			private set { mButton = value; }
		}

		public GameKeys(Keys keyboard, Buttons button)
		{
			this.Keyboard = keyboard;
			this.Button = button;
		}

		public void RefreshState(bool isPressed)
		{
			prevPressed = currentPressed;
			currentPressed = isPressed;
		}
	}

	public class GameStick
	{
		InputManager Manager;

		Vector2 prevValue = Vector2.Zero;
		Vector2 currentValue = Vector2.Zero;

		public Vector2 Value { get{return currentValue;}}
		/// <summary>
		/// Right sector: the angle is within π/4 of +X now and was not before. The non-zero check
		/// is needed here because atan2 of a zero vector is 0 and would count as right. The other
		/// sectors already exclude angle 0.
		/// </summary>
		public bool RightClicked { get { return (currentValue !=Vector2.Zero) && (Math.Abs(Math.Atan2(currentValue.Y,currentValue.X)) <Math.PI * 0.5 * (0.5 - 0.0) / 1.0)  && ((prevValue == Vector2.Zero) || (Math.Abs(Math.Atan2(prevValue.Y, prevValue.X)) >= Math.PI * 0.5 * (0.5 - 0.0) / 1.0)); } }
		/// <summary>
		/// Left sector is |angle| above 3π/4. Y is flipped in RefreshState, so Up is the sector
		/// around -π/2 and Down is around +π/2.
		/// </summary>
		public bool LeftClicked { get { return (Math.Abs(Math.Atan2(currentValue.Y, currentValue.X)) > Math.PI * 0.5 * (1.0 + 0.5) / 1.0) && (Math.Abs(Math.Atan2(prevValue.Y, prevValue.X)) <= Math.PI * 0.5 * (1.0 + 0.5) / 1.0); } }
		public bool UpClicked { get { return (Math.Abs(Math.Atan2(currentValue.Y, currentValue.X) + Math.PI * 0.5) < Math.PI * 0.5 * (0.5 - 0.0) / 1.0) && (Math.Abs(Math.Atan2(prevValue.Y, prevValue.X) + Math.PI * 0.5) >= Math.PI * 0.5 * (0.5 - 0.0) / 1.0); } }
		public bool DownClicked { get { return (Math.Abs(Math.Atan2(currentValue.Y, currentValue.X) - Math.PI * 0.5) < Math.PI * 0.5 * (0.5 - 0.0) / 1.0) && (Math.Abs(Math.Atan2(prevValue.Y, prevValue.X) - Math.PI * 0.5) >= Math.PI * 0.5 * (0.5 - 0.0) / 1.0); } }

		public GameStick(InputManager manager)
		{
			this.Manager = manager;
		}

		public void RefreshState(Vector2 stickState)
		{
			prevValue = currentValue;
			// Flips Y so that up is negative; a length under 0.2 counts as centered.
			currentValue = new Vector2(stickState.X, -stickState.Y);
			if (currentValue.Length() < 0.2) currentValue = Vector2.Zero;

			// Any held direction key replaces the stick with a unit vector, e.g. Up plus Right
			// gives about (0.707, -0.707). Opposite pairs were already released together by
			// InputManager.Update.
			Vector2 buttonV = Vector2.Zero;
			if (Manager.Up.Pressed) buttonV.Y = -1;
			if (Manager.Down.Pressed) buttonV.Y = 1;
			if (Manager.Right.Pressed) buttonV.X = 1;
			if (Manager.Left.Pressed) buttonV.X = -1;
			if (buttonV!=Vector2.Zero)
			{
				buttonV.Normalize();
				currentValue = buttonV;
			}
		}
	}

	public class InputManager
	{
		public GameStick LeftStick;

		public GameKeys Up = new GameKeys(Keys.Up,Buttons.DPadUp);
		public GameKeys Down = new GameKeys(Keys.Down,Buttons.DPadDown);
		public GameKeys Left = new GameKeys(Keys.Left,Buttons.DPadLeft);
		public GameKeys Right = new GameKeys(Keys.Right , Buttons.DPadRight);

		public GameKeys Jump = new GameKeys(Keys.Z, Buttons.A);
		public GameKeys Weapon = new GameKeys(Keys.X, Buttons.B);
		public GameKeys Lock = new GameKeys(Keys.C, Buttons.LeftShoulder);
		public GameKeys Dash = new GameKeys(Keys.V, Buttons.RightShoulder);

		public GameKeys Start = new GameKeys(Keys.Space, Buttons.Start);
		public GameKeys Back = new GameKeys(Keys.Escape, Buttons.Back);

		GameMain Game;

		private bool PrevScreenShotKey;
		private bool PrevAutoScreenShotKey;

		/// <summary>
		/// Filled at the end of Initialize, after the config has replaced bindings, so it holds the
		/// current objects. The direction keys are left out because Update refreshes them with
		/// opposite-key cancellation.
		/// </summary>
		List<GameKeys> FunctionalKeys = new List<GameKeys>();
		public InputManager(GameMain game)
		{
			Game = game;
		}

		public void Initialize()
		{
			LeftStick = new GameStick(this);

			var sr = new System.IO.StreamReader("script/keyconfig.txt");
			string line;
			// Reads until end of file or the first empty line. A line counts only with exactly
			// three space-separated fields: key letter, button name, action.
			while ((line = sr.ReadLine()) != null && line != "")
			{
				string[] fields = line.Split(' ');
				if (fields.Count() == 3)
				{
					switch (fields[2])
					{
						case "Jump":
							Jump = SetKeyDefinition(fields[0], fields[1]);
							break;

						case "Weapon":
							Weapon = SetKeyDefinition(fields[0], fields[1]);
							break;

						case "Lock":
							Lock = SetKeyDefinition(fields[0], fields[1]);
							break;

						case "Dash":
							Dash = SetKeyDefinition(fields[0], fields[1]);
							break;

					}
				}
			}
			sr.Close();

			// Jump, Weapon, Lock and Dash keep the shipped keys above if the config file lacks their
			// line.
			FunctionalKeys.Add(Jump);
			FunctionalKeys.Add(Weapon);
			FunctionalKeys.Add(Lock);
			FunctionalKeys.Add(Dash);
			FunctionalKeys.Add(Start);
			FunctionalKeys.Add(Back);

		}

		private GameKeys SetKeyDefinition(string key, string button)
		{
			// Unknown button names fall back to A.
			Buttons b = Buttons.A;
			switch (button)
			{
				case "A": b = Buttons.A; break;
				case "B": b = Buttons.B; break;
				case "X": b = Buttons.X; break;
				case "Y": b = Buttons.Y; break;
				case "L": b = Buttons.LeftShoulder; break;
				case "R": b = Buttons.RightShoulder; break;
			}
			// The key is the offset from 'a' of the first character only: "z" gives Keys.A + 25,
			// which is Keys.Z.
			return new GameKeys(Keys.A +(key[0]-'a'), b);
		}

		public void Update()
		{
			var keyboard = Keyboard.GetState();
			var xbox = GamePad.GetState(PlayerIndex.One);

			// If opposite directions are held together, both read as released.
			if ((keyboard.IsKeyDown(Up.Keyboard) || xbox.IsButtonDown(Up.Button)) && (keyboard.IsKeyDown(Down.Keyboard) || xbox.IsButtonDown(Down.Button)))
			{
				Up.RefreshState(false);
				Down.RefreshState(false);
			}
			else
			{
				Up.RefreshState(keyboard.IsKeyDown(Up.Keyboard) || xbox.IsButtonDown(Up.Button));
				Down.RefreshState(keyboard.IsKeyDown(Down.Keyboard) || xbox.IsButtonDown(Down.Button));
			}

			if ((keyboard.IsKeyDown(Left.Keyboard) || xbox.IsButtonDown(Left.Button)) && (keyboard.IsKeyDown(Right.Keyboard) || xbox.IsButtonDown(Right.Button)))
			{
				Left.RefreshState(false);
				Right.RefreshState(false);
			}
			else
			{
				Left.RefreshState(keyboard.IsKeyDown(Left.Keyboard) || xbox.IsButtonDown(Left.Button));
				Right.RefreshState(keyboard.IsKeyDown(Right.Keyboard) || xbox.IsButtonDown(Right.Button));
			}
			// The stick reads the directions refreshed above.
			LeftStick.RefreshState(xbox.ThumbSticks.Left);
			


			foreach (var key in FunctionalKeys) key.RefreshState(keyboard.IsKeyDown(key.Keyboard) || xbox.IsButtonDown(key.Button));
			if (Game.IsDebugMode)
			{
				// Debug keys fire only on the press edge, tracked with their own previous-state
				// flags.
				if (!PrevScreenShotKey && keyboard.IsKeyDown(Keys.H)) Game.OrderScreenShot();
				if (!PrevAutoScreenShotKey && keyboard.IsKeyDown(Keys.K)) Game.ToggleAutoScreenShot();
				PrevScreenShotKey = keyboard.IsKeyDown(Keys.H);
				PrevAutoScreenShotKey = keyboard.IsKeyDown(Keys.K);
			}
		}

	}


}

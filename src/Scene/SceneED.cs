/*
 * Plays the ending by updating and drawing a spaceship on the floor of a stage scene built only to
 * supply that floor. After MoveToOpening sets the next scene, Update waits on the change counter.
 * It then disposes the borrowed floor and scene, loads the ENTRY event script and returns the
 * opening.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MissionToDepths.Action.Token;

namespace MissionToDepths.Scene
{
	public class SceneED : Scene
	{
		private SpriteBatch spriteBatch;

		SceneAction DummyScene;
		MissionToDepths.Action.Token.EndingSpaceship SpaceShip;

		public SceneED(GameMain game) : base(game)
		{
			spriteBatch = new SpriteBatch(Game.GraphicsDevice);

			DummyScene = new SceneAction(Game, "1-1-1");//ダミー
		}

		public override void LoadContent()
		{
			DummyScene.LoadContent();
			base.LoadContent();
		}

		public override Scene Update()
		{
			Game.StringManager.SetQueue(Vector2.Zero, "ED", Color.White);		
			if (NextScene != null)
			{
				// The switch happens when the post-incremented counter reads 30. Returning null
				// keeps this scene active.
				if (SceneChangeCounter++ == 30)
				{
					DummyScene.CurrentFloor.Dispose();
					DummyScene.Dispose();
					Game.EventManager.LoadEventScript("ENTRY");
					return NextScene;
				}
			}

			// The ship is updated and drawn only after CreateSpaceShip has been called.
			if (SpaceShip != null)
			{
				SpaceShip.Update();
			}
			return null;

		}

		public void CreateSpaceShip(Vector2 pos)
		{
			SpaceShip = new EndingSpaceship(DummyScene.CurrentFloor,pos);
		}

		public void MoveToOpening()
		{
			NextScene = new SceneOP(Game);
			Game.Light.SetOrder(0, 30, null);
		}

		public override void Draw()
		{
			if (SpaceShip != null)
			{
				SpaceShip.Draw(spriteBatch);
			}
		}

	}
}

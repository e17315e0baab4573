using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MissionToDepths {
	/// <summary>
	/// デバッグ用文字列の表示に使うクラスです。
	/// </summary>
	public class StringManager {
		GameMain Game;
		/// <summary>
		/// Both are null until LoadContent runs, so Draw must not be called before it.
		/// </summary>
		SpriteBatch spriteBatch = null;
		SpriteFont Font = null;

		private Queue<StringQueue> Queues = new Queue<StringQueue>();

		public StringManager( GameMain game ) {
			this.Game = game;
		}

		public void LoadContent() {
			spriteBatch = new SpriteBatch( Game.GraphicsDevice );
			Font = Game.Content.Load<SpriteFont>( "DebugFont" );
		}

		/// <summary>
		/// Strings are queued each frame and consumed here, so each entry is drawn once only;
		/// while the text is not shown they are dropped.
		/// </summary>
		public void Draw() {
			if( !Game.IsDebugMode ) {
				Queues.Clear();
				return;
			}
			// With no debug manager the text is shown; with one, its VisibleText flag decides.
			if( Game.CurrentScene.ActDebugManager != null &&
				!Game.CurrentScene.ActDebugManager.VisibleText ) {
				Queues.Clear();
				return;
			}
			spriteBatch.Begin();
			while( Queues.Count != 0 ) {
				StringQueue s = Queues.Dequeue();
				spriteBatch.DrawString( Font, s.Text, s.Pos, s.Color );
			}
			spriteBatch.End();
		}

		public void SetQueue( Vector2 pos, string text, Color color ) {
			Queues.Enqueue( new StringQueue( pos, text, color ) );
		}
	}

	/// <summary>
	/// A single text request: position, string and colour.
	/// </summary>
	internal struct StringQueue {
		public string Text;
		public Vector2 Pos;
		public Color Color;
		public StringQueue( Vector2 pos, string text, Color color ) {
			this.Pos = pos;
			this.Text = text;
			this.Color = color;
		}
	}
}

/*
 * Base for visual effects: subclasses implement Update and may override Draw, which does nothing
 * by default. Die only sets IsDead, which anyone can read but only this class can set. New effects
 * blend additively and have an empty ID.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MissionToDepths.Action.Token;
using MissionToDepths.Scene;

namespace MissionToDepths.Effect
{
	public abstract class EffectToken
	{
		#region プロパティ
		bool mIsDead = false;
		public bool IsDead
		{
			get { return mIsDead; }
			private set { mIsDead = value; }
		}
		BlendState mBlendState = BlendState.Additive;
		public BlendState blendState
		{
			protected set { mBlendState = value; }
			get { return mBlendState; }
		}
		string mID = "";
		public string ID
		{
			protected set { mID = value; }
			get { return mID; }
		}
		#endregion

		#region メソッド
		protected EffectToken()
		{
		}
		/// <summary>必要に応じて消滅する</summary>
		public abstract void Update();
		/// <summary>Draw to SpriteBatch</summary>
		public virtual void Draw(SpriteBatch spriteBatch)
		{
		}
		/// <summary>このフレームでいなくなる</summary>
		public void Die()
		{
			IsDead = true;
		}
		#endregion

	}
}

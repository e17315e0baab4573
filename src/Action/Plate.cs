/*
 * Plate is a line segment of a Floor that knows its neighbouring plates and can ride along the
 * path of a MovableStep. BindLines links a whole list of plates by matching endpoints, then marks
 * each plate as part of either a closed loop or an open chain. A plate built with a parent step is
 * moved by Move, which walks Distance along the step's Lines and places Center from it. Move keeps
 * the previous Center, so V gives the displacement from the latest call. Riding the plate unlocks
 * its step, which lets Move start advancing it.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MissionToDepths.Action.Token.Gimmick;

namespace MissionToDepths.Action {
	/// <summary>
	/// Floor クラスで使用するプレートを表現したクラスです。
	/// プレートは、Floor クラス内で循環線分リストとして参照できるようになっている線分です。
	/// </summary>
	internal class Plate : Line {
		#region 変数宣言
		Floor Floor;

		/// <summary>
		/// 次のプレートを参照するための変数です。初期化時には null が代入されており、
		/// Bind メソッドを呼び出すことにより val で指定されたプレートへの参照が代入されます。
		/// </summary>
		public Plate Next {
			get { return mNext; }
			private set { mNext = value; }
		}
		private Plate mNext = null;

		/// <summary>
		/// 前のプレートを参照するための変数です。初期化時には null が代入されており、
		/// Bind メソッドを呼び出すことにより val で指定されたプレートへの参照が代入されます。
		/// </summary>
		public Plate Prev {
			get { return mPrev; }
			private set { mPrev = value; }
		}
		private Plate mPrev = null;

		/// <summary>
		/// プレートの線分の方向に進んで行った時、循環線分リストを一周して同じ位置に
		/// 戻ってくることがないかを表すフラグです。
		/// 一周して戻ってくる場合は false になります。
		/// </summary>
		public bool IsThroughPlate {
			get { return mIsThroughPlate; }
			private set { mIsThroughPlate = value; }
		}
		private bool mIsThroughPlate = true;

		/// <summary>
		/// このプレートを動かす親ステップへの参照です。
		/// 親ステップがないときは null です。
		/// </summary>
		private MovableStep ParentStep {
			get { return mParentStep; }
			set { mParentStep = value; }
		}
		private MovableStep mParentStep = null;

		/// <summary>
		/// プレートが親ステップの移動線分の何番目の線分上にあるかを表します。
		/// 親ステップがないときはこの値は使われません。
		/// </summary>
		private int FollowingLineSuffix {
			get { return mFollowingLineSuffix; }
			set { mFollowingLineSuffix = value; }
		}
		private int mFollowingLineSuffix = -1;

		/// <summary>
		/// プレートの線分の開始点に対する相対的な距離を表します。
		/// 親ステップがないときはこのフラグは使われません。
		/// </summary>
		private float Distance {
			get { return mDistance; }
			set { mDistance = value; }
		}
		private float mDistance = 0.0f;

		/// <summary>
		/// 親ステップの線長に対する自身の移動速度を表します。
		/// </summary>
		private float RelV {
			get { return mRelV; }
			set { mRelV = value; }
		}
		private float mRelV = 0.0f;

		/// <summary>
		/// 当たり判定に使用する座標の変位を表します。
		/// </summary>
		public Vector2 V {
			get {
				return ( this.Center - PrevCenter );
			}
		}
		/// <summary>
		/// Set equal to Center in Init, so V is zero until Move first runs; Move overwrites it just
		/// before each move.
		/// </summary>
		private Vector2 PrevCenter = Vector2.Zero;

		private VertexBuffer vertexBuffer;
		#endregion

		#region コンストラクタ
		/// <summary>
		/// プレートの初期化を行います。
		/// </summary>
		/// <param name="floor">自身の親となる Floor クラスへの参照。</param>
		/// <param name="start">始点の座標。</param>
		/// <param name="end">終点の座標。</param>
		public Plate( Floor floor, Vector2 start, Vector2 end ) :
			base( start, end ) {
			this.Init( floor );
		}

		/// <summary>
		/// プレートの初期化を行います。
		/// </summary>
		/// <param name="floor">自身の親となる Floor クラスへの参照。</param>
		/// <param name="start">始点の座標。</param>
		/// <param name="end">終点の座標。</param>
		public Plate( Floor floor, Vector2 start, Vector2 end, MovableStep parentStep, float relV ) :
			base( start, end ) {
			this.Init( floor );
			this.ParentStep = parentStep;
			this.FollowingLineSuffix = 0;
			this.Distance = 0.0f;
			this.RelV = relV;
		}

		/// <summary>
		/// プレートの初期化を行います。
		/// </summary>
		/// <param name="floor">自身の親となる Floor クラスへの参照。</param>
		/// <param name="sx">始点のX座標。</param>
		/// <param name="sy">始点のY座標。</param>
		/// <param name="ex">終点のX座標。</param>
		/// <param name="ey">終点のY座標。</param>
		public Plate( Floor floor, float sx, float sy, float ex, float ey ) :
			base( sx, sy, ex, ey ) {
			this.Init( floor );
		}

		/// <summary>
		/// Every constructor funnels through here. The vertex buffer holds the two endpoints and is
		/// created only in debug mode, matching Draw, which uses it only in that mode.
		/// </summary>
		private void Init( Floor floor ) {
			PrevCenter = Center;
			this.Floor = floor;
			if( this.Floor.Game.IsDebugMode ) {
				vertexBuffer = new VertexBuffer( this.Floor.Game.GraphicsDevice,
					typeof( VertexPositionColor ), 2, BufferUsage.None );
			}
		}
		#endregion

		#region メソッド
		/// <summary>
		/// デバッグ時、自分自身を描画させます。
		/// </summary>
		public void Draw() {
			if( this.Floor.Game.IsDebugMode ) {
				VertexPositionColor[] vertices = new VertexPositionColor[2];
				// The colours show linkage: a black start means no Prev and blue means linked; a
				// white end means no Next and red means linked.
				Color c1 = ( this.Prev == null )
					? Color.Black : Color.Blue;
				Color c2 = ( this.Next == null )
					? Color.White : Color.Red;
				vertices[0] = new VertexPositionColor(
					new Vector3( this.Start - this.Floor.Camera.DrawBase, 0.0f ), c1 );
				vertices[1] = new VertexPositionColor(
					new Vector3( this.End - this.Floor.Camera.DrawBase, 0.0f ), c2 );
				this.vertexBuffer.SetData( vertices );
				this.Floor.Game.GraphicsDevice.SetVertexBuffer( this.vertexBuffer );
				foreach( EffectPass pass in this.Floor.Game.BasicEffect
					.CurrentTechnique.Passes ) {
					pass.Apply();
					this.Floor.Game.GraphicsDevice.DrawPrimitives(
						PrimitiveType.LineList, 0, 1 );
				}
			}
		}

		/// <summary>
		/// このプレートに線分を絡ませます。
		/// </summary>
		/// <param name="next">次の線分。</param>
		/// <param name="prev">前の線分。</param>
		public void Bind( Plate next, Plate prev ) {
			this.Next = next;
			this.Prev = prev;
		}

		/// <summary>
		/// 与えられた線分リストの線分すべてに対し、
		/// 自線分の前後に繋がる線分の参照を保持させます。
		/// </summary>
		/// <param name="plates">接続させたい線分のリスト。</param>
		public static void BindLines( LinkedList<Plate> plates ) {
			// Each plate is compared against every other plate, so the cost grows with the square
			// of the count. A plate whose Start equals another's End takes that one as Prev;
			// otherwise, one whose End equals the other's Start takes it as Next. If several
			// plates match, the last one in list order wins.
			Plate prev, next;
			foreach( Plate l1 in plates ) {
				prev = null;
				next = null;
				foreach( Plate l2 in plates ) {
					if( l1 != l2 ) {
						if( l1.Start == l2.End ) {
							prev = l2;
						} else if( l1.End == l2.Start ) {
							next = l2;
						}
					}
				}
				l1.Bind( next, prev );
			}
			// The through-flags are computed only after every plate is bound, because CalcThrough
			// follows Next links across the whole list.
			foreach( Plate linesElement in plates ) {
				linesElement.CalcThrough();
			}
		}

		/// <summary>
		/// プレートの線分の方向に進んで行った時、
		/// 循環線分リストを一周して同じ位置に戻ってくることができるかを調べます。
		/// </summary>
		private void CalcThrough() {
			// LinkedListで循環しているため判定の終了が面倒なので
			// 尻尾を食っているかを調べます
			Plate p = this;
			// Walks forward along Next. Reaching this plate again means a closed loop and clears
			// the flag, while reaching a plate with no Next leaves IsThroughPlate true.
			while( p.Next != null ) {
				p = p.Next;
				if( this == p ) {
					// 一周して戻ってきた
					IsThroughPlate = false;
					break;
				}
			}
		}

		/// <summary>
		/// 親ステップの移動に追従して移動します。
		/// </summary>
		public void Move() {
			// Plates without a step never move, and a locked step holds its plates still until
			// OnRiddenByPlayer unlocks it.
			if( this.ParentStep == null ||
				this.ParentStep.IsLocked ) {
				return;
			}
			// Saved before moving so V reports exactly this call's displacement.
			this.PrevCenter = Center;
			this.Distance += this.RelV;
			float overRange = float.MinValue;
			// 負の値の場合
			if( this.Distance < 0.0f ) {
				// 遡り線分がある場合
				if( this.FollowingLineSuffix > 0 ) {
					this.FollowingLineSuffix -= 1;
					this.Distance = this.ParentStep.Lines[
						this.FollowingLineSuffix].Length + this.Distance;
				}
				// 循環線分の場合
				else if( this.ParentStep.Lines[0].Start == this.ParentStep.Lines[
					this.ParentStep.Lines.Count - 1].End ) {
					this.FollowingLineSuffix = this.ParentStep.Lines.Count - 1;
					this.Distance = this.ParentStep.Lines[
						this.FollowingLineSuffix].Length + this.Distance;
				}
				// 遡り線分もステップも存在しない場合、そのまま計算
				else {
					this.Distance = -this.Distance;
					this.RelV = -this.RelV;
				}
			}
			//正の値の場合
			else if( ( overRange = this.Distance - this.ParentStep.Lines[
				this.FollowingLineSuffix].Length ) > 0.0f ) {
				// 線分が続く場合
				if( this.FollowingLineSuffix <
					this.ParentStep.Lines.Count - 1 ) {
					this.FollowingLineSuffix += 1;
					this.Distance = overRange;
				}
				// 循環線分の場合
				else if( this.ParentStep.Lines[0].Start ==
					this.ParentStep.Lines[this.ParentStep.Lines.Count - 1].End ) {
					this.FollowingLineSuffix = 0;
					this.Distance = overRange;
				}
				// 線分もステップも存在しない場合、そのまま計算
				else {
					this.Distance = ( this.ParentStep.Lines[
						this.FollowingLineSuffix].Length - overRange );
					this.RelV = -this.RelV;
				}
			}
			// The position is the step's Pos plus the current line's Start plus that line's
			// Orientation scaled by Distance.
			this.Center = this.ParentStep.Pos +
				this.ParentStep.Lines[this.FollowingLineSuffix].Start +
				this.ParentStep.Lines[this.FollowingLineSuffix].Orientation *
				this.Distance;
		}

		/// <summary>
		/// プレートに乗った時、ParentStepがnullでない場合は
		/// 対応するステップを解放します。
		/// </summary>
		public void OnRiddenByPlayer() {
			// Unlocking the step lets Move advance this plate from its next call on.
			if( this.ParentStep != null ) {
				this.ParentStep.Unlock();
			}
		}
		#endregion
	}
}

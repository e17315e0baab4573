/*
 * Runs text event scripts. Every .txt file under script/event is loaded as an EventScript keyed by
 * its file name, and one script is current at a time, starting with ENTRY. Each EventQueue is a
 * cursor into a label of the current script. Update runs each queue's lines through ProcessLine
 * until the queue pauses or ends, and wait counters resume paused queues when they expire. New and
 * finished queues are only staged in CreateList and DeadList and applied after the frame's
 * iteration, so a call or return takes effect on the next Update.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MissionToDepths.Adventure;
using MissionToDepths.Effect;
using MissionToDepths.Scene;

namespace MissionToDepths.Event {
	public class EventManager {
		GameMain Game;
		
		private string CurrentScriptName {
			get { return mCurrentScriptName; }
			set { mCurrentScriptName = value; }
		}
		private string mCurrentScriptName = "";

		private Dictionary<string, EventScript> Scripts {
			get { return mScripts; }
			set { mScripts = value; }
		}
		Dictionary<string, EventScript> mScripts = new Dictionary<string, EventScript>();

		private LinkedList<EventQueue> Queues {
			get { return mQueues; }
			set { mQueues = value; }
		}
		LinkedList<EventQueue> mQueues = new LinkedList<EventQueue>();

		// Queuesから要素を削除する際に用いるキュー
		Queue<EventQueue> DeadList = new Queue<EventQueue>();

		// Queuesに要素を追加する際に用いるキュー
		Queue<EventQueue> CreateList = new Queue<EventQueue>();

		/// <summary>
		/// Each counter pairs a frame count with the queue it resumes; DeadCounters defers their
		/// removal in the same way DeadList does for queues.
		/// </summary>
		LinkedList<WaitCounter> WaitCounters = new LinkedList<WaitCounter>();
		Queue<WaitCounter> DeadCounters = new Queue<WaitCounter>();

		public EventManager( GameMain game ) {
			this.Game = game;
			this.LoadEventScripts();
			this.CurrentScriptName = "ENTRY";
			SetQueue( "INIT" );
		}

		private void LoadEventScripts() {
			// The path is relative to the working directory. Dictionary.Add throws if two files
			// share the same name without extension.
			foreach( string fileName in Directory.GetFiles( "script/event" ) ) {
				if( fileName.EndsWith( ".txt" ) ) {
					Scripts.Add( Path.GetFileNameWithoutExtension( fileName ),
						new EventScript( fileName ) );
				}
			}
		}

		/// <summary>
		/// イベントスクリプトファイルに記述された label タグをスタート地点とするイベントキューを生成します。
		/// </summary>
		public void SetQueue( string labelID ) {
			// Staged rather than added to Queues directly, because a script can call this while
			// Update is iterating Queues.
			CreateList.Enqueue( new EventQueue( labelID ) );
		}

		public void Update() {
			// Counters run before the queues, so a queue resumed this frame continues in the same
			// Update.
			foreach( WaitCounter wc in WaitCounters ) {
				if( wc.Update() ) {
					wc.Queue.Resume();
					DeadCounters.Enqueue( wc );
				}
			}

			foreach( EventQueue q in Queues ) {
				// A true result from ProcessLine leaves Index unchanged and stops this queue for
				// the frame. A false result advances to the next line, including after wait or
				// echo, so a resumed queue continues from the line after the pause.
				while( q.GoSign ) {
					if( ProcessLine( Scripts[CurrentScriptName].Labels[q.LabelID][q.Index], q ) ) {
						break;
					}
					q.Increment();
				}
			}
			// Removals and additions happen only after both loops, because a LinkedList cannot be
			// changed while foreach is enumerating it. Deaths are applied before creations, so a
			// queue created this frame is never removed this frame.
			while( DeadCounters.Count != 0 ) {
				WaitCounters.Remove( DeadCounters.Dequeue() );
			}
			while( DeadList.Count != 0 ) {
				Queues.Remove( DeadList.Dequeue() );
			}
			while( CreateList.Count != 0 ) {
				Queues.AddLast( CreateList.Dequeue() );
			}
		}

		/// <summary>
		/// line[0] is the command and the rest are its arguments as strings; missing arguments or
		/// non-numeric text make the indexing or Convert throw. Unknown commands are ignored. For
		/// commands given a trailing WAIT, paused holds the queue, passes it to SetOrder, and
		/// pauses it after the command.
		/// </summary>
		public bool ProcessLine( string[] line, EventQueue queue ) {
			EventQueue paused = null;
			switch( line[0] ) {
				#region イベント操作系コマンド
				case "return":
					// The queue is dropped at the end of Update; returning true keeps its Index
					// from moving.
					DeadList.Enqueue( queue );
					return true;
				case "call":
					// Starts a separate queue at the named label; the calling queue carries on
					// without waiting for it.
					SetQueue( line[1] );
					break;
				case "wait":
					// ウェイトカウンタをセットしノータイムを返す
					WaitCounters.AddLast( new WaitCounter( Convert.ToInt32( line[1] ), queue ) );
					queue.Pause();
					return false;
				case "loadevent":
					// Pending creations are dropped and every live queue is marked dead and paused,
					// so none runs on against the new script and only its INIT survives.
					DeadList.Clear();
					CreateList.Clear();
					foreach( EventQueue q in Queues ) {
						DeadList.Enqueue( q );
						q.Pause();
					}
					CurrentScriptName = line[1];
					SetQueue( "INIT" );
					return true;
				#endregion
				#region エフェクト系コマンド
				case "fadein":
					// Example: "fadein 30 WAIT" orders an intensity of 1.0 with 30 as the duration
					// argument and pauses this queue. Without WAIT, the script continues at once.
					if( line.Count() >= 3 && line[2] == "WAIT" ) {
						paused = queue;
					}
					Game.Light.SetOrder( 1.0f, Convert.ToInt32( line[1] ), paused );
					break;
				case "fadeout":
					if( line.Count() >= 3 && line[2] == "WAIT" ) {
						paused = queue;
					}
					Game.Light.SetOrder( 0.0f, Convert.ToInt32( line[1] ), paused );
					break;
				case "light":
					Game.Light.SetIntensity( Convert.ToSingle( line[1] ) );
					break;
				case "particle":
					if( line.Count() >= 5 ) {
						Game.Effects.AddLast( new Particle( Game,
							BlendState.AlphaBlend, line[1], new Vector2(
								Convert.ToSingle( line[2] ),
								Convert.ToSingle( line[3] ) ), line[4] ) );
					} else {
						Game.Effects.AddLast( new Particle( Game,
							BlendState.AlphaBlend, line[1], new Vector2(
								Convert.ToSingle( line[2] ),
								Convert.ToSingle( line[3] ) ) ) );
					}
					break;
				case "effect":
					if( line.Count() >= 5 ) {
						Game.Effects.AddLast( new Effect.Effect( Game, line[1],
							new Vector2( Convert.ToSingle( line[2] ), Convert.ToSingle( line[3] ) ), line[4] ) );
					} else {
						Game.Effects.AddLast( new Effect.Effect( Game, line[1],
							new Vector2( Convert.ToSingle( line[2] ), Convert.ToSingle( line[3] ) ) ) );
					}
					break;
				case "removeEffect":
					foreach( EffectToken e in Game.Effects ) {
						if( e.ID == line[1] ) {
							e.Die();
						}
					}
					break;
				#endregion
				#region 音系コマンド
				case "playbgm":
					Game.SoundManager.PlayBGM( line[1] );
					break;
				case "stopbgm":
					Game.SoundManager.StopBGM();
					break;
				case "se":
					Game.SoundManager.PlaySE( line[1] );
					break;
				#endregion
				#region 背景操作系コマンド
				// This and the other casting commands require the current scene to be of the cast
				// type; otherwise the cast yields null and the call throws.
				case "initbg":
					( Game.CurrentScene as SceneAdventure ).BackGround.Init( line[1] );
					break;
				case "bg":
					( Game.CurrentScene as SceneAdventure ).BackGround.ChangeTo( line[1] );
					break;
				#endregion
				#region テキストウィンドウ操作系コマンド
				case "echo":
					// Format: echo t|b n|other flag text. "n" selects Normal (else Emphasis) and flag "1" sets
					// the boolean. The queue stays paused until the scene resumes it.
					TextWindowType wt = line[2] == "n"
						? TextWindowType.Normal
						: TextWindowType.Emphasis;
					if( line[1] == "t" ) {
						Game.CurrentScene.TextWindowTop.SetText( line[4],
							line[3] == "1", wt );
					} else {
						Game.CurrentScene.TextWindowBottom.SetText( line[4],
							line[3] == "1", wt );
					}
					Game.CurrentScene.SetEventQueue( queue );
					queue.Pause();
					break;
				case "rmecho":
					if( line[1] == "t" ) {
						Game.CurrentScene.TextWindowTop.Remove();
					} else {
						Game.CurrentScene.TextWindowBottom.Remove();
					}
					break;
				#endregion
				#region キャラクタ操作系コマンド
				case "initchara":
					float initX = 0.0f;
					// When line[9] is "1", the start X is offset by 30 depending on the facing
					// flag. With line[5] "1" and X 100 the result is 70; otherwise it is 130.
					if( line[9] == "1" ) {
						initX = ( line[5] == "1" ) ? -30 : 30;
					}
					Game.CurrentScene.Characters.Add( new Character( Game.CurrentScene, line[1],
						line[2], Convert.ToInt32( line[3] ), Convert.ToInt32( line[4] ),
						line[5] == "1", new Vector2( Convert.ToSingle( line[6] ) + initX,
							Convert.ToSingle( line[7] ) ), Convert.ToInt32( line[8] ),
						line[9] == "1" ) );
					break;
				case "chara":
					// Character commands apply to every character with the matching ID, and none
					// is touched when no ID matches.
					foreach( Character c in Game.CurrentScene.Characters ) {
						if( c.ID == line[1] ) {
							c.Change( Convert.ToInt32( line[2] ), Convert.ToInt32( line[3] ) );
						}
					}
					break;
				case "face":
					foreach( Character c in Game.CurrentScene.Characters ) {
						if( c.ID == line[1] ) {
							c.ChangeFace( Convert.ToInt32( line[2] ) );
						}
					}
					break;
				case "flip":
					foreach( Character c in Game.CurrentScene.Characters ) {
						if( c.ID == line[1] ) {
							c.Flip();
						}
					}
					break;
				case "slide":
					foreach( Character c in Game.CurrentScene.Characters ) {
						if( c.ID == line[1] ) {
							c.SlideTo( Convert.ToInt32( line[2] ), Convert.ToSingle( line[3] ) );
						}
					}
					break;
				case "leave":
					foreach( Character c in Game.CurrentScene.Characters ) {
						if( c.ID == line[1] ) {
							c.Leave();
						}
					}
					break;
				case "remove":
					foreach( Character c in Game.CurrentScene.Characters ) {
						if( c.ID == line[1] ) {
							c.Remove();
						}
					}
					break;
				case "shake":
					foreach( Character c in Game.CurrentScene.Characters ) {
						if( c.ID == line[1] ) {
							ShakeDirection dir = line[5] == "v"
								? ShakeDirection.Vertical : ShakeDirection.Horizontal;
							c.Shake( Convert.ToInt32( line[2] ),
								Convert.ToInt32( line[3] ),
								Convert.ToSingle( line[4] ), dir );
						}
					}
					break;
				case "shakestop":
					foreach( Character c in Game.CurrentScene.Characters ) {
						if( c.ID == line[1] ) {
							c.ShakeStop();
						}
					}
					break;
				case "scale":
					foreach( Character c in Game.CurrentScene.Characters ) {
						if( c.ID == line[1] ) {
							c.SetScaleTarget( Convert.ToSingle( line[2] ),
								Convert.ToInt32( line[3] ) );
						}
					}
					break;
				#endregion
				#region 遠景操作系コマンド
				case "farin":
					if( line.Count() >= 3 && line[2] == "WAIT" ) {
						paused = queue;
					}
					( Game.CurrentScene as SceneAdventure ).FarLight.SetOrder(
						1.0f, Convert.ToInt32( line[1] ), paused );
					break;
				case "farout":
					if( line.Count() >= 3 && line[2] == "WAIT" ) {
						paused = queue;
					}
					( Game.CurrentScene as SceneAdventure ).FarLight.SetOrder(
						0.0f, Convert.ToInt32( line[1] ), paused );
					break;
				case "far":
					// Three or more tokens set a timed target (value, duration, and an optional
					// WAIT as the fourth token). With only a value, the intensity changes at once.
					if( line.Count() >= 3 ) {
						if( line.Count() >= 4 && line[3] == "WAIT" ) {
							paused = queue;
						}
						( Game.CurrentScene as SceneAdventure ).FarLight.SetOrder(
							Convert.ToSingle( line[1] ),
							Convert.ToInt32( line[2] ), paused );
					} else {
						( Game.CurrentScene as SceneAdventure ).FarLight.SetIntensity(
							Convert.ToSingle( line[1] ) );
					}
					break;
				#endregion
				#region アクションへ移行するコマンド
				case "action":
					( Game.CurrentScene as SceneAdventure ).MoveToAction( line[1], line[2] );
					break;
				case "select":
					// The index argument is optional; without it, the parameterless MoveToSelect
					// is used.
					if( line.Count() >= 2 ) {
						( Game.CurrentScene as SceneAdventure ).MoveToSelect( Convert.ToInt32(
							line[1] ) );
					} else {
						( Game.CurrentScene as SceneAdventure ).MoveToSelect();
					}
					break;
				#endregion
				#region 分岐シーンへ移行するコマンド
				case "title":
					( Game.CurrentScene as SceneOP ).MoveToTitle();
					break;
				case "ending":
					( Game.CurrentScene as SceneAdventure ).MoveToEnding();
					break;
				case "opening":
					( Game.CurrentScene as SceneED ).MoveToOpening();
					break;
				#endregion
				#region EDのためのコマンド
				case "spaceship":
					( Game.CurrentScene as SceneED ).CreateSpaceShip( new Vector2(
						Convert.ToSingle( line[1] ), Convert.ToSingle( line[2] ) ) );
					break;
				#endregion
				#region アドベンチャーシーンを開始/終了させるコマンド
				case "endadv":
					( Game.CurrentScene as SceneAction ).EndAdventureMode();
					break;
				case "startadv":
					( Game.CurrentScene as SceneAction ).StartAdventureMode();
					break;
				#endregion
				default:
					break;
			}
			if( paused != null ) {
				paused.Pause();
			}
			return false;
		}

		public void LoadEventScript( string name ) {
			// Unlike the loadevent command, this clears Queues immediately, so it must not run
			// while Update is iterating Queues.
			this.DeadList.Clear();
			this.CreateList.Clear();
			this.Queues.Clear();
			CurrentScriptName = name;
			SetQueue( "INIT" );
		}

		/// <summary>
		/// 現在のパーティの選択肢に飛ぶ直前までスキップします。
		/// </summary>
		public void SkipAdventure() {
			// Lines between each queue's Index and the target are not executed. Only the first
			// action, select, ending or endadv found, searching queues in order, is run, and the
			// method returns after it. The queue's Index is left unchanged.
			foreach( EventQueue q in Queues ) {
				for( int i = q.Index; i < Scripts[CurrentScriptName].Labels[q.LabelID].Count; i++ ) {
					if( Scripts[CurrentScriptName].Labels[q.LabelID][i][0] == "action" ||
						Scripts[CurrentScriptName].Labels[q.LabelID][i][0] == "select" ||
						Scripts[CurrentScriptName].Labels[q.LabelID][i][0] == "ending" ||
						Scripts[CurrentScriptName].Labels[q.LabelID][i][0] == "endadv" ) {
						this.ProcessLine( Scripts[CurrentScriptName].Labels[q.LabelID][i], q );
						return;
					}
				}
			}
		}
	}
}

/*
 * Builds a tree of drawable parts from an XML sprite node. Each part owns collision shapes,
 * textures, child parts and its own motion and animation playback. Update runs once per tick down
 * the tree, advancing a motion counter and an animation counter and issuing the animation orders a
 * motion carries. Draw flattens the enabled subtree, sorts it by DrawOrder and calls SpriteDraw on
 * each part, which turns the counters into a pose and a texture frame before drawing. Position and
 * angle are not stored in world terms; each read composes them from the parent chain up to the
 * owning Token.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;


using System.IO;

namespace MissionToDepths.Action.Token.Draw
{
	class Sprite : IComparable
	{
		private Token mParentToken;
		private Sprite mParentSprite;
		private List<Shape> mShapes = new List<Shape>();
		private List<Sprite> mSprites = new List<Sprite>();

		/// <summary>
		/// Offset from the parent sprite, or from the token for a root sprite. ProcessMotionInDraw
		/// overwrites it from the key frames on every draw.
		/// </summary>
		private Vector2 RelativePos;

		private float RelativeAngle;

		private Vector2 mScale = Vector2.One;
		private Vector2 TextureOrigin = Vector2.Zero;

		private List<Texture2D> Textures = new List<Texture2D>();
		/// <summary>
		/// Index into Textures picked by the current animation frame. It keeps the last chosen
		/// value when no frame matches.
		/// </summary>
		private int TextureSuffix = 0;
		private Color Color = Color.White;

		private int mDrawOrder = 0;
		/// <summary>
		/// Ticks since a tint was applied. Update compares it before incrementing, so a tint set by
		/// SetColor survives five updates and is replaced by white on the sixth.
		/// </summary>
		private int ColorCounter;

		private string mID = "";

		private bool mIsEnabled = true;

		private Dictionary<string, MotionDefinition> MotionDefinitions = new Dictionary<string, MotionDefinition>();
		private Queue<MotionQueue> MotionQueues = new Queue<MotionQueue>();
		/// <summary>
		/// Null until ProcessMotion dequeues the first entry, which Init has already queued as
		/// stay.
		/// </summary>
		private MotionQueue? mCurrentMotionQueue = null;
		private MotionQueue? CurrentMotionQueue
		{
			get
			{
				return mCurrentMotionQueue;
			}

			// A new motion always starts unfinished, so its animation orders fire again.
			set
			{
				IsMotionFinished = false;
				mCurrentMotionQueue = value;
			}
		}

		/// <summary>
		/// Ticks since the current motion started, counted across all of its loops. Both the cycle
		/// time and the loop count are derived from it.
		/// </summary>
		private int MotionCounter = 0;

		/// <summary>
		/// Set once a finite motion has run its loops with nothing queued after it. From then on
		/// the last pose holds and the motion's animation orders stop firing.
		/// </summary>
		private bool IsMotionFinished = false;

		private Dictionary<string, AnimeDefinition> AnimeDefinitions = new Dictionary<string, AnimeDefinition>();
		private Queue<AnimeQueue> AnimeQueues = new Queue<AnimeQueue>();
		private AnimeQueue? CurrentAnimeQueue = null;
		private int AnimeCounter = 0;

		/// <summary>
		/// The cycle length is the last key's Time plus one. With the last key at 20, cycles are 21
		/// ticks long and a counter of 25 gives time 4. An empty or single-key motion always reads
		/// time 0.
		/// </summary>
		private int ActualCurrentTime
		{
			get
			{
				List<MotionKeyFrame> keyframes = MotionDefinitions[CurrentMotionQueue.Value.ID].KeyFrames;
				
				if(keyframes.Count <= 1) return 0;

				return MotionCounter % (keyframes[keyframes.Count - 1].Time + 1);
			}
		}

		private int CurrentLoopNum
		{
			get
			{
				List<MotionKeyFrame> keyframes = MotionDefinitions[CurrentMotionQueue.Value.ID].KeyFrames;
				
				// With at most one key, the motion counts as one finished loop from its first
				// tick.
				if(keyframes.Count <= 1) return 1;

				// Counts whole cycles of the same length as above; a cycle is complete on its last
				// tick, so a finished motion rests on its last key.
				return (MotionCounter + 1) / (keyframes[keyframes.Count - 1].Time + 1);
			}
		}

		/// <summary>
		/// Uses the same modulo scheme as the motion clock, but with the sum of the frame
		/// durations. Frames of 3 and 5 ticks give a total of 8, so the time runs from 0 to 8.
		/// </summary>
		private int ActualCurrentTimeAnime
		{
			get
			{
				List<AnimeFrame> frames = AnimeDefinitions[CurrentAnimeQueue.Value.ID].Frames;
				int totalTime = 0;

				for(int i = 0; i < frames.Count(); i++)
				{
					totalTime += frames[i].Time;
				}

				return AnimeCounter % (totalTime + 1);
			}
		}

		/// <summary>
		/// Divides by the plain sum, not the sum plus one, so with a total of 8 the first loop
		/// completes when the counter reaches 8. The frame times must sum to more than zero, since
		/// the sum is the divisor.
		/// </summary>
		private int CurrentLoopNumAnime
		{
			get
			{
				List<AnimeFrame> frames = AnimeDefinitions[CurrentAnimeQueue.Value.ID].Frames;
				int totalTime = 0;

				for(int i = 0; i < frames.Count(); i++)
				{
					totalTime += frames[i].Time;
				}

				return AnimeCounter / totalTime;
			}
		}

		public Token ParentToken
		{
			get
			{
				return mParentToken;
			}

			private set
			{
				mParentToken = value;
			}
		}

		public Sprite ParentSprite
		{
			get
			{
				return mParentSprite;
			}

			private set
			{
				mParentSprite = value;
			}
		}

		private Floor Floor
		{
			get
			{
				return ParentToken.Floor;
			}
		}

		public List<Shape> Shapes
		{
			get
			{
				return mShapes;
			}

			private set
			{
				mShapes = value;
			}
		}

		public List<Sprite> Sprites
		{
			get
			{
				return mSprites;
			}

			private set
			{
				mSprites = value;
			}
		}

		/// <summary>
		/// Rotates RelativePos by the parent's angle and adds the result to the parent's position.
		/// When the token faces left, the X offset and the sine's angle are negated, which mirrors
		/// the part. Facing left with parent angle 0, an offset of (10, 5) lands at the parent
		/// position plus (-10, 5).
		/// </summary>
		public Vector2 Pos
		{
			get
			{
				int direction = ParentToken.IsFacingRight ? 1 : -1;

				if(ParentSprite != null)
				{
					return ParentSprite.Pos + new Vector2((float)(Math.Cos(ParentSprite.Angle) * direction * RelativePos.X - Math.Sin(direction * ParentSprite.Angle) * RelativePos.Y), (float)(Math.Sin(direction * ParentSprite.Angle) * direction * RelativePos.X + Math.Cos(ParentSprite.Angle) * RelativePos.Y));
				}
				else
				{
					return ParentToken.Pos + new Vector2((float)(Math.Cos(ParentToken.Angle) * direction * RelativePos.X - Math.Sin(direction * ParentToken.Angle) * RelativePos.Y), (float)(Math.Sin(direction * ParentToken.Angle) * direction * RelativePos.X + Math.Cos(ParentToken.Angle) * RelativePos.Y));
				}
			}
		}

		/// <summary>
		/// The absolute angle is the sum down the chain. The left-facing mirror is applied only
		/// when drawing, by multiplying with the direction.
		/// </summary>
		public float Angle
		{
			get
			{
				float parentAngle = ParentSprite == null ? ParentToken.Angle : ParentSprite.Angle;
				
				return parentAngle + RelativeAngle;
			}
		}

		public Vector2 Scale
		{
			get
			{
				return mScale;
			}

			private set
			{
				mScale = value;
			}
		}

		public int DrawOrder
		{
			get
			{
				return mDrawOrder;
			}

			private set
			{
				mDrawOrder = value;
			}
		}

		public string ID
		{
			get
			{
				return mID;
			}

			private set
			{
				mID = value;
			}
		}

		public bool IsEnabled
		{
			get
			{
				return mIsEnabled;
			}

			private set
			{
				mIsEnabled = value;
			}
		}

		public Sprite(XmlNode spriteNode, XmlNodeList motionNodes, XmlNodeList animeNodes, Token parentToken)
		{
			ParentToken = parentToken;
			Init(spriteNode, motionNodes, animeNodes);
		}

		/// <summary>
		/// ParentSprite must be set before ParentToken, because ParentToken is read from it.
		/// </summary>
		public Sprite(XmlNode spriteNode, XmlNodeList motionNodes, XmlNodeList animeNodes, Sprite parentSprite)
		{
			ParentSprite = parentSprite;
			ParentToken = this.ParentSprite.ParentToken;
			Init(spriteNode, motionNodes, animeNodes);
		}

		/// <summary>
		/// Every attribute read through the indexer here is required: the indexer returns null for
		/// a missing attribute, and the following .Value then throws.
		/// </summary>
		private void Init(XmlNode spriteNode, XmlNodeList motionNodes, XmlNodeList animeNodes)
		{
			ID = spriteNode.Attributes["id"].Value;

			TextureOrigin = new Vector2(Convert.ToSingle(spriteNode.Attributes["originX"].Value), Convert.ToSingle(spriteNode.Attributes["originY"].Value));

			RelativePos = new Vector2(Convert.ToSingle(spriteNode.Attributes["rX"].Value), Convert.ToSingle(spriteNode.Attributes["rY"].Value));
			RelativeAngle = Convert.ToSingle(spriteNode.Attributes["rAng"].Value);

			DrawOrder = Convert.ToInt32(spriteNode.Attributes["order"].Value);

			// Stay is queued here rather than played; ProcessMotion picks it up on the first
			// Update. The recursive AddMotionQueue reaches no children yet, because they are built
			// below and each one queues its own stay in its Init.
			SetMotionDefinition(motionNodes);
			this.AddMotionQueue("stay", -1);

			// Only the first anime node whose name matches is loaded. Without the attribute the
			// sprite has no animation and keeps suffix 0.
			if(spriteNode.Attributes.GetNamedItem("anime") != null)
			{
				string animeName = spriteNode.Attributes["anime"].Value;

				foreach(XmlNode node in animeNodes)
				{
					if(animeName == node.Attributes["name"].Value)
					{
						SetAnimeDefinition(node);
						break;
					}
				}
			}

			string textureName = spriteNode.Attributes["texture"].Value;
			if(textureName != "")
			{
				// Every file in the folder becomes one frame. The files are sorted ordinally so
				// that suffixes index a fixed order; ordinal order puts a name starting with 10
				// before one starting with 2. Player parts load through the scene's content
				// manager, and other tokens' parts through the floor's.
				string[] filenames = Directory.GetFiles("Content/" + textureName);
				Array.Sort(filenames, StringComparer.Ordinal);

				for(int i = 0; i < filenames.Count(); i++)
				{
					if(ParentToken is Player)
					{
						Textures.Add(ParentToken.Scene.Content.Load<Texture2D>(textureName + "/" + Path.GetFileNameWithoutExtension(filenames[i])));
					}
					else
					{
						Textures.Add(ParentToken.Floor.Content.Load<Texture2D>(textureName + "/" + Path.GetFileNameWithoutExtension(filenames[i])));
					}
				}
			}

			// All rect shapes are added before all circle shapes, whatever their order in the XML.
			XmlNodeList rects = spriteNode.SelectNodes("rect");
			XmlNodeList circles = spriteNode.SelectNodes("circle");

			foreach(XmlNode rect in rects)
			{
				CreateShape(rect);
			}

			foreach(XmlNode circle in circles)
			{
				CreateShape(circle);
			}

			// Children get the same motion and anime node lists and keep only the entries whose
			// target id equals their own ID.
			XmlNodeList sprites = spriteNode.SelectNodes("sprite");

			foreach(XmlNode sprite in sprites)
			{
				Sprites.Add(new Sprite(sprite, motionNodes, animeNodes, this));
			}
		}

		/// <summary>
		/// A collision flag is true only for the exact text true. A node of any other name adds
		/// nothing.
		/// </summary>
		private void CreateShape(XmlNode shapeNode)
		{
			switch(shapeNode.Name)
			{
				case "rect":
					Shapes.Add(new Rectangle(this, shapeNode.Attributes["id"].Value, new Vector2(Convert.ToSingle(shapeNode.Attributes["rX"].Value), Convert.ToSingle(shapeNode.Attributes["rY"].Value)), shapeNode.Attributes["colPlayer"].Value == "true", shapeNode.Attributes["colBullet"].Value == "true", shapeNode.Attributes["colStep"].Value == "true", Convert.ToInt32(shapeNode.Attributes["width"].Value), Convert.ToInt32(shapeNode.Attributes["height"].Value)));
					break;
				case "circle":
					Shapes.Add(new Circle(this, shapeNode.Attributes["id"].Value, new Vector2(Convert.ToSingle(shapeNode.Attributes["rX"].Value), Convert.ToSingle(shapeNode.Attributes["rY"].Value)), shapeNode.Attributes["colPlayer"].Value == "true", shapeNode.Attributes["colBullet"].Value == "true", shapeNode.Attributes["colStep"].Value == "true", Convert.ToSingle(shapeNode.Attributes["radius"].Value)));
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// A disabled sprite skips its whole subtree, so its counters and its children's counters
		/// stay where they are until it is enabled.
		/// </summary>
		public void Update()
		{
			if(!IsEnabled) return;

			if(Color != Color.White && ColorCounter++ == 5) Color = Microsoft.Xna.Framework.Color.White;

			ProcessMotion();
			ProcessAnime();

			foreach(Sprite sprite in Sprites)
			{
				sprite.Update();
			}
		}

		/// <summary>
		/// Advances motion playback by one tick. A new current entry is taken from the queue only
		/// when none is active, or when the current one finishes while more entries are waiting.
		/// </summary>
		private void ProcessMotion()
		{
			if(CurrentMotionQueue == null)
			{
				if(MotionQueues.Count > 0)
				{
					CurrentMotionQueue = MotionQueues.Dequeue();
					MotionCounter = 0;
				}
				else
				{
					return;
				}
			}

			if(!IsMotionFinished)
			{
				// Each order whose Time equals the current cycle time is issued to this sprite's
				// own ID, so it lands on this sprite first. An endlessly looping animation is
				// replaced at once unless it is already the named set; otherwise the order waits
				// in the queue.
				List<AnimeOrder> orders = MotionDefinitions[CurrentMotionQueue.Value.ID].AnimeOrders;

				for(int i = 0; i < orders.Count(); i++)
				{
					if(ActualCurrentTime == orders[i].Time)
					{
						if(CurrentAnimeQueue != null && CurrentAnimeQueue.Value.LoopNum == -1)
						{
							if(CurrentAnimeQueue.Value.ID != orders[i].SetName)
							{
								this.StrongAddAnimeQueue(ID, orders[i].SetName, orders[i].LoopNum);
							}
						}
						else
						{
							this.AddAnimeQueue(ID, orders[i].SetName, orders[i].LoopNum);
						}
					}
				}
			}
			// An endless motion restarts when its first loop completes, without incrementing on
			// that tick. With the last key at 20, the counter runs from 0 to 20 and then returns
			// to 0.
			if(CurrentMotionQueue.Value.LoopNum == -1 && CurrentLoopNum == 1)
			{
				MotionCounter = 0;
				return;
			}

			// A finite motion stops counting once it has run LoopNum loops, so the counter stays
			// on the last key. With LoopNum 2 and the last key at 20, it stops at 41, which is
			// time 20. LoopNum 0 finishes on the first tick.
			if(CurrentLoopNum == CurrentMotionQueue.Value.LoopNum)
			{
				IsMotionFinished = true;

				if(MotionQueues.Count > 0)
				{
					CurrentMotionQueue = MotionQueues.Dequeue();
					MotionCounter = 0;
					IsMotionFinished = false;
				}
			}
			else
			{
				MotionCounter++;
			}
		}

		/// <summary>
		/// An endless current motion is dropped at once, together with anything queued; otherwise
		/// the new motion waits its turn. The same call is repeated down the whole subtree.
		/// </summary>
		public void AddMotionQueue(string motionName, int loopnum)
		{
			if(CurrentMotionQueue != null)
			{
				if(CurrentMotionQueue.Value.LoopNum == -1)
				{
					MotionQueues.Clear();
					CurrentMotionQueue = new MotionQueue(motionName, loopnum);
					MotionCounter = 0;
				}
				else
				{
					MotionQueues.Enqueue(new MotionQueue(motionName, loopnum));
				}
			}
			else
			{
				MotionQueues.Enqueue(new MotionQueue(motionName, loopnum));
			}

			foreach(Sprite sprite in Sprites)
			{
				sprite.AddMotionQueue(motionName, loopnum);
			}
		}

		/// <summary>
		/// Replaces the current motion and clears the queue, for this sprite and its subtree. A
		/// request for an endless motion that is already current returns early, so the motion does
		/// not restart and the children are left alone as well.
		/// </summary>
		public void StrongAddMotionQueue(string motionName, int loopnum)
		{
			if(loopnum == -1)
			{
				if(CurrentMotionQueue != null)
				{
					if(CurrentMotionQueue.Value.ID == motionName) return;
				}
			}

			MotionQueues.Clear();
			CurrentMotionQueue = new MotionQueue(motionName, loopnum);
			MotionCounter = 0;

			foreach(Sprite sprite in Sprites)
			{
				sprite.StrongAddMotionQueue(motionName, loopnum);
			}
		}

		/// <summary>
		/// Every motion node yields a definition, with empty lists when no key targets this sprite,
		/// so each sprite knows every motion ID. A repeated id makes Dictionary.Add throw. Keys are
		/// kept in document order, which interpolation assumes is ascending time.
		/// </summary>
		public void SetMotionDefinition(XmlNodeList motionNodes)
		{
			foreach(XmlNode node in motionNodes)
			{
				List<MotionKeyFrame> keyframes = new List<MotionKeyFrame>();
				List<AnimeOrder> orders = new List<AnimeOrder>();

				foreach(XmlNode keyNode in node.ChildNodes)
				{
					if(keyNode.Name == "key")
					{
						MotionKeyFrame? keyframe = LoadTargetFrame(keyNode);

						if(keyframe != null) keyframes.Add(keyframe.Value);

						foreach(AnimeOrder order in LoadAnimeOrder(keyNode))
						{
							orders.Add(order);
						}
					}
				}

				MotionDefinitions.Add(node.Attributes.GetNamedItem("id").Value, new MotionDefinition(node.Attributes.GetNamedItem("id").Value, keyframes, orders));
			}
		}

		/// <summary>
		/// Takes the first target child that carries this sprite's ID. scaleY is read only when
		/// scaleX is present. Returns null when no target matches, so that key adds no frame to
		/// this sprite.
		/// </summary>
		private MotionKeyFrame? LoadTargetFrame(XmlNode keyNode)
		{
			foreach(XmlNode node in keyNode.ChildNodes)
			{
				if(node.Attributes.GetNamedItem("id").Value == ID && node.Name == "target")
				{
					if(node.Attributes.GetNamedItem("scaleX") == null)
					{
						return new MotionKeyFrame(Convert.ToInt32(keyNode.Attributes.GetNamedItem("time").Value), new Vector2(Convert.ToSingle(node.Attributes.GetNamedItem("rX").Value), Convert.ToSingle(node.Attributes.GetNamedItem("rY").Value)), Convert.ToSingle(node.Attributes.GetNamedItem("rAng").Value), Convert.ToInt32(node.Attributes.GetNamedItem("order").Value));
					}
					else
					{
						return new MotionKeyFrame(Convert.ToInt32(keyNode.Attributes.GetNamedItem("time").Value), new Vector2(Convert.ToSingle(node.Attributes.GetNamedItem("rX").Value), Convert.ToSingle(node.Attributes.GetNamedItem("rY").Value)), Convert.ToSingle(node.Attributes.GetNamedItem("rAng").Value), Convert.ToInt32(node.Attributes.GetNamedItem("order").Value), new Vector2(Convert.ToSingle(node.Attributes.GetNamedItem("scaleX").Value), Convert.ToSingle(node.Attributes.GetNamedItem("scaleY").Value)));
					}			
				}
			}
			return null;
		}

		/// <summary>
		/// Collects every anime child for this ID, each one stamped with its key's time.
		/// </summary>
		private List<AnimeOrder> LoadAnimeOrder(XmlNode keyNode)
		{
			List<AnimeOrder> orders = new List<AnimeOrder>();

			foreach(XmlNode node in keyNode.ChildNodes)
			{
				if(node.Attributes.GetNamedItem("id").Value == ID && node.Name == "anime")
				{
					orders.Add(new AnimeOrder(Convert.ToInt32(keyNode.Attributes.GetNamedItem("time").Value), node.Attributes.GetNamedItem("set").Value, Convert.ToInt32(node.Attributes.GetNamedItem("loop").Value)));
				}
			}

			return orders;
		}

		/// <summary>
		/// Follows the same playback rules as ProcessMotion but has no finished flag, so a finite
		/// animation with nothing queued stays on its last counter value. Frames of 3 and 5 ticks
		/// looping endlessly run the counter from 0 to 7, then reset at 8.
		/// </summary>
		private void ProcessAnime()
		{
			if(CurrentAnimeQueue == null)
			{
				if(AnimeQueues.Count > 0)
				{
					CurrentAnimeQueue = AnimeQueues.Dequeue();
					AnimeCounter = 0;
				}
				else
				{
					return;
				}
			}

			if(CurrentAnimeQueue.Value.LoopNum == -1 && CurrentLoopNumAnime == 1)
			{
				AnimeCounter = 0;
				return;
			}
			if(CurrentLoopNumAnime == CurrentAnimeQueue.Value.LoopNum)
			{
				if(AnimeQueues.Count > 0)
				{
					CurrentAnimeQueue = AnimeQueues.Dequeue();
					AnimeCounter = 0;
				}
			}
			else
			{
				AnimeCounter++;
			}
		}

		/// <summary>
		/// Finds the sprite with spriteID depth first, queues the animation there and returns
		/// whether a match was found. An endless current animation is replaced at once; otherwise
		/// the new one is queued.
		/// </summary>
		public bool AddAnimeQueue(string spriteID, string animeName, int loopnum)
		{
			if(ID == spriteID)
			{
				if(CurrentAnimeQueue != null && CurrentAnimeQueue.Value.LoopNum == -1)
				{
					AnimeQueues.Clear();
					CurrentAnimeQueue = new AnimeQueue(animeName, loopnum);
					AnimeCounter = 0;
				}
				else
				{
					AnimeQueues.Enqueue(new AnimeQueue(animeName, loopnum));
				}
				return true;
			}

			foreach(Sprite sprite in Sprites)
			{
				if(sprite.AddAnimeQueue(spriteID, animeName, loopnum)) return true;
			}

			return false;
		}

		/// <summary>
		/// Works like AddAnimeQueue but replaces the current animation and clears the queue. The
		/// exception is an endless request that names the set already playing.
		/// </summary>
		public bool StrongAddAnimeQueue(string spriteID, string animeName, int loopnum)
		{
			if(ID == spriteID)
			{
				if(loopnum == -1 && CurrentAnimeQueue != null && CurrentAnimeQueue.Value.ID == animeName)
				{
					return true;
				}
				
				AnimeQueues.Clear();
				CurrentAnimeQueue = new AnimeQueue(animeName, loopnum);
				AnimeCounter = 0;

				return true;
			}

			foreach(Sprite sprite in Sprites)
			{
				if(sprite.StrongAddAnimeQueue(spriteID, animeName, loopnum)) return true;
			}

			return false;
		}
		/// <summary>
		/// Each set child becomes a definition keyed by its name, holding frames of time and suffix
		/// in document order. A repeated name makes Dictionary.Add throw.
		/// </summary>
		public void SetAnimeDefinition(XmlNode animeNode)
		{
			foreach(XmlNode node in animeNode.ChildNodes)
			{
				if(node.Name == "set")
				{
					List<AnimeFrame> frames = new List<AnimeFrame>();

					foreach(XmlNode frameNode in node.ChildNodes)
					{
						if(frameNode.Name == "frame")
						{
							frames.Add(new AnimeFrame(Convert.ToInt32(frameNode.Attributes.GetNamedItem("time").Value), Convert.ToInt32(frameNode.Attributes.GetNamedItem("suf").Value)));
						}
					}

					AnimeDefinitions.Add(node.Attributes.GetNamedItem("name").Value, new AnimeDefinition(node.Attributes.GetNamedItem("name").Value, frames));
				}
			}
		}

		/// <summary>
		/// Layer depth is the sorted index divided by the count, so four sprites get 0, 0.25, 0.5
		/// and 0.75. The sort uses DrawOrder values from the previous draw, because SpriteDraw
		/// updates DrawOrder only after sorting.
		/// </summary>
		public void Draw(SpriteBatch spriteBatch, float alpha)
		{
			List<Sprite> SpriteList = new List<Sprite>();
			this.AddSprite(SpriteList);
			SpriteList.Sort();

			for(int i = 0; i < SpriteList.Count; i++)
			{
				SpriteList[i].SpriteDraw(spriteBatch, (float)i / SpriteList.Count, alpha);
			}
		}

		/// <summary>
		/// A disabled sprite leaves its whole subtree out of the list.
		/// </summary>
		public void AddSprite(List<Sprite> list)
		{
			if(!IsEnabled) return;

			list.Add(this);

			foreach(Sprite sprite in Sprites)
			{
				sprite.AddSprite(list);
			}
		}

		public void SpriteDraw(SpriteBatch spriteBatch, float depth, float alpha)
		{
			if(!IsEnabled) return;

			// Pose and frame are interpolated at draw time from the counters advanced in Update.
			// A sprite with no texture still takes its pose, which its children follow.
			ProcessMotionInDraw();
			ProcessAnimeInDraw();

			if(Textures.Count == 0) return;

			SpriteEffects flip = ParentToken.IsFacingRight ? SpriteEffects.None : SpriteEffects.FlipHorizontally;
			int direction = ParentToken.IsFacingRight ? 1 : -1;

			Vector2 textureOrigin = TextureOrigin;

			// When facing left, the origin is mirrored across the width of the first texture to
			// match the horizontal flip.
			if(!ParentToken.IsFacingRight)
			{
				textureOrigin.X = Textures[0].Width - textureOrigin.X;
			}

			// Maps world to screen. The offset from the camera centre, DrawBase plus (400, 300),
			// is scaled by 1 minus Depth for parallax and placed around (399, 299). With Depth
			// 0.5, a point 100 units right of centre is drawn 50 pixels right of 399, truncated to
			// whole pixels.
			Vector2 result = (Pos - (Floor.Camera.DrawBase + new Vector2(400, 300))) * (1 - ParentToken.Depth) + new Vector2(399, 299);

			// Rotation is negated when facing left, pairing with the horizontal flip.
			spriteBatch.Draw(Textures[TextureSuffix], new Vector2((int)result.X, (int)result.Y), null, Color * alpha, direction * Angle, textureOrigin, Scale, flip, depth);
		}

		/// <summary>
		/// Finds the first key whose Time is at or after the cycle time and blends linearly from
		/// the key before it. With keys at 0 and 10 and time 4, the rate is 0.4. DrawOrder switches
		/// to the later key only past halfway.
		/// </summary>
		private void ProcessMotionInDraw()
		{
			if(CurrentMotionQueue == null) return;

			List<MotionKeyFrame> keyframes = MotionDefinitions[CurrentMotionQueue.Value.ID].KeyFrames;
			
			// A single key is applied as it stands; an empty motion leaves the pose unchanged.
			if(keyframes.Count == 1)
			{
				RelativePos = keyframes[0].Pos;
				RelativeAngle = keyframes[0].Angle;
				DrawOrder = keyframes[0].OrderInGroup;
				Scale = keyframes[0].Scale;
				return;
			}

			for(int i = 1; i < keyframes.Count; i++)
			{
				MotionKeyFrame preFrame = keyframes[i - 1];
				MotionKeyFrame curFrame = keyframes[i];

				if(ActualCurrentTime <= curFrame.Time)
				{
					float rate = (float)(ActualCurrentTime - preFrame.Time) / (curFrame.Time - preFrame.Time);

					RelativePos = (curFrame.Pos - preFrame.Pos) * rate + preFrame.Pos;
					RelativeAngle = (curFrame.Angle - preFrame.Angle) * rate + preFrame.Angle;
					DrawOrder = rate > 0.5 ? curFrame.OrderInGroup : preFrame.OrderInGroup;
					Scale = (curFrame.Scale - preFrame.Scale) * rate + preFrame.Scale;
					return;
				}
			}
		}

		/// <summary>
		/// Walks the cumulative frame ends. With frames of 3 and 5 ticks, times 0 to 2 show the
		/// first suffix and times 3 to 7 the second. Time 8 matches no frame and keeps the previous
		/// suffix.
		/// </summary>
		private void ProcessAnimeInDraw()
		{
			if(CurrentAnimeQueue == null) return;

			List<AnimeFrame> frames = AnimeDefinitions[CurrentAnimeQueue.Value.ID].Frames;
			int frameEnd = 0;

			for(int i = 0; i < frames.Count(); i++)
			{
				frameEnd += frames[i].Time;

				if(ActualCurrentTimeAnime < frameEnd)
				{
					TextureSuffix = frames[i].Suffix;
					return;
				}
			}
		}

		/// <summary>
		/// Hands every shape in the enabled subtree to its DrawCollision.
		/// </summary>
		public void ShapeDraw(GraphicsDevice graphicDevice, BasicEffect basicEffect)
		{
			if(!IsEnabled) return;

			foreach(Shape shape in Shapes)
			{
				shape.DrawCollision(graphicDevice, basicEffect);
			}

			foreach(Sprite sprite in Sprites)
			{
				sprite.ShapeDraw(graphicDevice, basicEffect);
			}
		}

		/// <summary>
		/// Orders by DrawOrder only. A null argument throws ArgumentNullException, and an object of
		/// another type throws ArgumentException.
		/// </summary>
		public int CompareTo(object obj)
		{
			if(obj == null)
			{
				throw new ArgumentNullException();
			}

			if(GetType() != obj.GetType())
			{
				throw new ArgumentException();
			}

			return this.DrawOrder.CompareTo((obj as Sprite).DrawOrder);
		}

		/// <summary>
		/// The search ignores IsEnabled, so a sprite inside a disabled subtree can still be enabled
		/// or disabled.
		/// </summary>
		public bool EnableSprite(string spriteID)
		{
			if(this.ID == spriteID)
			{
				this.IsEnabled = true;
				return true;
			}

			foreach(Sprite sprite in Sprites)
			{
				if(sprite.EnableSprite(spriteID)) return true;
			}

			return false;
		}

		public bool DisableSprite(string spriteID)
		{
			if(this.ID == spriteID)
			{
				this.IsEnabled = false;
				return true;
			}

			foreach(Sprite sprite in Sprites)
			{
				if(sprite.DisableSprite(spriteID)) return true;
			}

			return false;
		}

		/// <summary>
		/// Checks this sprite's own shapes before descending and stops at the first ID match.
		/// </summary>
		public bool EnableShape(string shapeID)
		{
			foreach(Shape shape in Shapes)
			{
				if(shape.ID == shapeID)
				{
					shape.Enable();
					return true;
				}
			}

			foreach(Sprite sprite in Sprites)
			{
				if(sprite.EnableShape(shapeID)) return true;
			}

			return false;
		}

		public bool DisableShape(string shapeID)
		{
			foreach(Shape shape in Shapes)
			{
				if(shape.ID == shapeID)
				{
					shape.Disable();
					return true;
				}
			}

			foreach(Sprite sprite in Sprites)
			{
				if(sprite.DisableShape(shapeID)) return true;
			}

			return false;
		}

		public bool SetColor(string spriteID, Color color)
		{
			if(this.ID == spriteID)
			{
				// Setting the tint already shown returns without resetting ColorCounter, so
				// repeating it does not extend the tint.
				if(color == this.Color) return true;

				ColorCounter = 0;
				this.Color = color;
				return true;
			}

			foreach(Sprite sprite in Sprites)
			{
				if(sprite.SetColor(spriteID, color)) return true;
			}

			return false;
		}

		/// <summary>
		/// Returns an empty list for a disabled sprite. Otherwise it returns this sprite's enabled
		/// shapes followed by those of its enabled children, gathered recursively.
		/// </summary>
		public LinkedList<Shape> GetAllShapes()
		{
			LinkedList<Shape> LowerShapes = new LinkedList<Shape>();

			if(!IsEnabled) return LowerShapes;

			foreach(Shape shape in Shapes)
			{
				if(shape.IsEnabled)
				{
					LowerShapes.AddLast(shape);
				}
			}

			foreach(Sprite sprite in Sprites)
			{
				if(sprite.IsEnabled)
				{
					foreach(Shape shape in sprite.GetAllShapes())
					{
						if(shape.IsEnabled)
						{
							LowerShapes.AddLast(shape);
						}
					}
				}
			}

			return LowerShapes;
		}

		public bool IsInsideWindow()
		{
			// A sprite without textures measures its first child instead, so it needs at least one
			// child.
			if(Textures.Count == 0) return Sprites[0].IsInsideWindow();

			// The drawn position, with the parents' offsets and the parallax scaling of SpriteDraw.
			Vector2 center = Floor.Camera.DrawBase + new Vector2(400, 300);
			Vector2 Start = (Pos - center) * (1 - ParentToken.Depth) + center - TextureOrigin;
			Vector2 Size = new Vector2(Textures[0].Width, Textures[0].Height);

			// Overlap test against an 800x600 view starting at the camera's DrawBase. It ignores
			// the sprite's own rotation and flip.
			return Floor.Camera.DrawBase.X < Start.X + Size.X && Floor.Camera.DrawBase.X + 800 > Start.X && Floor.Camera.DrawBase.Y < Start.Y + Size.Y && Floor.Camera.DrawBase.Y + 600 > Start.Y;
		}
	}
}

/*
 * Manages one portrait in an adventure scene: it loads the body and face textures for a name from
 * the content folder and draws the chosen body, face and facing with smooth transitions. Change,
 * ChangeFace and Flip remember the previous state so Draw can cross-fade from it over FadeTime
 * frames. Come and Leave fade the whole portrait in or out while it drifts, and a leave ends with
 * Remove. SlideTo, Shake and SetScaleTarget start motions that Update advances one frame at a time
 * and Draw applies, so Update must run every frame. CompareTo orders characters by DrawOrder.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MissionToDepths.Scene;

namespace MissionToDepths.Adventure
{
    public class Character : IComparable
    {
        private Scene.Scene Scene;

        private string mID = "";
        public string ID {
            get { return mID; }
            private set { mID = value; }
        }

        public bool IsDead { get; private set; }

        private bool CurrentRight;
        private List<Texture2D> Faces = new List<Texture2D>();
        private List<Texture2D> Bodies = new List<Texture2D>();

        /// <summary>
        /// Indices into Bodies and Faces; -1 means no previous image to fade out, or for
        /// CurrentFace no face at all.
        /// </summary>
        private int PrevBody = -1;
        private int CurrentBody = -1;
        private int PrevFace = -1;
        private int CurrentFace = -1;
        /// <summary>
        /// Facing before a Flip, kept while it fades out; null when no flip fade is running.
        /// </summary>
        private bool? PrevRight = null;
        private bool IsLeaving = false;
        private bool IsComing  = false;
        private const float LeaveSpeed = 0.5f;
        /// <summary>
        /// Frames a fade takes; Come and Leave also use it to set their travel distance.
        /// </summary>
        private const int FadeTime = 30;

        /// <summary>
        /// 位置。表示の基準点は画像の中央
        /// </summary>
        private Vector2 Pos = Vector2.Zero;
        /// <summary>
        /// Where sliding, coming or leaving stops; Update snaps Pos to it once it is within one
        /// step.
        /// </summary>
        private Vector2 TargetPos = Vector2.Zero;
        private Vector2 V = Vector2.Zero;

        public int DrawOrder {
            get { return mDrawOrder; }
            private set { mDrawOrder = value; }
        }
        private int mDrawOrder;

        /// <summary>
        /// Frames elapsed in the current fade; Draw divides it by FadeTime to get opacity.
        /// </summary>
        private int Counter;
        private int ShakeTimer;
        private int ShakeSpan;
        private int ShakeLoopNum;
        private ShakeDirection ShakeDirection = ShakeDirection.Horizontal;
        private float ShakeAmp;

        /// <summary>
        /// Frames elapsed toward ScaleTarget; the scale moves linearly from 1 over ScaleTime.
        /// </summary>
        private int ScaleCounter;
        private float ScaleTarget = 1;
        private int ScaleTime = 1;

        /// <summary>
        /// 描画用の中央点
        /// </summary>
        private Vector2 TextureOrigin;


        public Character(
            Scene.Scene scene,
            string id,
            string name,
            int body,
            int face,
            bool right,
            Vector2 pos,
            int drawOrder,
            bool isComing
        ) {
            this.Scene = scene;
            this.ID = id;
            this.CurrentBody = body;
            this.CurrentFace = face;
            this.CurrentRight = right;
            this.Pos = pos;
            this.DrawOrder = drawOrder;

            // Files are sorted ordinally so indices follow file-name order. The Body folder must
            // exist and hold at least one image, because its first entry sets TextureOrigin; the
            // Face folder is optional.
            string[] bodies = Directory.GetFiles("Content/Adventure/Character/" + name + "/Body");
            Array.Sort(bodies, StringComparer.Ordinal);
            for (int i=0; i<bodies.Count(); i++) {
                // Content.Load takes the asset path without extension, so each file name is
                // stripped before loading.
                Bodies.Add(Scene.Content.Load<Texture2D>("Adventure/Character/" + name + "/Body/" + Path.GetFileNameWithoutExtension(bodies[i])));
            }

            if (Directory.Exists("Content/Adventure/Character/" + name + "/Face")) {
                string[] faces = Directory.GetFiles("Content/Adventure/Character/" + name + "/Face");
                Array.Sort(faces, StringComparer.Ordinal);
                for (int i=0; i<faces.Count(); i++) {
                    Faces.Add(Scene.Content.Load<Texture2D>("Adventure/Character/" + name + "/Face/" + Path.GetFileNameWithoutExtension(faces[i])));
                }
            }

            TextureOrigin = new Vector2(Bodies[0].Width/2, Bodies[0].Height/2);

            if (isComing) Come();
        }

        /// <summary>
        /// Both the old body and the old face are kept for fading out, and Counter restarts so the
        /// fade begins at full opacity.
        /// </summary>
        public void Change(int body, int face) {
            Counter = 0;
            PrevBody = CurrentBody;
            PrevFace = CurrentFace;
            PrevRight = null;

            CurrentBody = body;
            CurrentFace = face;
        }

        /// <summary>
        /// Only the face fades; PrevBody -1 keeps the body from being drawn twice.
        /// </summary>
        public void ChangeFace(int face) {
            Counter = 0;
            PrevBody = -1;
            PrevFace = CurrentFace;
            PrevRight = null;

            CurrentFace = face;
        }

        /// <summary>
        /// Stores the old facing so Draw fades out a mirrored copy while the new facing appears.
        /// </summary>
        public void Flip( ) {
            Counter = 0;
            PrevBody = -1;
            PrevFace = -1;
            PrevRight = CurrentRight;   // 現在の値を保存しておく

            CurrentRight = !CurrentRight;
        }

        /// <summary>
        /// If it is already at x, V is left unchanged; otherwise the speed v is signed toward x, so
        /// going from 400 to 300 with v 5 gives V = (-5, 0).
        /// </summary>
        public void SlideTo(int x, float v) {
            if (x == Pos.X) return;
            TargetPos = new Vector2(x, Pos.Y);
            int direction = (TargetPos - Pos).X > 0 ? 1 : -1;
            V = new Vector2(direction * v, 0);
        }

        /// <summary>
        /// Moves away from the side it faces at 0.5 per frame toward a point 0.5 × 30 × 2 = 30
        /// pixels off, while Update fades it out and removes it once Counter passes FadeTime.
        /// </summary>
        public void Leave() {
            Counter = 0;
            IsLeaving = true;
            int direction = !CurrentRight ? 1 : -1;
            V = new Vector2(direction * LeaveSpeed, 0);
            TargetPos = Pos + V * FadeTime * 2;
        }

        /// <summary>
        /// Moves toward the side it faces and fades in from transparent; the constructor calls it
        /// when isComing is set.
        /// </summary>
        public void Come() {
            Counter = 0;
            IsComing = true;
            int direction = CurrentRight ? 1 : -1;
            V = new Vector2(direction * LeaveSpeed, 0);
            TargetPos = Pos + V * FadeTime * 2;
        }

        public void Remove() {
            IsDead = true;
        }

        /// <summary>
        /// 震える
        /// </summary>
        /// <param name="loopNum">震える回数。正の数なら指定回数、-1なら無限</param>
        /// <param name="span">震えるのにかかるフレーム数</param>
        /// <param name="amp">振幅</param>
        public void Shake(int loopNum, int span, float amp, ShakeDirection direction) {
            ShakeLoopNum = loopNum;
            ShakeSpan = span;
            ShakeAmp = amp;
            ShakeDirection = direction;

            ShakeTimer = 0;
        }

        public void ShakeStop() {
            // Keeps the current phase and lets the cycle finish once; with no shake running there
            // is nothing to stop.
            if (ShakeLoopNum == 0) return;
            ShakeTimer %= ShakeSpan;
            ShakeLoopNum = 1;
        }

        /// <summary>
        /// The scale restarts from 1 each time; a target of 1.5 over 10 frames gives 1.2 after 4.
        /// </summary>
        public void SetScaleTarget(float scale, int time) {
            ScaleCounter = 0;
            ScaleTarget = scale;
            ScaleTime = time;
        }

        public void Update() {
            // position
            if (Math.Abs((TargetPos - Pos).X) <= Math.Abs(V.X)) {
                Pos = TargetPos;
                V = Vector2.Zero;
            } else {
                Pos += V;
            }

            // flag
            if (Counter > FadeTime) {
                if (IsComing) IsComing = false;

                if (IsLeaving) {
                    Remove();
                } else {
                    Counter = 0;
                    PrevBody = -1;
                    PrevFace = -1;
                    PrevRight = null;
                    IsComing = false;
                }
            }

            // Counter advances only while a transition is running and stays put otherwise.
            if (PrevBody != -1 || PrevFace != -1 || PrevRight != null || IsLeaving || (IsComing && Counter <= FadeTime)) {
                Counter++;
            }

            // shake
            if (ShakeLoopNum == -1 && ShakeTimer > ShakeSpan) {
                ShakeTimer = 0;
            } else if (ShakeLoopNum > 0 && ShakeTimer > ShakeSpan * ShakeLoopNum) {
                ShakeTimer = 0;
                ShakeLoopNum = 0;
                ShakeAmp = 0;
                ShakeSpan = 0;
            }
            if (ShakeLoopNum != 0) {
                ShakeTimer++;
            }

            // scale
            if (ScaleTarget != 1 && ScaleCounter < ScaleTime) {
                ScaleCounter++;
            }
        }

        public void Draw(SpriteBatch spriteBatch) {
            Vector2 pos = Pos;

            // shake
            if (ShakeLoopNum != 0) {
                // The offset is -amp·sin(2π·timer/span), which equals -amp at timer 5 with span
                // 20; horizontal shakes are mirrored by facing.
                float delta = -ShakeAmp * (float)Math.Sin((2*Math.PI / ShakeSpan) * ShakeTimer);
                if (ShakeDirection == ShakeDirection.Horizontal) {
                    int direction = CurrentRight ? 1 : -1;
                    pos.X += direction * delta;
                } else {
                    pos.Y += delta;
                }
            }

            // scale
            float scale = 1 + (ScaleTarget - 1) * ScaleCounter / ScaleTime;

            // Images are drawn unflipped when facing left and flipped when facing right.
            SpriteEffects effect = !CurrentRight ? SpriteEffects.None : SpriteEffects.FlipHorizontally;

            // Leaving fades from 1 to 0 and coming from 0 to 1 over FadeTime, giving 0.5 at
            // Counter 15; other states draw fully opaque.
            float alpha = IsLeaving ? 1 - Counter/(float)FadeTime : 1;
            if (!IsLeaving) alpha = IsComing ? Counter/(float)FadeTime : 1;

            // 変更後の顔
            if (CurrentFace != -1) {
                spriteBatch.Draw(Faces[CurrentFace], pos, null, Color.White*alpha, 0, TextureOrigin,
                    scale, effect, 0);
            }
            // フェードアウトする顔
            if (PrevFace != -1) {
                spriteBatch.Draw(Faces[PrevFace], pos, null, Color.White*(1 - Counter/(float)FadeTime), 0, TextureOrigin,
                    scale, effect, 0);
            }
            // 変更後の身体
            spriteBatch.Draw(Bodies[CurrentBody], pos, null, Color.White*alpha, 0, TextureOrigin,
                scale, effect, 0);
            // フェードアウトする身体
            if (PrevBody != -1) {
                spriteBatch.Draw(Bodies[PrevBody], pos, null, Color.White*(1 - Counter/(float)FadeTime), 0, TextureOrigin,
                    scale, effect, 0);
            }

            // During a flip the current images are drawn again with the opposite mirroring and
            // fading out, so the old facing dissolves over the new one.
            if (PrevRight != null) {
                // フェードアウトする向き
                effect = CurrentRight ? SpriteEffects.None : SpriteEffects.FlipHorizontally;
                // フェードアウトする顔
                if (CurrentFace != -1) {
                    spriteBatch.Draw(Faces[CurrentFace], pos, null, Color.White*(1 - Counter/(float)FadeTime), 0, TextureOrigin,
                        scale, effect, 0);
                }
                // フェードアウトする身体
                spriteBatch.Draw(Bodies[CurrentBody], pos, null, Color.White*(1 - Counter/(float)FadeTime), 0, TextureOrigin,
                    scale, effect, 0);
            }
        }

        /// <summary>
        /// Lower DrawOrder sorts first; null throws ArgumentNullException and any other type throws
        /// ArgumentException.
        /// </summary>
        public int CompareTo(object obj) {
            if (obj == null) throw new ArgumentNullException();
            if (this.GetType() != obj.GetType()) throw new ArgumentException();
            return DrawOrder - (obj as Character).DrawOrder;
        }

    }
}

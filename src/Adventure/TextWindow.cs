/*
 * A speech window for adventure scenes that pops in by scaling and draws wrapped black text.
 * SetText restarts a 15-frame Count that Update advances and Draw turns into a scale. LoadContent
 * must run before Draw, which indexes the two window textures by Type. Remove only hides the
 * window until the next SetText.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MissionToDepths.Scene;
namespace MissionToDepths.Adventure
{
    public class TextWindow
    {
        /// <summary>
        /// Count stops here, ending the scale animation.
        /// </summary>
        private const int MaxCount = 15;
        private MissionToDepths.Scene.Scene Scene;
        private SpriteFont Font;
        private Texture2D[] Windows = new Texture2D[2];//通常用，強調用
        private Vector2 TextureOrigin;

        private string Text = "";
        private TextWindowPosition Position;
        private TextWindowType Type;
        private int Count;
        private bool IsVisible;
        private bool IsInit = true;
        private int Suffix
        {
            get
            {
                switch (Type)
                {
                    case TextWindowType.Normal: return 0;
                    case TextWindowType.Emphasis: return 1;
                    default: return -1;
                }
            }
        }
        private Vector2 DrawPos
        {
            get
            {
                switch (Position)
                {
                    case TextWindowPosition.Top: return new Vector2(400, 130);
                    case TextWindowPosition.Bottom: return new Vector2(400, 400);
                    default: return Vector2.Zero;
                }
            }
        }


        public TextWindow(MissionToDepths.Scene.Scene scene, TextWindowPosition position)
        {
            Scene = scene;
            Position = position;
        }
        public void LoadContent()
        {
            Font = Scene.Content.Load<SpriteFont>(@"Adventure\AdventureFont");
            Windows[0] = Scene.Content.Load<Texture2D>(@"Adventure\TalkWindow00");
            Windows[1] = Scene.Content.Load<Texture2D>(@"Adventure\TalkWindow01");
            TextureOrigin = new Vector2(Windows[0].Width / 2, Windows[0].Height / 2);

        }
        public void Update()
        {
            if (Count < MaxCount) Count++;
        }
        public void SetText(string text, bool isInit,TextWindowType type)
        {
            Text = text;
            IsInit = isInit;
            Type = type;
            Count = 0;
            IsVisible = true;
        }
        public void Remove()
        {
            IsVisible = false;
        }
        public void Draw(SpriteBatch spriteBatch)
        {
            if (!IsVisible) return;
            Vector2 origin = new Vector2(Windows[Suffix].Width /2 , Windows[Suffix].Height /2 );
            // The top window uses the same texture flipped vertically.
            SpriteEffects se = Position == TextWindowPosition.Top ? SpriteEffects.FlipVertically : SpriteEffects.None;

            float scale = 1.0f;
            // With IsInit the scale grows from 0 to 1 over 15 frames (Count 12 gives 0.8);
            // otherwise from 0.8 to 1, so text shows from the first frame.
            scale = IsInit ? (1.0f * Count) / MaxCount : ((1.0f - 0.8f) * Count) / MaxCount + 0.8f;
            spriteBatch.Draw(Windows[Suffix], DrawPos, null, Color.White, 0.0f, origin, scale, se, 0f);
            if (scale >= 0.8)
            {
                DrawText(spriteBatch);
            }
        }
        private void DrawText(SpriteBatch spriteBatch)
        {
            int CharNum= 12;
            int now = 0;
            for (int i = 0; i < Text.Length;i++)
            {
                // A newline resets the line length.
                if (Text.Substring(i, 1) == "\n")
                {
                    now = 0;
                    continue;
                }
                now++;
                // Breaks before the 13th character of a line, so lines hold 12. The newline is
                // written back into Text, so later draws find it and add none; after the insert, i
                // lands on the moved character, which then counts as 1.
                if (now == CharNum + 1)
                {
                    Text = Text.Substring(0, i) + "\n" + Text.Substring(i,Text.Length-i);
                    now = 0;
                }
            }
            
            // Text offset from the window centre; the top window's text sits 10 px further right.
            Vector2 fixv = Position == TextWindowPosition.Top ? new Vector2(140, 40) : new Vector2(150,40);
            spriteBatch.DrawString(Font, Text, DrawPos - fixv, Color.Black, 0f, new Vector2(0, 0), 1.0f, SpriteEffects.None, 0f);
        }
            
    }
}

/*
 * Settings for an adventure text window: whether it sits at the top or the bottom, and whether its
 * text is plain or bold.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace MissionToDepths.Adventure
{
    /// <summary>
    /// テキストウィンドウの表示位置
    /// </summary>
    public enum TextWindowPosition
    {
        Top,
        Bottom,
    }

    /// <summary>
    /// テキストウィンドウの種類
    /// </summary>
    public enum TextWindowType
    {
        Normal,         // テキストウィンドウ
        Emphasis,       // 太字テキストウィンドウ
    }
}

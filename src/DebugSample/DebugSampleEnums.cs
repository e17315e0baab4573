/*
 * Flag enums for building and placing debug text. AppendNumberOptions values combine, so 3 asks
 * for both a plus sign and comma groups. Alignment gives each edge or center one bit, and each
 * named position is the OR of one horizontal and one vertical bit; TopLeft is 8 | 1 = 9 and Center
 * is 4 | 32 = 36.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;

namespace DebugSample
{
    /// <summary>
    /// 表示文字列組み立てのオプション
    /// </summary>
    [Flags]
    public enum AppendNumberOptions
    {
        None = 0,
        PositiveSign = 1,   // 正の数にプラス記号を付加する
        NumberGroup = 2,    // 数を3桁ごとにカンマで区切る
    }


    /// <summary>
    /// アラインメントを表す列挙型
    /// </summary>
    [Flags]
    public enum Alignment
    {
        None = 0,
        Left = 1 << 0,
        Right = 1 << 1,
        HorizontalCenter = 1 << 2,
        Top = 1 << 3,
        Bottom = 1 << 4,
        VerticalCenter = 1 << 5,
        TopLeft = Top | Left,
        TopRight = Top | Right,
        TopCenter = Top | HorizontalCenter,
        BottomLeft = Bottom | Left,
        BottomRight = Bottom | Right,
        BottomCenter = Bottom | HorizontalCenter,
        CenterLeft = Left | VerticalCenter,
        CenterRight = Right | VerticalCenter,
        Center = HorizontalCenter | VerticalCenter,
    }
}

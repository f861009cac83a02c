/*
 * Declares the edit mode, memo color and memo type enums; each starts at 0 and the rest follow in
 * order.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;

namespace Com.Pelvitia.PC.TouchMemo
{
    public enum EditMode
    {
        TextMode = 0,
        StylusMode
    };

    public enum MemoColor
    {
        Blue = 0,
        Green,
        Pink
    };

    public enum MemoType
    {
        Normal = 0,
        PhotoA,
        PhotoB
    };
}

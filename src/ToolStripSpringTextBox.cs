/*
 * Address box that stretches to the width its ToolStrip has left after the other items not in the
 * overflow.
 */
using System.Drawing;
using System.Windows.Forms;

namespace RenviRia.SharpWebBrowser
{
    /// <summary>
    /// アドレス欄。ToolStripの残りの幅いっぱいに伸びるToolStripTextBox。
    /// </summary>
    public class ToolStripSpringTextBox : ToolStripTextBox
    {
        /// <summary>
        /// ToolStripの表示幅から、ほかの項目(オーバーフローにないもの)とその余白を引いた幅を返す。
        /// 親がないとき、オーバーフローにあるときは元の大きさ。
        /// </summary>
        public override Size GetPreferredSize(Size constrainingSize)
        {
            Size size = base.GetPreferredSize(constrainingSize);
            if (Owner == null || IsOnOverflow)
            {
                return size;
            }
            // Monoでは表示幅ちょうどまで伸ばすとほかの項目に重なるので1ピクセル残す
            int width = Owner.DisplayRectangle.Width - Margin.Horizontal - 1;
            foreach (ToolStripItem item in Owner.Items)
            {
                if (item != this && !item.IsOnOverflow)
                {
                    // Two buttons of 60 and 70 with margins of 4 leave 595 - 64 - 74 = 457.
                    width -= item.Width + item.Margin.Horizontal;
                }
            }
            size.Width = width;
            return size;
        }
    }
}

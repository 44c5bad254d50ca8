// PLACEHOLDER
using System;
using System.Drawing;
using System.Windows.Forms;
namespace EVMEMEX.Proprietary.Taskbar
{
    public class TaskbarNotifier : Form
    {
        public Rectangle TitleRectangle, ContentRectangle;
        public event EventHandler ContentClick;
        public void SetBackgroundBitmap(Bitmap b, Color c) { }
        public void SetCloseBitmap(Bitmap b, Color c, Point p) { }
        public void Show(string title, string content) { }
        public void Show(string title, string content, int a, int b, int c) { }
    }
}

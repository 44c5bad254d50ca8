using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace EVMEMEX.Proprietary.Taskbar
{
    /// <summary>
    /// A small borderless top-most window that slides up at the bottom right of the screen, shows a
    /// title and a content text over its background, stays, slides down and hides. A click on the
    /// content raises ContentClick; a click on the close bitmap hides it at once. The handle is
    /// made in the constructor, so a background worker can reach it through Invoke.
    /// </summary>
    public class TaskbarNotifier : Form
    {
        public Rectangle TitleRectangle { get; set; } = new Rectangle(10, 8, 280, 24);
        public Rectangle ContentRectangle { get; set; } = new Rectangle(10, 36, 280, 76);
        public event EventHandler ContentClick;

        private Bitmap closeBitmap;
        private Color closeTransparency;
        private Point closeLocation;
        private string content = "";
        private int msToShow, msToStay, msToHide;
        private DateTime shown;
        private readonly Timer timer = new Timer { Interval = 15 };

        public TaskbarNotifier()
        {
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.Manual;
            ShowInTaskbar = false;
            TopMost = true;
            Size = new Size(300, 120);
            timer.Tick += Timer_Tick;
            CreateHandle();
        }

        protected override bool ShowWithoutActivation => true;

        /// <summary>
        /// The bitmap becomes the background and gives the window its size; pixels of the given
        /// colour are left out of the window.
        /// </summary>
        public void SetBackgroundBitmap(Bitmap image, Color transparencyColor)
        {
            BackgroundImage = image;
            Size = image.Size;
            TransparencyKey = transparencyColor;
        }

        public void SetCloseBitmap(Bitmap image, Color transparencyColor, Point position)
        {
            closeBitmap = image;
            closeTransparency = transparencyColor;
            closeLocation = position;
        }

        public void Show(string title, string content)
        {
            Show(title, content, 300, 5000, 300);
        }

        public void Show(string title, string content, int msToShow, int msToStay, int msToHide)
        {
            Text = title;
            this.content = content;
            this.msToShow = msToShow;
            this.msToStay = msToStay;
            this.msToHide = msToHide;
            Rectangle area = Screen.PrimaryScreen.WorkingArea;
            Location = new Point(area.Right - Width, area.Bottom);
            shown = DateTime.Now;
            Show();
            Invalidate();
            timer.Start();
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            double t = (DateTime.Now - shown).TotalMilliseconds;
            int bottom = Screen.PrimaryScreen.WorkingArea.Bottom;
            if (t < msToShow)
                Top = bottom - (int)(Height * t / msToShow);
            else if (t < msToShow + msToStay)
                Top = bottom - Height;
            else if (t < msToShow + msToStay + msToHide)
                Top = bottom - Height + (int)(Height * (t - msToShow - msToStay) / msToHide);
            else
                Finish();
        }

        private void Finish()
        {
            timer.Stop();
            Hide();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (BackgroundImage == null)
                e.Graphics.DrawRectangle(SystemPens.ControlDark, 0, 0, Width - 1, Height - 1);
            if (closeBitmap != null)
            {
                ImageAttributes attributes = new ImageAttributes();
                attributes.SetColorKey(closeTransparency, closeTransparency);
                e.Graphics.DrawImage(closeBitmap, new Rectangle(closeLocation, closeBitmap.Size), 0, 0, closeBitmap.Width, closeBitmap.Height, GraphicsUnit.Pixel, attributes);
            }
            using (Font bold = new Font(Font, FontStyle.Bold))
                TextRenderer.DrawText(e.Graphics, Text, bold, TitleRectangle, ForeColor, TextFormatFlags.WordBreak | TextFormatFlags.EndEllipsis);
            TextRenderer.DrawText(e.Graphics, content, Font, ContentRectangle, ForeColor, TextFormatFlags.WordBreak | TextFormatFlags.EndEllipsis);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (closeBitmap != null && new Rectangle(closeLocation, closeBitmap.Size).Contains(e.Location))
                Finish();
            else if (ContentRectangle.Contains(e.Location))
                ContentClick?.Invoke(this, EventArgs.Empty);
        }
    }
}

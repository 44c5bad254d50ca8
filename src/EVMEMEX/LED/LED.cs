/*
 * Draws a round lamp, filled with ColorOn while Active and dim gray otherwise, with a black
 * outline; setting either property invalidates the control, so it repaints with the new state.
 */
using System.Drawing;
using System.Windows.Forms;

namespace EVMEMEX.LED
{
    /// <summary>
    /// A round indicator lamp, lit in ColorOn while Active.
    /// </summary>
    public class LED : Control
    {
        private bool active;
        private Color colorOn = Color.Lime;

        public LED()
        {
            // ResizeRedraw repaints the whole circle when the size changes.
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.UserPaint, true);
            Size = new Size(16, 16);
        }

        public bool Active
        {
            get { return active; }
            set { active = value; Invalidate(); }
        }

        public Color ColorOn
        {
            get { return colorOn; }
            set { colorOn = value; Invalidate(); }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            // The diameter uses the smaller side minus one so the outline's right and bottom edges
            // stay inside the control; the default 16 by 16 gives 15.
            int d = System.Math.Min(Width, Height) - 1;
            e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            using (var brush = new SolidBrush(active ? colorOn : Color.DimGray))
                e.Graphics.FillEllipse(brush, 0, 0, d, d);
            e.Graphics.DrawEllipse(Pens.Black, 0, 0, d, d);
        }
    }
}

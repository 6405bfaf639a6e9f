// Stand-in for the third-party ProgressControls library (circular progress indicator) that the
// GUI's update window uses: only the members the GUI calls, drawn as a ring with its text.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ProgressControls
{
    /// <summary>What the indicator shows in its centre while no percentage is shown.</summary>
    public enum TextDisplayModes { None, Ellipses }

    /// <summary>How the indicator is drawn.</summary>
    public enum ProgressBarStyle { Circle, Continuous }

    /// <summary>A circular progress indicator: a spinning ring, or a percentage once one is known.</summary>
    public class ProgressIndicator : Control
    {
        private readonly Timer _timer = new Timer() { Interval = 100 };
        private int _step;
        private float _percentage;

        public ProgressIndicator()
        {
            DoubleBuffered = true;
            SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            _timer.Tick += (s, e) => { _step = (_step + 1) % 12; Invalidate(); };
        }

        public float Percentage { get { return _percentage; } set { _percentage = Math.Max(0, Math.Min(100, value)); Invalidate(); } }
        public bool ShowText { get; set; }
        public bool ShowPercentage { get; set; }
        public TextDisplayModes TextDisplay { get; set; }

        /// <summary>Starts spinning.</summary>
        public void Start() { _timer.Start(); }

        /// <summary>Stops spinning.</summary>
        public void Stop() { _timer.Stop(); Invalidate(); }

        protected override void OnPaint(PaintEventArgs e)
        {
            Rectangle ring = new Rectangle(4, 4, Width - 9, Height - 9);
            using (Pen back = new Pen(Color.LightGray, 6)) e.Graphics.DrawEllipse(back, ring);
            using (Pen fore = new Pen(Color.RoyalBlue, 6))
                e.Graphics.DrawArc(fore, ring, ShowPercentage ? -90 : _step * 30, ShowPercentage ? _percentage * 3.6f : 60);
            string text = ShowPercentage ? ((int)_percentage) + "%" : (TextDisplay == TextDisplayModes.Ellipses ? new string('.', _step % 4) : string.Empty);
            if (ShowText)
                TextRenderer.DrawText(e.Graphics, text, Font, ClientRectangle, ForeColor, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) _timer.Dispose();
            base.Dispose(disposing);
        }
    }
}

// Stand-in for the Infragistics Windows Forms controls (Infragistics.Win.Misc): the button
// (UltraButton) and the collapsible group box (UltraExpandableGroupBox with its
// UltraExpandableGroupBoxPanel), built on Windows Forms controls.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Infragistics.Win.Misc
{
    /// <summary>Where the group box draws its header.</summary>
    public enum GroupBoxHeaderPosition
    {
        /// <summary>Across the top.</summary>
        Default,
        /// <summary>Down the left edge.</summary>
        Left,
        /// <summary>Down the right edge, inside the border.</summary>
        RightInsideBorder
    }

    /// <summary>Reading direction of a header drawn down a side.</summary>
    public enum GroupBoxVerticalTextOrientation
    {
        /// <summary>Top to bottom.</summary>
        Default,
        /// <summary>Bottom to top.</summary>
        Up,
        /// <summary>Bottom to top.</summary>
        BottomToTop
    }

    /// <summary>The group box's frame.</summary>
    public enum GroupBoxBorderStyle
    {
        Default,
        RectangularSolid
    }

    /// <summary>The look of the expand and collapse marker.</summary>
    public enum GroupBoxExpansionIndicator
    {
        Default,
        OutlookBarCaption
    }

    /// <summary>
    /// A push button. It is a Windows Forms Button, so it can be a form's AcceptButton or
    /// CancelButton, and a click on it sets its form's DialogResult when its own DialogResult is set.
    /// </summary>
    public class UltraButton : Button
    {
    }

    /// <summary>The panel inside an UltraExpandableGroupBox that holds its controls.</summary>
    public class UltraExpandableGroupBoxPanel : Panel
    {
    }

    /// <summary>
    /// A group box with a header that the user clicks to collapse or expand it. Collapsed, it shows
    /// only its header (down the side when the header is on the left or right, across the top
    /// otherwise) and hides its panel; expanded, it takes back ExpandedSize. Each change, by click
    /// or by code, raises ExpandedStateChanged.
    /// </summary>
    public class UltraExpandableGroupBox : Control, ISupportInitialize
    {
        private bool _expanded = true;
        private Size _expandedSize;
        private GroupBoxHeaderPosition _headerPosition = GroupBoxHeaderPosition.Default;
        private GroupBoxVerticalTextOrientation _verticalTextOrientation = GroupBoxVerticalTextOrientation.Default;
        private GroupBoxBorderStyle _borderStyle = GroupBoxBorderStyle.Default;
        private bool _initializing;
        private bool _sizing;

        public UltraExpandableGroupBox()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.UserPaint, true);
            SetStyle(ControlStyles.Selectable, false);
            TabStop = false;
        }

        /// <summary>Raised after the box is collapsed or expanded.</summary>
        public event EventHandler ExpandedStateChanged;

        public bool Expanded
        {
            get { return _expanded; }
            set
            {
                if (_expanded == value)
                    return;
                _expanded = value;
                ShowContents();
                OnExpandedStateChanged(EventArgs.Empty);
                ApplySize();
            }
        }

        /// <summary>The size the box has while expanded; the designer sets it to the box's size.</summary>
        public Size ExpandedSize
        {
            get { return _expandedSize; }
            set
            {
                _expandedSize = value;
                if (_expanded)
                    ApplySize();
            }
        }

        public GroupBoxHeaderPosition HeaderPosition
        {
            get { return _headerPosition; }
            set
            {
                _headerPosition = value;
                Relayout();
            }
        }

        public GroupBoxVerticalTextOrientation VerticalTextOrientation
        {
            get { return _verticalTextOrientation; }
            set
            {
                _verticalTextOrientation = value;
                Invalidate();
            }
        }

        public GroupBoxBorderStyle BorderStyle
        {
            get { return _borderStyle; }
            set
            {
                _borderStyle = value;
                Relayout();
            }
        }

        public GroupBoxExpansionIndicator ExpansionIndicator { get; set; }

        /// <summary>The panel's area: the client area less the header and the frame.</summary>
        public override Rectangle DisplayRectangle
        {
            get
            {
                Rectangle r = ClientRectangle;
                int border = BorderWidth;
                r.Inflate(-border, -border);
                int header = HeaderThickness;
                if (header > 0)
                {
                    switch (EffectiveHeaderSide)
                    {
                        case DockStyle.Left:
                            r.X += header;
                            r.Width -= header;
                            break;
                        case DockStyle.Right:
                            r.Width -= header;
                            break;
                        default:
                            r.Y += header - border;
                            r.Height -= header - border;
                            break;
                    }
                }
                if (r.Width < 0)
                    r.Width = 0;
                if (r.Height < 0)
                    r.Height = 0;
                return r;
            }
        }

        public void BeginInit()
        {
            _initializing = true;
        }

        public void EndInit()
        {
            _initializing = false;
            if (_expandedSize.IsEmpty)
                _expandedSize = Size;
            ShowContents();
            Relayout();
        }

        protected virtual void OnExpandedStateChanged(EventArgs e)
        {
            EventHandler handler = ExpandedStateChanged;
            if (handler != null)
                handler(this, e);
        }

        /// <summary>A box without a caption has no header (only a frame) and cannot be collapsed.</summary>
        private bool HasHeader
        {
            get { return !string.IsNullOrEmpty(Text); }
        }

        private int HeaderThickness
        {
            get { return HasHeader ? Font.Height + 6 : 0; }
        }

        private int BorderWidth
        {
            get { return _borderStyle == GroupBoxBorderStyle.RectangularSolid ? 1 : 3; }
        }

        /// <summary>The side the header is drawn on: Left, Right or Top.</summary>
        private DockStyle EffectiveHeaderSide
        {
            get
            {
                if (_headerPosition == GroupBoxHeaderPosition.Left)
                    return DockStyle.Left;
                if (_headerPosition == GroupBoxHeaderPosition.RightInsideBorder)
                    return DockStyle.Right;
                return DockStyle.Top;
            }
        }

        private Rectangle HeaderRectangle
        {
            get
            {
                Rectangle r = ClientRectangle;
                int header = HeaderThickness;
                switch (EffectiveHeaderSide)
                {
                    case DockStyle.Left:
                        return new Rectangle(r.X, r.Y, Math.Min(header + BorderWidth, r.Width), r.Height);
                    case DockStyle.Right:
                        return new Rectangle(Math.Max(r.Right - header - BorderWidth, 0), r.Y, Math.Min(header + BorderWidth, r.Width), r.Height);
                    default:
                        return new Rectangle(r.X, r.Y, r.Width, Math.Min(header, r.Height));
                }
            }
        }

        private void ShowContents()
        {
            foreach (Control child in Controls)
                child.Visible = _expanded;
        }

        private void Relayout()
        {
            if (!_expanded)
                ApplySize();
            PerformLayout();
            Invalidate();
        }

        /// <summary>
        /// Collapsed: only the header's thickness wide; expanded: ExpandedSize's width. (The box that
        /// collapses is docked to a side, its header down a side while collapsed.)
        /// </summary>
        private void ApplySize()
        {
            if (_initializing || _sizing)
                return;
            _sizing = true;
            try
            {
                if (_expanded)
                {
                    if (_expandedSize.IsEmpty)
                        return;
                    Width = _expandedSize.Width;
                }
                else if (HasHeader)
                {
                    Width = HeaderThickness + 2 * BorderWidth;
                }
            }
            finally
            {
                _sizing = false;
            }
            PerformLayout();
            Invalidate();
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            // While expanded, a size given by the layout (for example the height of a box docked
            // left) is remembered, so expanding after a collapse restores it.
            if (_expanded && !_sizing && !_initializing && Width > 0 && Height > 0)
                _expandedSize = Size;
        }

        protected override void OnControlAdded(ControlEventArgs e)
        {
            base.OnControlAdded(e);
            e.Control.Visible = _expanded;
        }

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            Relayout();
        }

        protected override void OnFontChanged(EventArgs e)
        {
            base.OnFontChanged(e);
            Relayout();
        }

        protected override void OnDockChanged(EventArgs e)
        {
            base.OnDockChanged(e);
            Relayout();
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            Cursor = HasHeader && HeaderRectangle.Contains(e.Location) ? Cursors.Hand : Cursors.Default;
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (e.Button == MouseButtons.Left && HasHeader && HeaderRectangle.Contains(e.Location))
                Expanded = !Expanded;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            Rectangle client = ClientRectangle;
            using (SolidBrush back = new SolidBrush(BackColor))
                g.FillRectangle(back, client);
            if (client.Width < 2 || client.Height < 2)
                return;

            Rectangle frame = new Rectangle(0, 0, client.Width - 1, client.Height - 1);
            if (HasHeader && EffectiveHeaderSide == DockStyle.Top)
            {
                frame.Y = HeaderThickness / 2;
                frame.Height = client.Height - 1 - frame.Y;
            }
            using (Pen pen = new Pen(SystemColors.ControlDark))
                g.DrawRectangle(pen, frame);

            if (!HasHeader)
                return;

            Rectangle header = HeaderRectangle;
            using (SolidBrush headerBack = new SolidBrush(_expanded ? BackColor : SystemColors.ControlLight))
            {
                if (EffectiveHeaderSide == DockStyle.Top)
                {
                    SizeF textSize = g.MeasureString(Text, Font);
                    Rectangle label = new Rectangle(6, 0, (int)textSize.Width + 20, header.Height);
                    g.FillRectangle(headerBack, label);
                    DrawIndicator(g, new Rectangle(label.X + 2, label.Y + (label.Height - 9) / 2, 9, 9));
                    using (SolidBrush text = new SolidBrush(ForeColor))
                        g.DrawString(Text, Font, text, label.X + 14, label.Y + (label.Height - textSize.Height) / 2);
                }
                else
                {
                    Rectangle strip = new Rectangle(header.X + 1, header.Y + 1, Math.Max(header.Width - 2, 0), Math.Max(header.Height - 2, 0));
                    g.FillRectangle(headerBack, strip);
                    DrawIndicator(g, new Rectangle(strip.X + (strip.Width - 9) / 2, strip.Y + 4, 9, 9));
                    DrawVerticalText(g, new Rectangle(strip.X, strip.Y + 16, strip.Width, Math.Max(strip.Height - 16, 0)));
                }
            }
        }

        /// <summary>A small triangle: pointing to where the box will go when the header is clicked.</summary>
        private void DrawIndicator(Graphics g, Rectangle box)
        {
            Point[] points;
            DockStyle side = EffectiveHeaderSide;
            int l = box.Left, t = box.Top, r = box.Right, b = box.Bottom, mx = box.Left + box.Width / 2, my = box.Top + box.Height / 2;
            bool pointsOpen = !_expanded;
            if (side == DockStyle.Top)
                points = pointsOpen ? new[] { new Point(l, t + 2), new Point(r, t + 2), new Point(mx, b - 1) } : new[] { new Point(l, b - 2), new Point(r, b - 2), new Point(mx, t + 1) };
            else if ((side == DockStyle.Left) == pointsOpen)
                points = new[] { new Point(l + 2, t), new Point(l + 2, b), new Point(r - 1, my) };
            else
                points = new[] { new Point(r - 2, t), new Point(r - 2, b), new Point(l + 1, my) };
            using (SolidBrush brush = new SolidBrush(ForeColor))
                g.FillPolygon(brush, points);
        }

        private void DrawVerticalText(Graphics g, Rectangle area)
        {
            if (area.Width <= 0 || area.Height <= 0)
                return;
            bool bottomToTop = _verticalTextOrientation == GroupBoxVerticalTextOrientation.Up || _verticalTextOrientation == GroupBoxVerticalTextOrientation.BottomToTop;
            SizeF textSize = g.MeasureString(Text, Font);
            System.Drawing.Drawing2D.GraphicsState state = g.Save();
            if (bottomToTop)
            {
                g.TranslateTransform(area.X + (area.Width - textSize.Height) / 2, area.Y + textSize.Width + 2);
                g.RotateTransform(-90);
            }
            else
            {
                g.TranslateTransform(area.X + (area.Width + textSize.Height) / 2, area.Y + 2);
                g.RotateTransform(90);
            }
            using (SolidBrush text = new SolidBrush(ForeColor))
                g.DrawString(Text, Font, text, 0, 0);
            g.Restore(state);
        }
    }
}

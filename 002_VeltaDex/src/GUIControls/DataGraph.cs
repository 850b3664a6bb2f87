/*
 * A WinForms user control that plots one or more sample streams ("pens") as dotted line traces on
 * a double-buffered panel, with a checkbox list of pens below it. AddPen allocates a ring buffer
 * of the control's fixed capacity for each pen. UpdatePenData writes samples into that buffer and
 * invalidates the panel. graphPanel_Paint then reads the shared fields (pens, selectedPen,
 * displaySampleCount, startOffset, xGridSampleCount) to draw the grid, the selected pen's scale
 * labels and every visible trace. The combo boxes and buttons only change those view fields and
 * repaint. A double click computes min, max, mean and RMS over a window of samples and writes them
 * into each pen's MISC column.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;


namespace VeltaDex.GUIControls
{
    public partial class DataGraph : UserControl
    {
        /// <summary>
        /// Per-trace state. data is a ring buffer of length capacity: before rollover, samples sit
        /// at 0..indexToUpdate-1 in arrival order; after it, the oldest sample sits at
        /// indexToUpdate.
        /// </summary>
        public class GraphPen
        {
            public string name;
            public double scaleMin, scaleMax;
            public Color color;
            public double[] data;
            /// <summary>
            /// Slot the next sample is written to, kept in 0..capacity-1 by the modulo in
            /// UpdatePenData.
            /// </summary>
            public int indexToUpdate;
            /// <summary>
            /// Set once capacity samples have been stored; no shown code clears it.
            /// </summary>
            public bool rollover;
            public bool visible, autoScale;
            /// <summary>
            /// Running extremes of every sample passed in, including overwritten ones. AddPen
            /// starts them at double.MaxValue and double.MinValue so the first sample replaces
            /// both.
            /// </summary>
            public double minSample, maxSample;
        }
        /// <summary>
        /// Kept parallel to pensListview.Items: item i and pens[i] are the same pen, which the
        /// ItemCheck, paint-label and double-click code rely on.
        /// </summary>
        List<GraphPen> pens;
        int capacity;
        /// <summary>
        /// Index of the pen whose scale labels the y axis; -1 means no labels are drawn.
        /// </summary>
        int selectedPen;
        /// <summary>
        /// Host the control docks into; the parameterless constructors create a new Form for it.
        /// </summary>
        Control parent;

        public GraphPen this[int index]
        {
            get
            {
                // An index at or past the end yields null instead of throwing.
                return index < pens.Count ? (GraphPen)pens[index] : null;
            }
        }

        public DataGraph() : this(200)
        {
        }
        /// <summary>
        /// The created form is sized here but stays hidden until ShowForm is called.
        /// </summary>
        public DataGraph(int capacity) : this(new Form(), capacity)
        {
            parent.Width = 800;
            parent.Height = 640;
        }
        public DataGraph(Control parent) : this(parent, 200)
        {
        }
        public DataGraph(Control parent, int capacity)
        {
            // Must run first so the designer controls exist before handlers are attached and
            // fields are set from them.
            InitializeComponent();

            graphPanel.Paint += new PaintEventHandler(this.graphPanel_Paint);
            pensListview.SelectedIndexChanged += new EventHandler(pensListview_SelectedIndexChanged);

            pens = new List<GraphPen>(6);

            this.capacity = capacity;
            selectedPen = -1;

            this.parent = parent;
            this.Dock = DockStyle.Fill;
            parent.Controls.Add(this);

            capacityTextbox.Text = Convert.ToString(capacity);
            // Setting SelectedIndex from code does not raise SelectionChangeCommitted, so the
            // matching fields are set directly: item 4 is "50", and item 0 ("All") matches
            // displaySampleCount = capacity.
            xGridSampleCount = 50;
            xGridWidthCombobox.SelectedIndex = 4;
            displaySampleCount = capacity;
            displayCombobox.SelectedIndex = 0;
            // Start the view at the oldest sample.
            startOffset = 0;
            rmsLengthCombobox.SelectedIndex = 0;
        }
        public void ShowForm()
        {
            // Both ShowForm overloads do nothing when the host is not a Form.
            Form form = parent as Form;

            if (form != null)
            {
                form.BringToFront();
                form.Show();
            }
        }
        public void ShowForm(string title)
        {
            Form form = parent as Form;

            if (form != null)
            {
                form.Text = title;
                form.Show();
            }
        }
        void pensListview_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            if (pensListview.SelectedIndices.Count > 0)
            {
                // MultiSelect is off, so at most one index is selected.
                selectedPen = pensListview.SelectedIndices[0];
            }
            else
            {
                selectedPen = -1;
            }

            graphPanel.Invalidate(false);
        }

        /// <summary>
        /// Draws in this order: clear, left label gutter, grid, plot frame, selected pen's labels,
        /// then every visible trace. Later steps paint over earlier ones.
        /// </summary>
        void graphPanel_Paint(object sender, PaintEventArgs e)
        {
            int i, x, y;

            Graphics g = e.Graphics;
            Rectangle rect = graphPanel.ClientRectangle;

            g.FillRectangle(SystemBrushes.Window, rect);

            SizeF labelSize = g.MeasureString("MMM.MM", graphPanel.Font);
            // Stored in fields because the double-click handler uses labelWidth and x_unit to map
            // a mouse X back to a sample.
            labelWidth = (int)(labelSize.Width + .5);
            labelHeight = (int)(labelSize.Height + .5);

            g.FillRectangle(SystemBrushes.Control, 0, 0, labelWidth, rect.Height);

            // w is the plot width right of the gutter, and h is the y of the bottom plot edge.
            int w = rect.Width - 1 - labelWidth;
            int h = rect.Height - 1;

            // Pixels per sample. Example: panel width 740 and labelWidth 40 give w = 699; with 200
            // samples shown, x_unit is about 3.5.
            x_unit = (double)w / displaySampleCount;      // Display "DisplaySampleCount" samples
            // Integer division, so the plot is split into ten equal bands. Example: height 447
            // gives bands 44 pixels high.
            float y_unit = rect.Height / 10;

            // draw grid
            Pen pen1 = new Pen(SystemColors.GrayText, 1);
            pen1.DashStyle = DashStyle.Dot;

            // Vertical lines are drawn every xGridSampleCount samples until the right edge is
            // reached. A panel no wider than the labels has no plot area, so none are drawn.
            for (i = 1; x_unit > 0 && labelWidth + i * xGridSampleCount * x_unit + .5 < rect.Width; i++)
            {
                x = (int)(labelWidth + i * xGridSampleCount * x_unit + .5);
                g.DrawLine(pen1, x, 0, x, rect.Height);
            }

            for (i = 1; i < 10; i++)
            {
                // Nine horizontal lines measured up from the bottom edge h.
                g.DrawLine(pen1, labelWidth, h - i * y_unit, rect.Width, h - i * y_unit);
            }

            pen1.Dispose();
            g.DrawRectangle(SystemPens.WindowFrame, labelWidth, 0, w, h);

            // draw labels
            if (selectedPen >= 0)
            {
                // Value step per band. Example: scale 0..100 gives labels 0, 10, 20 … 100.
                double gridval = (pens[selectedPen].scaleMax - pens[selectedPen].scaleMin) / 10;
                double num = pens[selectedPen].scaleMin;
                StringFormat fmt = new StringFormat();
                fmt.Alignment = StringAlignment.Far;
                Rectangle labelrect = new Rectangle(0, rect.Height - labelHeight, labelWidth, labelHeight);
                g.DrawString(num.ToString("##0.##"), graphPanel.Font, SystemBrushes.ControlText, labelrect, fmt);

                int prevY = labelrect.Y;
                for (i = 1; i < 10; i++)
                {
                    num += gridval;
                    // Centers each label on its grid line.
                    labelrect.Y = (int)(rect.Height - labelHeight / 2.0 - i * y_unit + .5);
                    // Skips a label that would overlap the last drawn one, so short panels show
                    // fewer labels.
                    if (prevY - labelrect.Y > labelHeight)
                    {
                        g.DrawString(num.ToString("##0.##"), graphPanel.Font, SystemBrushes.ControlText, labelrect, fmt);
                        prevY = labelrect.Y;
                    }
                }
                // The top label is pinned to y = 0. After ten steps num equals scaleMax.
                labelrect.Y = 0;
                num += gridval;
                if (prevY - labelrect.Y > labelHeight)
                {
                    g.DrawString(num.ToString("##0.##"), graphPanel.Font, SystemBrushes.ControlText, labelrect, fmt);
                }
            }

            // draw data graph
            for (i = 0; i < pens.Count; i++)
            {
                GraphPen pen = (GraphPen)pens[i];

                if (pen.visible)
                {
                    // Pixels per value unit. It falls back to 1 when the bounds are equal, so
                    // there is no division by zero. Example: h = 446 and scale 0..100 give 4.46,
                    // so a sample of 50 lands at y = 223.
                    double y_scale = pens[i].scaleMax != pens[i].scaleMin ? (double)h / (pens[i].scaleMax - pens[i].scaleMin) : 1;

                    Pen p = new Pen(pen.color, 1);
                    Brush b = p.Brush;

                    int posX1, posX2, posY1, posY2;

                    // Before rollover, the logical index equals the physical slot. The loop draws
                    // segments from start up to the last stored sample, so fewer than two samples
                    // draw nothing.
                    if (!pen.rollover)
                    {
                        int start = startOffset;
                        if (start < 0)
                        {
                            start = 0;
                        }

                        for (x = start; x < pen.indexToUpdate - 1; x++)
                        {
                            // Positions are relative to start, so the window's first sample sits
                            // at the left edge of the plot.
                            posX1 = (int)(labelWidth + (x - start) * x_unit + .5);
                            posX2 = (int)(posX1 + x_unit + .5);
                            posY1 = (int)(h - (pen.data[x] - pen.scaleMin) * y_scale + .5);
                            posY2 = (int)(h - (pen.data[x + 1] - pen.scaleMin) * y_scale + .5);
                            // A 3x3 dot marks each sample at both ends of the segment.
                            g.FillRectangle(b, posX1 - 1, posY1 - 1, 3, 3);
                            g.FillRectangle(b, posX2 - 1, posY2 - 1, 3, 3);
                            g.DrawLine(p, posX1, posY1, posX2, posY2);
                        }
                    }
                    else
                    {
                        int start;

                        // After rollover, logical sample n is in slot (indexToUpdate + n) %
                        // capacity. Example: capacity 200, indexToUpdate 30, startOffset 0. Then x
                        // = 0 reads slot 30 (the oldest), x = 169 reads slot 199 and x = 170 wraps
                        // to slot 0.
                        for (x = 0; x < (displaySampleCount - 1); x++)
                        {
                            start = pen.indexToUpdate + startOffset + x;
                            posX1 = (int)(labelWidth + x * x_unit + .5);
                            posX2 = (int)(posX1 + x_unit + .5);
                            posY1 = (int)(h - (pen.data[start % capacity] - pen.scaleMin) * y_scale + .5);
                            posY2 = (int)(h - (pen.data[(start + 1) % capacity] - pen.scaleMin) * y_scale + .5);
                            g.FillRectangle(b, posX1 - 1, posY1 - 1, 3, 3);
                            g.FillRectangle(b, posX2 - 1, posY2 - 1, 3, 3);
                            g.DrawLine(p, posX1, posY1, posX2, posY2);
                        }
                    }

                    b.Dispose();
                    p.Dispose();
                }
            }
        }

        /// <summary>
        /// Equal bounds turn on autoscaling. Returns the new pen's index, which is the same in pens
        /// and in the list view.
        /// </summary>
        public int AddPen(string name, double scaleMin, double scaleMax, Color color)
        {
            // Add pen
            GraphPen newPen = new GraphPen();

            newPen.name = name;
            newPen.scaleMax = scaleMax;
            newPen.scaleMin = scaleMin;
            if (scaleMax == scaleMin)
            {
                newPen.autoScale = true;
            }
            newPen.minSample = double.MaxValue;
            newPen.maxSample = double.MinValue;
            newPen.color = color;
            newPen.data = new double[capacity];
            newPen.indexToUpdate = 0;
            newPen.rollover = false;
            newPen.visible = true;

            // The pen is added before its list item is added and checked, so handlers that index
            // pens by item index find it.
            pens.Add(newPen);

            // Columns are name, color swatch, min, max and MISC. The swatch is the second
            // subitem's background color, which needs UseItemStyleForSubItems off.
            ListViewItem item = pensListview.Items.Add(new ListViewItem(new string[] { name, "", scaleMin.ToString("0.00"), scaleMax.ToString("0.00"), "" }));
            item.UseItemStyleForSubItems = false;
            item.SubItems[1].BackColor = color;
            item.Selected = true;
            item.Checked = true;
            selectedPen = item.Index;

            return selectedPen;
        }
        /// <summary>
        /// Updates only the first pen with this name. An unknown name is ignored.
        /// </summary>
        public void UpdatePenData(string name, double sample)
        {
            int i;
            for (i = 0; i < pens.Count; i++)
            {
                GraphPen pen = (GraphPen)pens[i];

                if (pen.name == name)
                {
                    if (sample > pen.maxSample)
                    {
                        pen.maxSample = sample;
                    }
                    if (sample < pen.minSample)
                    {
                        pen.minSample = sample;
                    }

                    if (pen.autoScale)
                    {
                        // Pads the observed range by 2% on each side. Example: min 10 and max 60
                        // give a scale of 9..61.
                        pen.scaleMax = pen.maxSample + (pen.maxSample - pen.minSample) * .02;
                        pen.scaleMin = pen.minSample - (pen.maxSample - pen.minSample) * .02;

                        // Equal bounds happen while every sample so far is the same value v. The
                        // scale becomes 0..v for positive v, -1..1 for zero and v..0 for negative
                        // v.
                        if(pen.scaleMin == pen.scaleMax)
                        {
                            if (pen.scaleMax > 0)
                            {
                                pen.scaleMin = 0;
                            }
                            else if (pen.scaleMax == 0)
                            {
                                pen.scaleMax = 1;
                                pen.scaleMin = -1;
                            }
                            else
                            {
                                pen.scaleMax = 0;
                            }
                        }
                    }
                    else
                    {
                        // With fixed bounds the stored sample is clamped, so the trace stays
                        // inside the plot.
                        if (sample > pen.scaleMax)
                        {
                            sample = pen.scaleMax;
                        }
                        else if (sample < pen.scaleMin)
                        {
                            sample = pen.scaleMin;
                        }
                    }

                    // Example with capacity 200: the 200th sample goes to slot 199, the index
                    // reaches 200 and sets rollover, then wraps to 0.
                    pen.data[pen.indexToUpdate] = sample;
                    pen.indexToUpdate++;
                    if (!pen.rollover && pen.indexToUpdate == capacity)
                    {
                        pen.rollover = true;
                    }
                    pen.indexToUpdate = pen.indexToUpdate % capacity;

                    // Only queues a repaint; drawing happens on the next paint.
                    graphPanel.Invalidate(false);

                    break;
                }
            }
        }
        /// <summary>
        /// Same logic as the name overload. An out-of-range index is ignored.
        /// </summary>
        public void UpdatePenData(int penIndex, double sample)
        {
            if (penIndex < pens.Count && penIndex >= 0)
            {
                GraphPen pen = (GraphPen)pens[penIndex];

                if (sample > pen.maxSample)
                {
                    pen.maxSample = sample;
                }
                if (sample < pen.minSample)
                {
                    pen.minSample = sample;
                }

                if (pen.autoScale)
                {
                    pen.scaleMax = pen.maxSample + (pen.maxSample - pen.minSample) * .02;
                    pen.scaleMin = pen.minSample - (pen.maxSample - pen.minSample) * .02;

                    if (pen.scaleMin == pen.scaleMax)
                    {
                        if (pen.scaleMax > 0)
                        {
                            pen.scaleMin = 0;
                        }
                        else if (pen.scaleMax == 0)
                        {
                            pen.scaleMax = 1;
                            pen.scaleMin = -1;
                        }
                        else
                        {
                            pen.scaleMax = 0;
                        }
                    }
                }
                else
                {
                    if (sample > pen.scaleMax)
                    {
                        sample = pen.scaleMax;
                    }
                    else if (sample < pen.scaleMin)
                    {
                        sample = pen.scaleMin;
                    }
                }

                pen.data[pen.indexToUpdate] = sample;
                pen.indexToUpdate++;
                if (!pen.rollover && pen.indexToUpdate == capacity)
                {
                    pen.rollover = true;
                }
                pen.indexToUpdate = pen.indexToUpdate % capacity;

                graphPanel.Invalidate(false);
            }
        }

        void listview_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            // ItemCheck fires before the state changes, so CurrentValue is the old state and
            // visible becomes the new one.
            pens[e.Index].visible = !(e.CurrentValue == CheckState.Checked);
            graphPanel.Invalidate(false);
        }

        object externalObject;
        public object Index
        {
            get
            {
                return externalObject;
            }
            set
            {
                externalObject = value;
            }
        }

        /// <summary>
        /// xGridSampleCount is the number of samples between vertical grid lines;
        /// displaySampleCount is the number of samples across the plot width.
        /// </summary>
        int xGridSampleCount;
        int displaySampleCount;

        private void displayCombobox_SelectionChangeCommitted(object sender, EventArgs e)
        {
            // Example with capacity 200: All, Half, Quarter and One Tenth show 200, 100, 50 and 20
            // samples.
            switch (displayCombobox.SelectedIndex)
            {
                case 0:
                    displaySampleCount = capacity;
                    break;
                case 1:
                    displaySampleCount = capacity / 2;
                    break;
                case 2:
                    displaySampleCount = capacity / 4;
                    break;
                case 3:
                    displaySampleCount = capacity / 10;
                    break;
            }

            // Jumps to the newest window. Example: showing 100 of 200 gives startOffset 100.
            startOffset = capacity - displaySampleCount;
            graphPanel.Invalidate(true);
        }

        /// <summary>
        /// Logical index, counted from the oldest sample, of the first sample shown. The buttons
        /// keep it within 0..capacity - displaySampleCount.
        /// </summary>
        int startOffset;
        private void xGridWidthCombobox_SelectionChangeCommitted(object sender, EventArgs e)
        {
            // The item text is numeric, so it parses directly.
            xGridSampleCount = Convert.ToInt32(xGridWidthCombobox.Items[xGridWidthCombobox.SelectedIndex]);
            graphPanel.Invalidate(true);
        }

        private void leftButton_Click(object sender, EventArgs e)
        {
            // Pages by three quarters of the window, leaving a quarter overlap. Example: 100 shown
            // gives a step of 75.
            startOffset -= (displaySampleCount * 3) / 4;
            if (startOffset < 0)
            {
                startOffset = 0;
            }
            graphPanel.Invalidate(true);
        }

        private void rightButton_Click(object sender, EventArgs e)
        {
            startOffset += (displaySampleCount * 3) / 4;
            // Stops the window from running past the newest sample.
            if(startOffset + displaySampleCount > capacity)
            {
                startOffset = capacity - displaySampleCount;
            }
            graphPanel.Invalidate(true);
        }

        private void goStartButton_Click(object sender, EventArgs e)
        {
            startOffset = 0;
            graphPanel.Invalidate(true);
        }

        private void goEndButton_Click(object sender, EventArgs e)
        {
            startOffset = capacity - displaySampleCount;
            graphPanel.Invalidate(true);
        }

        int labelWidth, labelHeight;
        double x_unit;
        
        // Double buffer panel class
        public class DoubleBufferPanel : Panel
        {
            public DoubleBufferPanel()
            {
                // Paints into an off-screen buffer, so redraws on every sample do not flicker.
                this.DoubleBuffered = true;
            }

            /// <summary>
            /// Left empty because graphPanel_Paint fills the whole client area itself.
            /// </summary>
            protected override void OnPaintBackground(PaintEventArgs e)
            {
            }

            protected override void OnResize(EventArgs eventargs)
            {
                // Repaints on resize, since the grid spacing, scale and x_unit all depend on the
                // panel size.
                Invalidate(false);
            }
        }

        private void graphPanel_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            try
            {
                // Text that is not numeric throws here, and the catch below shows it as a warning.
                int rmsLength = Convert.ToInt32(rmsLengthCombobox.Text);
                if (rmsLength > capacity)
                {
                    throw new Exception("RMS Length greater than capacity size!");
                }
                // Maps the click to a logical sample. Example: labelWidth 40, x_unit 3.5, click at
                // X = 180 gives sample 40 + startOffset.
                int x = (int)((e.X - labelWidth) / x_unit) + startOffset;
                for (int penIndex = 0; penIndex < pens.Count; penIndex++)
                {
                    int index;
                    // Before rollover sample x sits at index x; after it, the oldest sample sits
                    // at indexToUpdate, as in the drawing code.
                    int first = pens[penIndex].rollover ? pens[penIndex].indexToUpdate : 0;
                    double min = double.MaxValue;
                    double max = double.MinValue;
                    double mean, rms;
                    double tmpSum = 0.0;

                    for (int i = 0; i < rmsLength; i++)
                    {
                        // The window wraps modulo capacity, so it can run past the newest sample
                        // into the oldest.
                        index = first + x + i;
                        index %= capacity;

                        tmpSum += pens[penIndex].data[index];
                        if (min > pens[penIndex].data[index])
                            min = pens[penIndex].data[index];
                        if (max < pens[penIndex].data[index])
                            max = pens[penIndex].data[index];
                    }
                    mean = tmpSum / rmsLength;
                    tmpSum = 0;
                    for (int i = 0; i < rmsLength; i++)
                    {
                        index = first + x + i;
                        index %= capacity;

                        tmpSum += (pens[penIndex].data[index] - mean) * (pens[penIndex].data[index] - mean);
                    }
                    // RMS about the mean: the square root of the average squared deviation.
                    // Example: samples 1 and 3 give mean 2 and RMS 1.
                    rms = Math.Sqrt(tmpSum / rmsLength);
                    // Writes the window range and statistics into the pen's MISC column, subitem
                    // 4.
                    pensListview.Items[penIndex].SubItems[4].Text = String.Format("{0}-{1}, Min: {2:0.000}, Max: {3:0.000}, Mean: {4:0.000}, RMS: {5:0.000}", x, x + rmsLength - 1, min, max, mean, rms);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Warning");
            }
        }
    }
}

using System;
using System.Windows;
using System.Windows.Controls;

namespace VelreTix.Controls
{
    public class AlignableWrapPanel : Panel
    {
        /// <summary>
        ///   Identifies the HorizontalContentAlignment dependency property.
        /// </summary>
        public static readonly DependencyProperty HorizontalContentAlignmentProperty =
            DependencyProperty.Register("HorizontalContentAlignment", typeof (HorizontalAlignment), typeof (AlignableWrapPanel),
                                        new FrameworkPropertyMetadata(HorizontalAlignment.Left, FrameworkPropertyMetadataOptions.AffectsArrange));

        /// <summary>
        /// The L-R alignment of the content.
        /// </summary>
        public HorizontalAlignment HorizontalContentAlignment
        {
            get { return (HorizontalAlignment)GetValue(HorizontalContentAlignmentProperty); }
            set { SetValue(HorizontalContentAlignmentProperty, value); }
        }

        /// <summary>
        /// Each child is measured with the full constraint. A child that does not fit starts a new
        /// line, and a child wider than the constraint takes a line of its own. Example: width 100
        /// and children 60, 60, 150 give lines [60], [60], [150], so the size is 150 by the summed
        /// heights.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            Size curLineSize = new Size();
            Size panelSize = new Size();
            UIElementCollection children = InternalChildren;

            for (int i = 0; i < children.Count; i++)
            {
                UIElement child = children[i];

                child.Measure(constraint);

                Size sz = child.DesiredSize;

                // The preceding line is closed even when it is empty, for example when the first
                // child is already too wide; it then adds 0 height.
                if (curLineSize.Width + sz.Width > constraint.Width) //need to switch to another line
                {
                    panelSize.Width = Math.Max(curLineSize.Width, panelSize.Width);
                    panelSize.Height += curLineSize.Height;
                    curLineSize = sz;

                    // curLineSize is reset so the next child starts on a fresh line after the
                    // oversized one.
                    if (sz.Width > constraint.Width) // if the element is wider then the constraint - give it a separate line                    
                    {
                        panelSize.Width = Math.Max(sz.Width, panelSize.Width);
                        panelSize.Height += sz.Height;
                        curLineSize = new Size();
                    }
                }
                else //continue to accumulate a line
                {
                    curLineSize.Width += sz.Width;
                    curLineSize.Height = Math.Max(sz.Height, curLineSize.Height);
                }
            }

            // the last line size, if any should be added
            panelSize.Width = Math.Max(curLineSize.Width, panelSize.Width);
            panelSize.Height += curLineSize.Height;
            return panelSize;

             
        }
 
        /// <summary>
        /// This must follow the same line-breaking rules as MeasureOverride, or the arranged lines
        /// will not match the measured height.
        /// </summary>
        protected override Size ArrangeOverride(Size arrangeBounds)
        { 
            int firstInLine = 0;
            Size curLineSize = new Size();
            double accumulatedHeight = 0; 
            UIElementCollection children = InternalChildren; 
            for (int i = 0; i < children.Count; i++) 
            { 
                Size sz = children[i].DesiredSize; 
                if (curLineSize.Width + sz.Width > arrangeBounds.Width) //need to switch to another line 
                { 
                    ArrangeLine(accumulatedHeight, curLineSize, arrangeBounds.Width, firstInLine, i); 
 
                    accumulatedHeight += curLineSize.Height; 
                    curLineSize = sz; 
 
                    if (sz.Width > arrangeBounds.Width) //if it is the only element on the line then align and arrange it 
                    { 
                        // The oversized child is arranged alone, so the next line starts with the
                        // child after it, which the loop's own i++ then accumulates.
                        ArrangeLine(accumulatedHeight, sz, arrangeBounds.Width, i, i + 1); 
                        accumulatedHeight += sz.Height; 
                        curLineSize = new Size(); 
                        firstInLine = i + 1;
                        continue;
                    } 
                    firstInLine = i; 
                }
                else //continue to accumulate a line
                {
                    curLineSize.Width += sz.Width;
                    curLineSize.Height = Math.Max(sz.Height, curLineSize.Height);
                }
            }

            // If the last child was oversized, firstInLine equals Count and nothing is left to
            // arrange.
            if (firstInLine < children.Count) //arrange the leftover line
                ArrangeLine(accumulatedHeight, curLineSize, arrangeBounds.Width, firstInLine, children.Count);
            return arrangeBounds;
        }

        /// <summary>
        /// The offset comes from the unused width. Example: bounds 100, line 60, centered gives
        /// startX 20; right-aligned gives 40. A line wider than the bounds gets a negative offset.
        /// Every child is stretched to the full line height.
        /// </summary>
        private void ArrangeLine(double y, Size lineSize, double boundsWidth, int start, int end)
        {
            double startX = 0;

            if (HorizontalContentAlignment == HorizontalAlignment.Center)
            {
                startX = (boundsWidth - lineSize.Width) / 2;
            }
            else if (HorizontalContentAlignment == HorizontalAlignment.Right)
            {
                startX = boundsWidth - lineSize.Width;
            }

            UIElementCollection children = InternalChildren;

            for (int i = start; i < end; i++)
            {
                UIElement child = children[i];
                child.Arrange(new Rect(startX, y, child.DesiredSize.Width, lineSize.Height));
                startX += child.DesiredSize.Width;
            }
        }
    }
}

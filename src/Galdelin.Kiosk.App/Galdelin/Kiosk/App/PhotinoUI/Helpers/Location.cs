/*
 * Extension methods on a Photino monitor that compute the top-left point for a window of a given
 * size inside the monitor's work area. The window is placed flush to one edge and centred along
 * it, or centred on both axes. Offsets are added to the work area's X and Y, so a monitor whose
 * work area does not start at the origin still gets points on that monitor. A negative gap from an
 * element larger than the work area is clamped to zero, so the window starts at the work-area edge
 * rather than before it.
 */
using System.Drawing;
using Monitor = Photino.NET.Monitor;

namespace Galdelin.Kiosk.App.PhotinoUI.Helpers
{
    public static class Location
    {
        public static Point DockToLeft(this Monitor monitor, int widthElement, int heightElement)
        {
            var workArea = monitor.WorkArea;
            int topAndBottomSize = (workArea.Height - heightElement) / 2;
            if (topAndBottomSize < 0) topAndBottomSize = 0;
            return new Point(workArea.X, workArea.Y + topAndBottomSize);
        }

        public static Point DockToRight(this Monitor monitor, int widthElement, int heightElement)
        {
            var workArea = monitor.WorkArea;
            int leftAndRightSize = workArea.Width - widthElement;
            // For a 1920x1040 work area at (0,0) and an 800x600 element, the horizontal gap is
            // 1120 and the vertical gap is (1040-600)/2 = 220, giving (1120, 220); integer
            // division drops any odd pixel.
            int topAndBottomSize = (workArea.Height - heightElement) / 2;
            if (leftAndRightSize < 0) leftAndRightSize = 0;
            if (topAndBottomSize < 0) topAndBottomSize = 0;
            return new Point(workArea.X + leftAndRightSize, workArea.Y + topAndBottomSize);
        }

        public static Point DockToTop(this Monitor monitor, int widthElement, int heightElement)
        {
            var workArea = monitor.WorkArea;
            int leftAndRightSize = (workArea.Width - widthElement) / 2;
            if (leftAndRightSize < 0) leftAndRightSize = 0;
            return new Point(workArea.X + leftAndRightSize, workArea.Y);
        }

        public static Point DockToBottom(this Monitor monitor, int widthElement, int heightElement)
        {
            var workArea = monitor.WorkArea;
            int leftAndRightSize = (workArea.Width - widthElement) / 2;
            int topAndBottomSize = workArea.Height - heightElement;
            if (leftAndRightSize < 0) leftAndRightSize = 0;
            if (topAndBottomSize < 0) topAndBottomSize = 0;
            return new Point(workArea.X + leftAndRightSize, workArea.Y + topAndBottomSize);
        }

        public static Point Center(this Monitor monitor, int widthElement, int heightElement)
        {
            var workArea = monitor.WorkArea;
            int leftAndRightSize = (workArea.Width - widthElement) / 2;
            int topAndBottomSize = (workArea.Height - heightElement) / 2;
            if (leftAndRightSize < 0) leftAndRightSize = 0;
            if (topAndBottomSize < 0) topAndBottomSize = 0;
            return new Point(workArea.X + leftAndRightSize, workArea.Y + topAndBottomSize);
        }
    }
}

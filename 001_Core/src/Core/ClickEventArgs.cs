/*
 * Carries the data for a tap: the layout id, the control id and the tap point, each set once in
 * the constructor.
 */
using System;

namespace Core
{
    public class ClickEventArgs :EventArgs
    {
        public string IdLayout { get; private set; }
        public string IdControl { get; private set; }
        public Point TapCoordinate { get; private set; }

        public ClickEventArgs(string idLayout, string idControl, Point tapCoordinate)
	     {
            IdLayout = idLayout;
            IdControl = idControl;
            TapCoordinate = tapCoordinate;
         }

    }
}

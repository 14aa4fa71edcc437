/*
 * Extends the shared control properties with an integer width and height and a horizontal and
 * vertical alignment.
 */
using Newtonsoft.Json;

namespace Core
{
    public class BaseControl:ControlProperties
    {
        public int Width { get; set; }
        public int Height { get; set; }
		public HorizonalAlignments HorizontalAlignments { get; set; }
		public VerticalAlignments VerticalAlignments { get; set; }
	}
}

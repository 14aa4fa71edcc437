/*
 * Holds the gauge settings shared by gauge controls: a value scale from StartValue to EndValue
 * with an interval, optional intermediate values, a range color and a unit text. It also carries
 * optional header and tick styling. The backing fields start at a scale of 0 to 100 with interval
 * 10, a white range color, hidden value text and the unit "daN". The constructor marks the
 * instance as a gauge.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Core
{
    public class BaseGaugeControl:BaseControl
    {
        
        public enum GaugeColor
        {
            Aqua, Black, Blue, Fuchsia, Gray, Green, Lime, Maroon, Navy, Olive, Orange, Purple, Pink, Red, Silver, Teal, White, Yellow
        }

		private double _startValue = 0;
		private double _endValue=100;
		private bool _visibilityValue = false;
		private IList<double> _intermediateValues = new List<double>();
		private double _interval=10;
		/// <summary>
		/// The default range color is white, with all three channels at 255; because ColorRGB is a
		/// struct, the getter returns a copy.
		/// </summary>
		private ColorRGB _colorRange=new ColorRGB{r=255,g=255,b=255};
		private string _um="daN";

        public BaseGaugeControl()
        {
            // Sets the inherited TypeControl, so code that switches on TypeControl treats this
            // object as a gauge.
            TypeControl = TypeControl.Gauge;
        }
		public double StartValue { get { return _startValue; } set { _startValue = value; } }
		public double EndValue { get { return _endValue; } set { _endValue = value; } }
		/// <summary>
		/// Starts as an empty list rather than null, but the setter accepts any list, including
		/// null.
		/// </summary>
		public IList<double> IntermediateValues { get { return _intermediateValues; } set { _intermediateValues = value; } }
		public double Interval { get { return _interval; } set { _interval = value; } }
		public ColorRGB ColorRange { get { return _colorRange; } set { _colorRange = value; } }

		public bool VisibilityValue { get { return _visibilityValue; } set { _visibilityValue = value; } }

		/// <summary>
		/// These nullable styling values are left out of the JSON while null, so a serialized gauge
		/// includes each key only after it has been given a value.
		/// </summary>
		[JsonProperty("HeaderTextSize",NullValueHandling=NullValueHandling.Ignore)]
		public double? HeaderTextSize { get; set; }

		[JsonProperty("HeaderColor",NullValueHandling=NullValueHandling.Ignore)]
		public GaugeColor? HeaderColor { get; set; }

		[JsonProperty("TickColor",NullValueHandling=NullValueHandling.Ignore)]
		public GaugeColor? TickColor { get; set; }

		[JsonProperty("TickLabelColor",NullValueHandling=NullValueHandling.Ignore)]
		public GaugeColor? TickLabelColor { get; set; }

		public string UnitOfMeasurement { get { return _um; } set { _um = value; } }

    }
}

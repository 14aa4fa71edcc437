/*
 * Holds the properties every control shares: the layout and control ids, an image repository id,
 * optional colors, visibility, typed values, font size, position, raw image bytes and the control
 * kind. Nullable members that carry JsonProperty attributes are omitted from the JSON while null.
 */
using Newtonsoft.Json;

namespace Core
{
	public class ControlProperties
	{
		public string IdLayout { get; set; }
		public string IdControl { get; set; }
		public string IDImageLocalRepository { get; set; }

		/// <summary>
		/// Visible starts as true. When the JSON has no Visible key, deserializing leaves it true,
		/// and a null Visible is left out of the output.
		/// </summary>
		private bool? _visible = true;

		[JsonProperty("BackgroundColor", NullValueHandling = NullValueHandling.Ignore)]
		public ColorRGB? BackgroundColor { get; set; }

		[JsonProperty("TextColor", NullValueHandling = NullValueHandling.Ignore)]
		public ColorRGB? TextColor { get; set; }

		[JsonProperty("Visible", NullValueHandling = NullValueHandling.Ignore)]
		public bool? Visible {
			get {
				return _visible;
			} set {
				_visible = value;
			} }

		[JsonProperty("IntValue",NullValueHandling=NullValueHandling.Ignore)]
		public int? IntValue{get;set;}

		[JsonProperty("DoubleValue",NullValueHandling=NullValueHandling.Ignore)]
		public double? DoubleValue { get; set; }
		
		[JsonProperty("StringValue",NullValueHandling=NullValueHandling.Ignore)]
		public string StringValue{get;set;}

		[JsonProperty("FontSize",NullValueHandling=NullValueHandling.Ignore)]
		public double?FontSize { get; set; }
		
		[JsonProperty("Position",NullValueHandling=NullValueHandling.Ignore)]
		public Point Position{get;set;}

        public byte[] Image { get; set; }

		public TypeControl TypeControl { get; set; }
   
	}
}

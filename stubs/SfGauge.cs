// Stand-in for Syncfusion.SfGauge.XForms (not served here), a circular gauge view: it keeps its
// headers, scales and pointers; the bindable values follow their bindings; it draws nothing.
using System.Collections.Generic;
using Xamarin.Forms;

namespace Syncfusion.SfGauge.XForms
{
	public enum PointerType { Needle, Bar, Range, Marker }

	public class SfCircularGauge : View
	{
		public ElementCollection<Header> Headers { get; }
		public ElementCollection<Scale> Scales { get; }

		public SfCircularGauge()
		{
			Headers = new ElementCollection<Header>(this);
			Scales = new ElementCollection<Scale>(this);
		}
	}

	public class Header : Element
	{
		public static readonly BindableProperty TextProperty = BindableProperty.Create("Text", typeof(string), typeof(Header));

		public string Text { get { return (string)GetValue(TextProperty); } set { SetValue(TextProperty, value); } }
		public double TextSize { get; set; }
		public Point Position { get; set; }
		public Color ForegroundColor { get; set; }
	}

	public class TickSettings
	{
		public double Length { get; set; }
		public Color Color { get; set; }
		public double Thickness { get; set; }
		public double Offset { get; set; }
	}

	public class Scale : Element
	{
		public static readonly BindableProperty StartValueProperty = BindableProperty.Create("StartValue", typeof(double), typeof(Scale), 0d);
		public static readonly BindableProperty EndValueProperty = BindableProperty.Create("EndValue", typeof(double), typeof(Scale), 100d);
		public static readonly BindableProperty IntervalProperty = BindableProperty.Create("Interval", typeof(double), typeof(Scale), 10d);

		public double StartValue { get { return (double)GetValue(StartValueProperty); } set { SetValue(StartValueProperty, value); } }
		public double EndValue { get { return (double)GetValue(EndValueProperty); } set { SetValue(EndValueProperty, value); } }
		public double Interval { get { return (double)GetValue(IntervalProperty); } set { SetValue(IntervalProperty, value); } }
		public double StartAngle { get; set; }
		public double SweepAngle { get; set; }
		public double RadiusFactor { get; set; }
		public double MinorTicksPerInterval { get; set; }
		public double LabelFontSize { get; set; }
		public Color LabelColor { get; set; }
		public double LabelOffset { get; set; }
		public double RimThickness { get; set; }
		public Color RimColor { get; set; }
		public double ScaleStartOffset { get; set; }
		public double ScaleEndOffset { get; set; }
		public bool ShowRim { get; set; } = true;
		public bool ShowTicks { get; set; } = true;
		public bool ShowLabels { get; set; } = true;
		public TickSettings MinorTickSettings { get; set; }
		public TickSettings MajorTickSettings { get; set; }
		public IList<Pointer> Pointers { get; } = new List<Pointer>();
	}

	public class Pointer : BindableObject
	{
		public static readonly BindableProperty ValueProperty = BindableProperty.Create("Value", typeof(double), typeof(Pointer), 0d);

		public double Value { get { return (double)GetValue(ValueProperty); } set { SetValue(ValueProperty, value); } }
		public Color Color { get; set; }
		public double Thickness { get; set; }
	}

	public class NeedlePointer : Pointer
	{
		public PointerType Type { get; set; }
		public Color KnobColor { get; set; }
		public double KnobRadius { get; set; }
		public double LengthFactor { get; set; }
	}

	public class RangePointer : Pointer
	{
		public double Offset { get; set; }
	}
}

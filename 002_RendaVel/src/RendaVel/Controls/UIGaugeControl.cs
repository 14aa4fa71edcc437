/*
 * Shows a numeric reading as a circular dial. The dial is built from a GaugeControl description
 * and redrawn whenever a new integer value arrives. The constructor calls setValueControl once in
 * first-time mode, and that call builds the gauge through createCircularGauge. createCircularGauge
 * creates gaugeVM, and every scale, pointer and header binds to it. Later updates flow from
 * UpdateValue to the GaugeValue setter, then to setValueControl and setScaleControl. Those calls
 * only write gaugeVM properties, and the bindings redraw the gauge. UIGaugeControls builds one
 * dial per GaugeControl in list order.
 */
using System;
using Xamarin.Forms;
using System.Collections.ObjectModel;
using Core;
using Client;
using System.Collections.Generic;
using Syncfusion.SfGauge.XForms;
using RendaVel.Layouts;
using System.Linq;
using RendaVel.Interface;
using RendaVel.ViewModels;
using Point = Xamarin.Forms.Point;

namespace RendaVel.Controls
{
	public class UIGaugeControl: UIBaseControl
	{
		/// <summary>
		/// Holds the last value pushed to the dial. Setting it to the value it already holds does
		/// nothing.
		/// </summary>
		int? gaugeValue = 0;

		/// <summary>
		/// Stays null until the first-time pass of setValueControl has built the gauge. UpdateValue
		/// checks it before pushing a value.
		/// </summary>
		SfCircularGauge circularGauge{ get; set;}
		/// <summary>
		/// Created inside createCircularGauge. The scale end, start and interval, the header text
		/// and both pointer values are all bound to it, so updates only need to change its
		/// properties.
		/// </summary>
		GaugeViewModel gaugeVM;
		ControlsLayout layout;
		/// <summary>
		/// Null until UpdateValue supplies a control. While it is null, the setter only stores the
		/// value, which is what happens during the first-time pass.
		/// </summary>
		GaugeControl controlToUpdate;

		public int? GaugeValue {
			get { return gaugeValue; }
			set {
				if (gaugeValue != value) {
					gaugeValue = value;
					if (controlToUpdate == null)
						return;
					// Writes the value back into the description so setScaleControl can read it as
					// IntValue when it recomputes the scale end.
					controlToUpdate.IntValue = value;
					setValueControl (controlToUpdate);
				}
			}
		}

		/// <summary>
		/// Returns min when val is below min, max when val is above max, and -1 when val lies
		/// inside the range. For example, findMax(100, 0, 70) returns 70 and findMax(50, 0, 70)
		/// returns -1.
		/// </summary>
		private double findMax (double val, double min, double max){
			double ret = -1.0;
			if (val.CompareTo (min) < 0) {
				ret = min;
			} else if (val.CompareTo (max) > 0) {
				ret = max;
			}
			return ret;
		}

		private double findMin (double val, double min, double max){
			double ret = 0.0;
			if (val > min && val < max) {
				ret = val;
			}
			return ret;
		}


		/// <summary>
		/// On the first call, this method normalizes the step list, builds the gauge and places it.
		/// On every call, it pushes IntValue to gaugeVM and recomputes the scale.
		/// </summary>
		private void setValueControl(GaugeControl gaugeControl, bool firstTime = false){
			if (firstTime) {
				if (gaugeControl.IntermediateValues == null) {
					gaugeControl.IntermediateValues = new List<double>();
				}

				// Puts StartValue in front of the list and appends EndValue, so the list reads as
				// ordered steps from start to end. Each first-time call inserts them again into
				// the same GaugeControl list.
				gaugeControl.IntermediateValues.Insert(0, gaugeControl.StartValue);
				gaugeControl.IntermediateValues.Add(gaugeControl.EndValue);

				if (gaugeControl.IntValue != null) {
					// Only stores the value here, because controlToUpdate is still null during
					// construction.
					this.GaugeValue = gaugeControl.IntValue;
				}

				// This must run before gaugeVM is used below, because gaugeVM is created inside
				// createCircularGauge.
				circularGauge = this.createCircularGauge (gaugeControl);
				// The four constraints give the gauge the parent's x, y, width and height, so it
				// fills the inherited layoutControl.
				layoutControl.Children.Add (circularGauge, Constraint.RelativeToParent(
												(p) =>{
													return p.X;}),
											Constraint.RelativeToParent(
												(p) =>{
													return p.Y;}),
											Constraint.RelativeToParent(
												(p) => {
													return p.Width;}),
											Constraint.RelativeToParent(
												(p) => {
													return p.Height;}));
				this.Content = layoutControl;
			}

			if (gaugeControl.IntValue != null) {
				gaugeVM.Value = (int)gaugeControl.IntValue;
			}

			this.setScaleControl (gaugeControl, firstTime);
		}

		/// <summary>
		/// Sets the scale end to the first step above the current value, so the dial zooms to the
		/// band the reading falls in. Start and interval are only set on the first pass.
		/// </summary>
		private void setScaleControl(GaugeControl gaugeControl, bool firstTime){

			double value = 0;
			if (gaugeControl.IntValue != null) {
				value = (int)gaugeControl.IntValue;
			}
			double valueMax = 0;
			if (gaugeControl.IntermediateValues != null && gaugeControl.IntermediateValues.Count > 0) {

				// This selects steps that findMax marks as lying outside 0..value. Example: with
				// steps [0, 50, 100, 150] and value 70, the steps 0 and 50 give -1 and 100 gives
				// 70, so valueMax is 100. With value 200, no step matches and DefaultIfEmpty falls
				// back to the last step, 150.
				valueMax = gaugeControl.IntermediateValues.Where (i => (this.findMax(i, 0, value) > -1)).DefaultIfEmpty (gaugeControl.IntermediateValues.Last ()).First ();
			}


			if (gaugeVM.EndValue != valueMax) {
				// iOS and Android move the bound scale end through gaugeVM. UWP writes the value
				// only into gaugeControl.EndValue. Other platforms change nothing.
				switch (Device.RuntimePlatform) {
				case Device.iOS:
					gaugeVM.EndValue = valueMax;
					break;
				case Device.Android:
					gaugeVM.EndValue = valueMax;
					break;
				case Device.UWP:
					gaugeControl.EndValue = valueMax;
					break;
				}
			}

			if (firstTime) {
				gaugeVM.StartValue = gaugeControl.StartValue;
				gaugeVM.Interval = gaugeControl.Interval;
			}
		}

		/// <summary>
		/// Maps each palette entry to the Xamarin color of the same name. Any other value falls to
		/// black.
		/// </summary>
		private Color convertGaugeColor (BaseGaugeControl.GaugeColor gaugeColor){
			Color retcolor = Color.Black;

			switch (gaugeColor) {
			case BaseGaugeControl.GaugeColor.Aqua:
				retcolor = Color.Aqua;
				break;
			case BaseGaugeControl.GaugeColor.Black:
				retcolor = Color.Black;
				break;
			case BaseGaugeControl.GaugeColor.Blue:
				retcolor = Color.Blue;
				break;
			case BaseGaugeControl.GaugeColor.Fuchsia:
				retcolor = Color.Fuchsia;
				break;
			case BaseGaugeControl.GaugeColor.Gray:
				retcolor = Color.Gray;
				break;
			case BaseGaugeControl.GaugeColor.Green:
				retcolor = Color.Green;
				break;
			case BaseGaugeControl.GaugeColor.Lime:
				retcolor = Color.Lime;
				break;
			case BaseGaugeControl.GaugeColor.Maroon:
				retcolor = Color.Maroon;
				break;
			case BaseGaugeControl.GaugeColor.Navy:
				retcolor = Color.Navy;
				break;
			case BaseGaugeControl.GaugeColor.Olive:
				retcolor = Color.Olive;
				break;
			case BaseGaugeControl.GaugeColor.Orange:
				retcolor = Color.Orange;
				break;
			case BaseGaugeControl.GaugeColor.Purple:
				retcolor = Color.Purple;
				break;
			case BaseGaugeControl.GaugeColor.Pink:
				retcolor = Color.Pink;
				break;
			case BaseGaugeControl.GaugeColor.Red:
				retcolor = Color.Red;
				break;
			case BaseGaugeControl.GaugeColor.Silver:
				retcolor = Color.Silver;
				break;
			case BaseGaugeControl.GaugeColor.Teal:
				retcolor = Color.Teal;
				break;
			case BaseGaugeControl.GaugeColor.White:
				retcolor = Color.White;
				break;
			case BaseGaugeControl.GaugeColor.Yellow:
				retcolor = Color.Yellow;
				break;
			default:
				retcolor = Color.Black;
				break;
			}
			return retcolor;
		}

		/// <summary>
		/// Assembles the dial as stacked scales. The first is a full white rim circle. Next comes
		/// the labelled main scale with a needle and an optional colored range. Then an unlabelled
		/// detail scale adds extra major ticks. Last come three rim-only rings at radius factors 1,
		/// 0.98 and 0.95.
		/// </summary>
		private SfCircularGauge createCircularGauge(GaugeControl control){
			SfCircularGauge sfCircularGauge1 = new SfCircularGauge ();
			// To bind a sample data to the gauge
			gaugeVM = new GaugeViewModel();
			gaugeVM.UnitOfMeasurement = control.UnitOfMeasurement;
			gaugeVM.VisibilityValue = control.VisibilityValue;

			sfCircularGauge1.BindingContext = gaugeVM;
			sfCircularGauge1.WidthRequest = control.Width;
			sfCircularGauge1.HeightRequest = control.Height;
			sfCircularGauge1.VerticalOptions = LayoutOptions.FillAndExpand;
			sfCircularGauge1.HorizontalOptions = LayoutOptions.FillAndExpand;

			//Binding Value to the PointerValue
			Binding valueBinding = new Binding("Value");
			Binding valueBinding2 = new Binding("Value");
			Binding textBinding = new Binding("Text");

			textBinding.Source = gaugeVM;
			valueBinding.Source = gaugeVM;
			valueBinding2.Source = gaugeVM;



			// On phones, displayCoeff comes from the platform IOrientationHelper and divides the
			// header and label font sizes. For example, a HeaderTextSize of 24 with a coefficient
			// of 1.5 gives 16. Tablets keep sizes undivided and use orientationCoeff 2, which
			// doubles the rim, tick, needle and range thicknesses.
			double displayCoeff;
			double orientationCoeff = 1;
			if (Device.Idiom != TargetIdiom.Tablet) {
				displayCoeff = DependencyService.Get<IOrientationHelper> ().getDisplayCoef ();
			} else {
				displayCoeff = 1;
				orientationCoeff = 2;
			}


			//Setting Header
			Header header1 = new Header ();
			header1.TextSize = 18;
			if (control.HeaderTextSize != null) {
				header1.TextSize = (double)control.HeaderTextSize / displayCoeff;
			}
			header1.Position = new Point (0.5, Device.OnPlatform( 0.8, 0.8, 0.8));
			header1.ForegroundColor = control.HeaderColor==null ? Color.Black : convertGaugeColor(control.HeaderColor.Value);
			header1.SetBinding(Header.TextProperty, textBinding);
			sfCircularGauge1.Headers.Add (header1);

			//Setting Scale 1

			//side line
			Scale scale1 = new Scale ();
			//Binding StartValue to the CircularGauge Scale

			Binding scaleStartValueBinding = new Binding ("StartValue");
			Binding scaleEndValueBinding = new Binding ("EndValue");
			Binding scaleIntervalBinding = new Binding ("Interval");
			scaleStartValueBinding.Source = gaugeVM;
			scaleEndValueBinding.Source = gaugeVM;
			scaleIntervalBinding.Source = gaugeVM;
			scale1.SetBinding (Syncfusion.SfGauge.XForms.Scale.StartValueProperty, scaleStartValueBinding);
			scale1.SetBinding (Syncfusion.SfGauge.XForms.Scale.EndValueProperty, scaleEndValueBinding);
			scale1.SetBinding (Syncfusion.SfGauge.XForms.Scale.IntervalProperty, scaleIntervalBinding);

			//Setting scale appearance
			scale1.StartAngle = 135;
			scale1.SweepAngle = 270;
			scale1.ShowRim = false;
			scale1.RadiusFactor = 0.75;
			scale1.MinorTicksPerInterval = 5;

			scale1.LabelFontSize = 10;
			if (control.FontSize != null) {
				scale1.LabelFontSize = (double)control.FontSize / displayCoeff;
			}
			scale1.LabelColor = control.TickLabelColor == null ? Color.Black : convertGaugeColor (control.TickLabelColor.Value);
			scale1.LabelOffset = (Device.Idiom == TargetIdiom.Tablet) ? 0.75 : 0.65;

			Scale scaleDetail1 = new Scale ();
			//Binding StartValue to the CircularGauge Scale
			Binding scaleStartValueBindingDetail = new Binding ("StartValue");
			Binding scaleEndValueBindingDetail = new Binding ("EndValue");
			// Binds the interval to Interval2 instead of Interval. This scale can therefore place
			// its own major-tick spacing over the same start and end as scale1.
			Binding scaleIntervalBindingDetail = new Binding ("Interval2");
			scaleStartValueBindingDetail.Source = gaugeVM;
			scaleEndValueBindingDetail.Source = gaugeVM;
			scaleIntervalBindingDetail.Source = gaugeVM;
			scaleDetail1.SetBinding (Syncfusion.SfGauge.XForms.Scale.StartValueProperty, scaleStartValueBindingDetail);
			scaleDetail1.SetBinding (Syncfusion.SfGauge.XForms.Scale.EndValueProperty, scaleEndValueBindingDetail);
			scaleDetail1.SetBinding (Syncfusion.SfGauge.XForms.Scale.IntervalProperty, scaleIntervalBindingDetail);

			//Setting scale appearance
			scaleDetail1.StartAngle = 135;
			scaleDetail1.SweepAngle = 270;
			scaleDetail1.ShowRim = false;
			scaleDetail1.RadiusFactor = 0.75;
			//Hide Labels for large intervals
			scaleDetail1.ShowLabels = false;

			//actual utility axis
			Scale scaleInvisible1 = new Scale ();
			//Setting scale appearance
			scaleInvisible1.StartAngle = 90;
			scaleInvisible1.SweepAngle = 360;
			scaleInvisible1.RimThickness = 2.5*orientationCoeff;
			scaleInvisible1.RimColor = Color.FromHex ("#4f4f4f");
			scaleInvisible1.RadiusFactor = 1;
			scaleInvisible1.ShowTicks = false;
			scaleInvisible1.ShowLabels = false;

			Scale scaleInvisible2 = new Scale ();
			//Setting scale appearance
			scaleInvisible2.StartAngle = 90;
			scaleInvisible2.SweepAngle = 360;
			scaleInvisible2.RadiusFactor = 0.98;
			scaleInvisible2.RimThickness = 2*orientationCoeff;
			scaleInvisible2.RimColor = Color.FromHex ("#000000");
			scaleInvisible2.ShowTicks = false;
			scaleInvisible2.ShowLabels = false;

			Scale scaleInvisible3 = new Scale ();
			//Setting scale appearance
			scaleInvisible3.StartAngle = 90;
			scaleInvisible3.SweepAngle = 360;
			scaleInvisible3.RimThickness = 2*orientationCoeff;
			scaleInvisible3.RadiusFactor = 0.95;
			scaleInvisible3.RimColor = Color.FromHex ("#000000");
			scaleInvisible3.ShowTicks = false;
			scaleInvisible3.ShowLabels = false;

			//Formatting Minor Tick Settings
			TickSettings minorTickSettings1 = new TickSettings {
				Length = 4,
				Color = control.TickColor == null ? Color.Black : convertGaugeColor(control.TickColor.Value),
				Thickness = 1.1,
				Offset = 0.88
			};
			// Sizes the ticks by the control's width in three bands: below 200, below 300 and
			// below 400. Widths of 400 or more keep the defaults. For example, a width of 250
			// gives length 2.5 and thickness 0.8, and on a tablet that thickness becomes 1.6.
			if (control.Width < 200) {
				minorTickSettings1.Length = 1.5;
				minorTickSettings1.Thickness = 0.6;
			} else if (control.Width < 300) {
				minorTickSettings1.Length = 2.5;
				minorTickSettings1.Thickness = 0.8;
			} else if (control.Width < 400) {
				minorTickSettings1.Length = 3.5;
				minorTickSettings1.Thickness = 1;
			}
			minorTickSettings1.Thickness = minorTickSettings1.Thickness * orientationCoeff;
			scale1.MinorTickSettings = minorTickSettings1;

			//Formatting Major Tick Settings
			TickSettings majorTickSettings1 = new TickSettings {
				Length = 12,
				Color = control.TickColor == null ? Color.Black : convertGaugeColor(control.TickColor.Value),
				Thickness = 1.7,
				Offset = 0.88
			};

			if (control.Width < 200) {
				majorTickSettings1.Length = 6;
				majorTickSettings1.Thickness = 1;
			} else if (control.Width < 300) {
				majorTickSettings1.Length = 8;
				majorTickSettings1.Thickness = 1.2;
			} else if (control.Width < 400) {
				majorTickSettings1.Length = 10;
				majorTickSettings1.Thickness = 1.4;
			}
			majorTickSettings1.Thickness = majorTickSettings1.Thickness * orientationCoeff;
			scale1.MajorTickSettings = majorTickSettings1;

			//Formatting Major Tick Settings
			TickSettings majorTickSettingsDetail1 = new TickSettings {
				Length = 8,
				Color = control.TickColor == null ? Color.Black : convertGaugeColor(control.TickColor.Value),
				Thickness = 1.5,
				Offset = 0.88

			};

			if (control.Width < 200) {
				majorTickSettingsDetail1.Length = 3.5;
				majorTickSettingsDetail1.Thickness = 1;
			} else if (control.Width < 300) {
				majorTickSettingsDetail1.Length = 4.5;
				majorTickSettingsDetail1.Thickness = 1.2;
			} else if (control.Width < 400) {
				majorTickSettingsDetail1.Length = 6;
				majorTickSettingsDetail1.Thickness = 1.4;
			}
			majorTickSettingsDetail1.Thickness = majorTickSettingsDetail1.Thickness * orientationCoeff;
			scaleDetail1.MajorTickSettings = majorTickSettingsDetail1;

			// The detail scale gets invisible minor ticks, so only its major ticks show.
			TickSettings minorTickSettingsDetail1 = new TickSettings {
				Length = 0,
				Color = Color.Transparent,
				Thickness = 0
			};
			scaleDetail1.MinorTickSettings = minorTickSettingsDetail1;

			NeedlePointer needlePointer1 = new NeedlePointer ();
			needlePointer1.Type = PointerType.Needle;
			// The needle follows gaugeVM.Value through its own binding instance. The range pointer
			// below uses a second instance bound to the same property.
			needlePointer1.SetBinding (Pointer.ValueProperty, valueBinding);
			needlePointer1.Color = Color.Black;
			needlePointer1.KnobColor = Color.Black;
			needlePointer1.Thickness = 3*orientationCoeff;
			needlePointer1.KnobRadius = 6;
			needlePointer1.LengthFactor = 0.8;

			scale1.Pointers.Add (needlePointer1);


			//range if present
			if (!(control.ColorRange.r == 255 && control.ColorRange.g == 255 && control.ColorRange.b == 255)) {
				RangePointer range1 = new RangePointer ();
				range1.SetBinding (Pointer.ValueProperty, valueBinding2);
				range1.Color = Color.FromRgb (control.ColorRange.r, control.ColorRange.g, control.ColorRange.b);
				range1.Thickness = 2.5*orientationCoeff;
				range1.Offset = 0.92;

				scale1.Pointers.Add (range1);
			}


			Scale circularScale1 = new Scale {
				StartAngle = 0,
				SweepAngle = 360,
				ShowRim = true,
				ShowTicks =false,
				ShowLabels = false,
				ScaleStartOffset = 0 ,
				ScaleEndOffset = 1,
				RimColor = Color.White
			};

			sfCircularGauge1.Scales.Add (circularScale1);
			sfCircularGauge1.Scales.Add (scale1);
			// This zero-thickness pointer draws nothing. It is added to the detail scale and to
			// each rim-only ring.
			RangePointer range2 = new RangePointer ();
			range2.Thickness = 0;
			scaleDetail1.Pointers.Add (range2);
			sfCircularGauge1.Scales.Add (scaleDetail1);
			scaleInvisible1.Pointers.Add (range2);
			sfCircularGauge1.Scales.Add (scaleInvisible1);
			scaleInvisible2.Pointers.Add (range2);
			sfCircularGauge1.Scales.Add (scaleInvisible2);
			scaleInvisible3.Pointers.Add (range2);
			sfCircularGauge1.Scales.Add (scaleInvisible3);


			return sfCircularGauge1;

		}

        /// <summary>
        /// Initializes a new instance of the <see cref="UIGaugeControl"/> class.
        /// </summary>
        /// <param name="tcpClient">Tcp client.</param>
        /// <param name="gaugeControl">Gauge control.</param>
		public UIGaugeControl (Client.Client tcpClient, GaugeControl gaugeControl, GaugeControl.GaugeType type, ControlsLayout layoutToRender ) : base(tcpClient, gaugeControl)
		{
			layout = layoutToRender;
			// Runs the first-time pass, which builds the gauge and sets it as this view's Content.
			this.setValueControl (gaugeControl, true);
		}

		/// <summary>
		/// Records which description to update and forwards the value only once the gauge exists.
		/// An unchanged value triggers no redraw, because of the check in the GaugeValue setter.
		/// </summary>
		public void UpdateValue(int value, GaugeControl control){
			controlToUpdate = control;
			if (circularGauge != null) {
				this.GaugeValue = value;
			}
		}
	}

	public class UIGaugeControls :Collection<UIGaugeControl>
	{
		public UIGaugeControls()
		{

		}

		/// <summary>
		/// Builds one UIGaugeControl per description, in list order, all sharing the same client
		/// and layout.
		/// </summary>
		public UIGaugeControls(List<GaugeControl> controls, Client.Client tcpClient, ControlsLayout layoutToRender)
		{
			foreach (GaugeControl control in controls)
			{

				var uiControl = new UIGaugeControl(tcpClient,control, control.Type, layoutToRender);
				this.Add(uiControl);
			}
		}
	}
}

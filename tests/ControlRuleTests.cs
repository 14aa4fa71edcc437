/*
 * Checks how the UI control wrappers turn a value into what is drawn. Number controls pick a
 * background colour from the value and two validity terms. VMeter controls pick frame and scale
 * images from type, side and value. Gauges move a scale end to the next intermediate value. Each
 * test starts the app through AppDriver.Start and builds and updates controls inside OnMain, so
 * Xamarin.Forms views are touched on the main thread.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Core;
using RendaVel.Controls;
using Syncfusion.SfGauge.XForms;
using Xamarin.Forms;
using Xunit;
using static RendaVel.Tests.AppDriver;

namespace RendaVel.Tests
{
	public class ControlRuleTests
	{
		/// <summary>
		/// These are the exact RGB colours the number control is expected to set as its background.
		/// </summary>
		static readonly Color Red = Color.FromRgb(184, 0, 0), Yellow = Color.FromRgb(255, 234, 79), Green = Color.FromRgb(47, 174, 0);

		[Fact]
		public async Task NumberValidityColoursFollowTheConditionAndBothTerms()
		{
			using (await Start())
			{
				// With terms 2 and 4 and IsInValidityRange, 5 is green, 4 and 3 are yellow and 1
				// is red. IsNotInValidityRange swaps green and red and keeps yellow for a value
				// between the terms. The value 2 itself is not checked.
				var cases = new[]
				{
					(ConditionValidity.IsInValidityRange, new[] { (5.0, Green), (4.0, Yellow), (3.0, Yellow), (1.0, Red) }),
					(ConditionValidity.IsNotInValidityRange, new[] { (5.0, Red), (3.0, Yellow), (1.0, Green) }),
				};
				foreach (var (condition, values) in cases)
				{
					// The background starts as an empty ColorRGB, so any colour read later was set
					// by UpdateValue.
					var definition = new NumberImageControl { IdControl = "n1", DoubleValue = 0, FirstTermOfValidity = 2, SecondTermOfValidity = 4, ConditionValidity = condition, BackgroundColor = new ColorRGB() };
					var control = await OnMain(() => new UINumberImageControls(new List<NumberImageControl> { definition }, null).Single());
					foreach (var (value, colour) in values)
						Assert.Equal((value.ToString(), colour), await OnMain(() =>
						{
							// The label shows value.ToString(), so 5.0 is shown as whatever that
							// call gives and not with a fixed number of decimals.
							control.UpdateValue(value, definition);
							return (control.layoutControl.Children.OfType<Label>().Single().Text, control.layoutControl.BackgroundColor);
						}));
				}

				// With no DoubleValue the label text stays null until the first update. An update
				// to 3 then gives "3" on yellow.
				var empty = new NumberImageControl { IdControl = "n2", FirstTermOfValidity = 2, SecondTermOfValidity = 4, BackgroundColor = new ColorRGB() };
				var waiting = await OnMain(() => new UINumberImageControls(new List<NumberImageControl> { empty }, null).Single());
				Assert.Null(waiting.layoutControl.Children.OfType<Label>().Single().Text);
				await OnMain(() => waiting.UpdateValue(3, empty));
				Assert.Equal(("3", Yellow), (waiting.layoutControl.Children.OfType<Label>().Single().Text, waiting.layoutControl.BackgroundColor));

				// Building the wrapper writes the chosen image path back into the definition.
				// Value 1 is below the first term 2, so the red display is picked.
				var squares = new NumberImageControl { DoubleValue = 1, FirstTermOfValidity = 2, SecondTermOfValidity = 4 };
				await OnMain(() => new UINumberImageControls(new List<NumberImageControl> { squares }, null));
				Assert.Equal("/pics/squares/red_display.png", squares.IDImageLocalRepository);
			}
		}

		[Fact]
		public async Task VMeterFramesAndScalesFollowItsTypeSideAndValue()
		{
			using (await Start())
			{
				// A BrakeMaxPressure meter is built with 71 level views and a ChangingLane meter
				// with 51. These counts match the big and small tables checked in ServerListTests.
				var big = new VMeterControl { IdControl = "v1", Type = VMeterControl.VMeterType.BrakeMaxPressure, Side = VMeterControl.VMeterSide.Left };
				var small = new VMeterControl { IdControl = "v2", Type = VMeterControl.VMeterType.ChangingLane, Side = VMeterControl.VMeterSide.Right };
				var controls = await OnMain(() => new UIVMeterControls(new List<VMeterControl> { big, small }, null, null).ToList());
				Assert.Equal(71, Tree(controls[0]).OfType<VMeterLayoutLevel>().Count());
				Assert.Equal(51, Tree(controls[1]).OfType<VMeterLayoutLevel>().Count());

				// Traced on the big left meter: 20 gives frame VMB0004, level 4 and scale BL0350.
				// 400 gives VMB0040, level 40 and BL0700. 200 keeps level 40, but the scale drops
				// back to BL0350, so the scale follows the current value in both directions.
				var paths = await OnMain(() => new[] { 20, 400, 200 }.Select(value =>
				{
					controls[0].UpdateValue(value, big);
					return (controls[0].FotogramPath, controls[0].ScalePath, Tree(controls[0]).OfType<VMeterLayoutLevel>().Single(l => l.IsActive).NumberLevel);
				}).ToList());
				Assert.Equal(new[]
				{
					("latestversionarchive/pics/vmeter/big/VMB0004.png", "latestversionarchive/pics/vmeter/scales/BL0350.png", 4),
					("latestversionarchive/pics/vmeter/big/VMB0040.png", "latestversionarchive/pics/vmeter/scales/BL0700.png", 40),
					("latestversionarchive/pics/vmeter/big/VMB0040.png", "latestversionarchive/pics/vmeter/scales/BL0350.png", 40),
				}, paths);

				// The small right meter at 20 uses the VMS frame set and an SR scale. The scale
				// letters follow size and side.
				await OnMain(() => controls[1].UpdateValue(20, small));
				Assert.Equal(("latestversionarchive/pics/vmeter/small/VMS0040.png", "latestversionarchive/pics/vmeter/scales/SR0025.png"), (controls[1].FotogramPath, controls[1].ScalePath));

				// The ParkingValue meter is built next to the big one in the same list. At 400 it
				// gives the same frame and BL0700 scale that the big meter gave at 400.
				var parking = new VMeterControl { IdControl = "v3", Type = VMeterControl.VMeterType.ParkingValue, Side = VMeterControl.VMeterSide.Left };
				var fixedScales = await OnMain(() => new UIVMeterControls(new List<VMeterControl> { parking, big }, null, null).First());
				await OnMain(() => fixedScales.UpdateValue(400, parking));
				Assert.Equal(("latestversionarchive/pics/vmeter/big/VMB0040.png", "latestversionarchive/pics/vmeter/scales/BL0700.png"), (fixedScales.FotogramPath, fixedScales.ScalePath));
			}
		}

		[Fact]
		public async Task GaugeScaleEndMovesToTheNextIntermediateValue()
		{
			using (await Start())
			{
				// The gauge scale runs from 0 to 300 with intermediates 50 and 100. Value 30 moves
				// the end to 50, and 60 moves it to 100. 120 is past the last intermediate, so the
				// end goes to EndValue 300. The pointer shows the value, and the header shows the
				// value with its unit, as in "30 bar".
				var definition = new GaugeControl { IdControl = "g1", StartValue = 0, EndValue = 300, Interval = 20, VisibilityValue = true, UnitOfMeasurement = "bar", IntermediateValues = new List<double> { 50, 100 } };
				var control = await OnMain(() => new UIGaugeControls(new List<GaugeControl> { definition }, null, null).Single());
				var gauge = Tree(control).OfType<SfCircularGauge>().Single();
				var ends = await OnMain(() => new[] { 30, 60, 120, 300 }.Select(value =>
				{
					control.UpdateValue(value, definition);
					return (gauge.Scales[1].EndValue, gauge.Scales[2].EndValue, gauge.Scales[1].Pointers[0].Value, gauge.Headers[0].Text);
				}).ToList());
				Assert.Equal(new[] { (50d, 50d, 30d, "30 bar"), (100d, 100d, 60d, "60 bar"), (300d, 300d, 120d, "120 bar"), (300d, 300d, 300d, "300 bar") }, ends);
				// Scale 1 keeps StartValue 0 and the given interval 20, while scale 2 uses
				// interval 10.
				Assert.Equal((0d, 20d, 10d), (gauge.Scales[1].StartValue, gauge.Scales[1].Interval, gauge.Scales[2].Interval));
			}
		}
	}
}

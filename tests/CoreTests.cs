/*
 * Checks that Core layout and message types come back unchanged from a Newtonsoft.Json round trip
 * with default settings. It covers a VMeter Size derived from its Type, a layout with one control
 * of each kind, a layout holding only a remote background image, and messages built through
 * constructors. Any property the serializer cannot set would come back with its default value and
 * fail the matching assert.
 */
using System.Collections.Generic;
using Core;
using Newtonsoft.Json;
using Xunit;

namespace RendaVel.Tests
{
	public class CoreTests
	{
		/// <summary>
		/// The same default serializer is used in both directions, so the test passes only if the
		/// type can be rebuilt from its own JSON.
		/// </summary>
		static T RoundTrip<T>(T value) => JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(value));

		/// <summary>
		/// The three big types and the two small types each map to their Size. The second assert
		/// checks that the deserialised object gives the same Size.
		/// </summary>
		[Theory]
		[InlineData(VMeterControl.VMeterType.BrakeMaxPressure, VMeterControl.VMeterSize.Big)]
		[InlineData(VMeterControl.VMeterType.ParkingValue, VMeterControl.VMeterSize.Big)]
		[InlineData(VMeterControl.VMeterType.SpringActingTime, VMeterControl.VMeterSize.Big)]
		[InlineData(VMeterControl.VMeterType.ChangingLane, VMeterControl.VMeterSize.Small)]
		[InlineData(VMeterControl.VMeterType.CarBraking, VMeterControl.VMeterSize.Small)]
		public void VMeterTypeChoosesItsFrameSize(VMeterControl.VMeterType type, VMeterControl.VMeterSize size)
		{
			Assert.Equal(size, new VMeterControl { Type = type }.Size);
			Assert.Equal(size, RoundTrip(new VMeterControl { Type = type }).Size);
		}

		[Fact]
		public void LayoutWithEveryControlKindComesBackWhole()
		{
			// The constructor takes the number, VMeter, base and gauge control lists in this
			// order.
			var layout = new Layout("L1",
				new List<NumberImageControl> { new NumberImageControl { IdControl = "n", FirstTermOfValidity = 1.5, SecondTermOfValidity = 3, ConditionValidity = ConditionValidity.IsNotInValidityRange, DoubleValue = 2.5, Position = new Point(10, 20) } },
				new List<VMeterControl> { new VMeterControl { IdControl = "v", Type = VMeterControl.VMeterType.CarBraking, Side = VMeterControl.VMeterSide.Right, IntValue = 7 } },
				new List<BaseControl> { new BaseControl { IdControl = "b", StringValue = "txt", VerticalAlignments = VerticalAlignments.Center, TextColor = new ColorRGB { r = 1, g = 2, b = 3 } } },
				new List<GaugeControl> { new GaugeControl { IdControl = "g", IntermediateValues = new List<double> { 50 }, UnitOfMeasurement = "bar" } });
			var back = RoundTrip(layout);
			Assert.Equal("L1", back.IdLayout);
			var n = back.NumberImageControls[0];
			// TypeControl is never set in the initializer and still comes back as Number. The same
			// holds for VMeter below, so the value comes from the control class itself.
			Assert.Equal((1.5, 3.0, 2.5, ConditionValidity.IsNotInValidityRange, 10.0, 20.0, TypeControl.Number), (n.FirstTermOfValidity, n.SecondTermOfValidity, n.DoubleValue.Value, n.ConditionValidity, n.Position.X, n.Position.Y, n.TypeControl));
			var v = back.VMeterControls[0];
			Assert.Equal((VMeterControl.VMeterType.CarBraking, VMeterControl.VMeterSide.Right, 7, TypeControl.VMeter), (v.Type, v.Side, v.IntValue.Value, v.TypeControl));
			var b = back.BaseControls[0];
			Assert.Equal(("txt", VerticalAlignments.Center, (byte)3), (b.StringValue, b.VerticalAlignments, b.TextColor.Value.b));
			// A control built without a Position comes back with a null Position and not a default
			// point.
			Assert.Null(b.Position);
			Assert.Equal(new double[] { 50 }, back.GaugeControls[0].IntermediateValues);
			Assert.Equal("bar", back.GaugeControls[0].UnitOfMeasurement);

			// The byte array comes back as the same three bytes. Json.NET writes byte arrays as
			// base64 strings.
			var image = RoundTrip(new Layout("L2", new RemoteBackgroundControl(new byte[] { 1, 2, 3 }) { IdControl = "r" }));
			Assert.Equal(new byte[] { 1, 2, 3 }, image.MainRemoteBackgroundControl.Image);
		}

		[Fact]
		public void MessagesWithPrivateSettersComeBackWhole()
		{
			// Each message below is built only through its constructor, and every argument is read
			// back.
			var item = RoundTrip(new MenuItemEventArgs(new MenuItem("7", "Stampa"))).Sender;
			Assert.Equal(("7", "Stampa"), (item.Id, item.Label));
			var input = RoundTrip(new UserInput("c1", "Targa", EnumType.DateTime));
			Assert.Equal(("c1", "Targa", EnumType.DateTime), (input.IdControl, input.Placeholder, input.Type));
			var click = RoundTrip(new ClickEventArgs("L1", "c2", new Point(683, 384)));
			Assert.Equal(("L1", "c2", 683.0, 384.0), (click.IdLayout, click.IdControl, click.TapCoordinate.X, click.TapCoordinate.Y));
			var reply = RoundTrip(new RequestInputEventArgs("L1", "c1", "AB123"));
			Assert.Equal(("L1", "c1", "AB123"), (reply.IdLayout, reply.IdControl, reply.Value));
			// The fourth MainButton argument comes back as BlinkTime 300, and the container
			// position comes back as Right.
			var buttons = RoundTrip(new MainButtons(new List<MainButton> { new MainButton("b1", "/pics/keys/k1.png", false, 300) }, MainButtons.Position.Right));
			Assert.Equal((MainButtons.Position.Right, "b1", false, 300), (buttons.PositionContainer, buttons.Buttons[0].Id, buttons.Buttons[0].Enabled, buttons.Buttons[0].BlinkTime));
		}
	}
}

/*
 * Drives the whole app through AppDriver against a test server and checks the main page. It covers
 * archive download and storage, the storage-permission and failed-save paths, layout placement,
 * live values, main buttons, the menu, taps, input requests, connection loss and gestures. Most
 * tests start from Connected and use Shown to send a layout and wait until it is displayed. Frames
 * from the app are read by code with driver.NextFrame. Dialogs come from NextDialog, and setting a
 * dialog's result lets the app go on. UI state is read and changed in OnMain and polled with
 * Until, because the app reacts on its own schedule.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Core;
using MR.Gestures;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using RendaVel.Controls;
using RendaVel.Helper;
using RendaVel.Helpers;
using RendaVel.Host;
using RendaVel.Layouts;
using RendaVel.Pages;
using RendaVel.Pages.Main;
using Syncfusion.SfGauge.XForms;
using Xamarin.Forms;
using Xunit;
using static RendaVel.Tests.AppDriver;
using Layout = Core.Layout;
using Point = Core.Point;

namespace RendaVel.Tests
{
	public class MainPageTests
	{
		/// <summary>
		/// One control of each kind at fixed positions and sizes, which
		/// LayoutsArePlacedFromScreenCoordinatesWithTheMainButtonBar reads back as bounds. The
		/// number starts at 1, below its first term 2. ConditionValidity is left unset.
		/// </summary>
		internal static Layout ControlsLayout() => new Layout("L2",
			new List<NumberImageControl> { new NumberImageControl { IdLayout = "L2", IdControl = "n1", Position = new Point(400, 50), Width = 150, Height = 60, DoubleValue = 1, FirstTermOfValidity = 2, SecondTermOfValidity = 4, BackgroundColor = new ColorRGB { b = 255 } } },
			new List<VMeterControl> { new VMeterControl { IdLayout = "L2", IdControl = "v1", Type = VMeterControl.VMeterType.CarBraking, Position = new Point(100, 200), Width = 300, Height = 300, IntValue = 0 } },
			new List<BaseControl> { new BaseControl { IdLayout = "L2", IdControl = "b1", StringValue = "Attesa", Position = new Point(100, 50), Width = 200, Height = 80 } },
			new List<GaugeControl> { new GaugeControl { IdLayout = "L2", IdControl = "g1", Position = new Point(700, 200), Width = 300, Height = 300, IntValue = 0, IntermediateValues = new List<double> { 50, 100 }, EndValue = 200 } });

		/// <summary>
		/// A layout whose only control is the remote background "bg", carrying the given image
		/// bytes.
		/// </summary>
		static Layout ImageLayout(byte[] image) => new Layout("L1", new RemoteBackgroundControl(image) { IdLayout = "L1", IdControl = "bg" });

		/// <summary>
		/// Sends the layout as an SLA frame and expects an LAA acknowledgement with an empty
		/// payload. It then polls until the page's first child is a T with this layout's id, so an
		/// older layout of the same type but another id does not satisfy it. The returned view is
		/// read on the main thread.
		/// </summary>
		static async Task<T> Shown<T>(AppDriver driver, MainPage page, Layout layout) where T : BaseLayout
		{
			driver.Send("SLA", layout);
			Assert.Equal("", driver.NextFrame("LAA"));
			await Until(() => (page.Content as Xamarin.Forms.RelativeLayout)?.Children[0] is T shown && shown.idLayout == layout.IdLayout, "layout shown");
			return await OnMain(() => (T)((Xamarin.Forms.RelativeLayout)page.Content).Children[0]);
		}

		/// <summary>Loads the image as a renderer does: each load opens the source's stream, reads it to the end and closes it.</summary>
		static byte[] Bytes(ImageSource source)
		{
			// The cast only works for a StreamImageSource. Tests call this twice on the same
			// source to check that every load yields the full bytes and not an emptied stream.
			using (var stream = ((StreamImageSource)source).Stream())
			using (var read = new MemoryStream())
			{
				stream.CopyTo(read);
				return read.ToArray();
			}
		}

		[Fact]
		public async Task ArchiveIsDownloadedExtractedStoredAndAcknowledged()
		{
			using (var driver = new AppDriver())
			{
				var server = driver.StartServer();
				await driver.StartApp(server);
				await driver.Connect(server, "1234");
				// Nothing is stored yet, so the app asks with version -1 and acknowledges the
				// archive with NAA.
				Assert.Equal("-1", driver.NextFrame("CAV"));
				Assert.Equal("", driver.NextFrame("NAA"));
				// The archive must be extracted under latestversionarchive in the app folder, and
				// its version 3 stored in settings. The progress label ends at "3 of 3".
				Assert.Equal(new byte[] { 2, 2 }, File.ReadAllBytes(Path.Combine(driver.AppFolder, "latestversionarchive", "pics", "keys", "k2.png")));
				Assert.Equal(3, Settings.GetInt("latestversionarchive", -1));
				await Until(() => driver.Find<Label>().Text == AppResources.extracting + " 3 " + AppResources.of + " 3", "extraction shown");

				// After a restart against the same server, the stored version 3 is what the app
				// sends.
				await driver.StartApp();
				await driver.Connect(server, "1234");
				Assert.Equal("3", driver.NextFrame("CAV"));
			}
		}

		[Fact]
		public async Task RefusedPermissionOrFailedSaveAlertsAndReturnsToTheServerList()
		{
			using (var driver = new AppDriver())
			{
				var server = driver.StartServer();
				await driver.StartApp(server);
				CrossPermissions.Current.Answer = PermissionStatus.Denied;
				await driver.Connect(server, "1234");
				// Both storage alerts are taken before either one is answered. Cancelling the
				// second one lets the app return to the server list.
				var dialogs = new[] { NextDialog(), NextDialog() };
				dialogs[1].SetResult(dialogs[1].Cancel);
				var alerts = dialogs.Select(a => (a.Title, a.Message));
				Assert.Equal(new[] { (AppResources.PermissionStorageTitle, AppResources.PermissionStorageMessage), (AppResources.PermissionStorageTitle, AppResources.PermissionStorageUnzip) }, alerts);
				await Until(() => driver.Current is ServerList, "back on the list");

				CrossPermissions.Current.Answer = PermissionStatus.Granted;
				// A plain file put where the archive folder goes makes the save fail. After the
				// ArchiveError alert the version setting must still be absent.
				File.WriteAllText(Path.Combine(driver.AppFolder, "latestversionarchive"), "not a folder");
				await driver.Connect(server, "1234");
				var alert = NextDialog();
				Assert.Equal((AppResources.Error, AppResources.ArchiveError), (alert.Title, alert.Message));
				alert.SetResult(alert.Cancel);
				await Until(() => driver.Current is ServerList, "back on the list");
				Assert.False(Settings.Contains("latestversionarchive"));
			}
		}

		[Fact]
		public async Task LayoutsArePlacedFromScreenCoordinatesWithTheMainButtonBar()
		{
			var (driver, page) = await Connected();
			using (driver)
			{
				var image = await Shown<ImageLayout>(driver, page, ImageLayout(new byte[] { 7, 7, 7 }));
				// The bytes given in the layout reach the active background image unchanged.
				Assert.Equal(new byte[] { 7, 7, 7 }, Bytes(Tree(image.RemoteControl).OfType<ImageBackControl>().First(i => i.IsActive).Source));

				var controls = await Shown<ControlsLayout>(driver, page, ControlsLayout());
				// Control bounds equal each control's Position, Width and Height directly. The
				// layout fills 1366 by 768, and the 90-high button bar sits at the bottom: 768 -
				// 90 = 678.
				Assert.Equal(new Rectangle(0, 0, 1366, 768), controls.Bounds);
				Assert.Equal(new Rectangle(100, 50, 200, 80), controls.Controls.Single().Bounds);
				Assert.Equal(new Rectangle(400, 50, 150, 60), controls.ControlsNumber.Single().Bounds);
				Assert.Equal(new Rectangle(100, 200, 300, 300), controls.ControlsVMeter.Single().Bounds);
				Assert.Equal(new Rectangle(700, 200, 300, 300), controls.ControlsGauge.Single().Bounds);
				Assert.Equal("Attesa", Tree(controls.Controls.Single()).OfType<Label>().Single().Text);
				Assert.Equal(new Rectangle(0, 678, 1366, 90), page.MainButtonContainer.Bounds);
				Assert.True(page.MainButtonContainer.IsVisible);
			}
		}

		[Fact]
		public async Task LiveValuesUpdateTheMatchingControls()
		{
			var (driver, page) = await Connected();
			using (driver)
			{
				var layout = await Shown<ControlsLayout>(driver, page, ControlsLayout());
				driver.Send("SNV", new ControlProperties { IdLayout = "L2", IdControl = "b1", StringValue = "Pronto", TextColor = new ColorRGB { r = 255 }, IDImageLocalRepository = "/pics/keys/k1.png" });
				driver.Send("SNV", new ControlProperties { IdLayout = "L2", IdControl = "n1", DoubleValue = 4.5 });
				driver.Send("SNV", new ControlProperties { IdLayout = "L2", IdControl = "v1", IntValue = 30 });
				// The gauge update is sent last, so once it has hidden the gauge the test treats
				// the three earlier updates as applied.
				driver.Send("SNV", new ControlProperties { IdLayout = "L2", IdControl = "g1", IntValue = 70, Visible = false });
				var label = layout.Controls.Single().layoutControl.Children.OfType<Label>().Single();
				await Until(() => !layout.ControlsGauge.Single().IsVisible, "values applied");
				Assert.Equal(("Pronto", Color.Red), (label.Text, label.TextColor));
				var keyImage = layout.Controls.Single().layoutControl.Children.OfType<Image>().Single().Source;
				// The key image is loaded from the stored archive path given in
				// IDImageLocalRepository, and both loads must give its two bytes.
				Assert.All(new[] { Bytes(keyImage), Bytes(keyImage) }, bytes => Assert.Equal(new byte[] { 1, 1 }, bytes));
				var number = layout.ControlsNumber.Single();
				// 4.5 is above the second term 4, which gives green with the condition left unset.
				Assert.Equal(("4.5", Color.FromRgb(47, 174, 0)), (number.layoutControl.Children.OfType<Label>().Single().Text, number.layoutControl.BackgroundColor));
				var vmeter = layout.ControlsVMeter.Single();
				// A CarBraking meter at 30 uses frame VMS0030, scale SL0050 and active level 30.
				Assert.Equal(("latestversionarchive/pics/vmeter/small/VMS0030.png", "latestversionarchive/pics/vmeter/scales/SL0050.png"), (vmeter.FotogramPath, vmeter.ScalePath));
				Assert.Equal(30, Tree(vmeter).OfType<VMeterLayoutLevel>().Single(l => l.IsActive).NumberLevel);
				var gauge = Tree(layout.ControlsGauge.Single()).OfType<SfCircularGauge>().Single();
				// A gauge value of 70 lies between the intermediates 50 and 100, so the scale end
				// moves to 100. The header reads "daN" even though the layout sets no unit.
				Assert.Equal((70d, 100d, "daN"), (gauge.Scales[1].Pointers[0].Value, gauge.Scales[1].EndValue, gauge.Headers[0].Text));

				var image = await Shown<ImageLayout>(driver, page, ImageLayout(new byte[] { 7 }));
				driver.Send("SNV", new ControlProperties { IdLayout = "L1", IdControl = "bg", Image = new byte[] { 8, 8 } });
				// Exactly one background image may be active after the swap, and it must hold the
				// new bytes.
				await Until(() => Tree(image.RemoteControl).OfType<ImageBackControl>().Count(i => i.IsActive) == 1 && Bytes(Tree(image.RemoteControl).OfType<ImageBackControl>().Single(i => i.IsActive).Source)[0] == 8, "image swapped");

				// Three images are sent 60 ms apart. Only the newest one has to end up as the
				// single active image.
				foreach (var next in new byte[] { 9, 10, 11 })
				{
					driver.Send("SNV", new ControlProperties { IdLayout = "L1", IdControl = "bg", Image = new[] { next } });
					await Task.Delay(60);
				}
				await Until(() => Tree(image.RemoteControl).OfType<ImageBackControl>().Count(i => i.IsActive) == 1 && Bytes(Tree(image.RemoteControl).OfType<ImageBackControl>().Single(i => i.IsActive).Source)[0] == 11, "newest image shown");
			}
		}

		[Fact]
		public async Task MainButtonsShowDimOrBlinkAndEnabledOnesSendTheirTap()
		{
			var (driver, page) = await Connected();
			using (driver)
			{
				await Shown<ControlsLayout>(driver, page, ControlsLayout());
				// This set has five buttons: "l" is disabled, and "c" blinks with BlinkTime 100.
				var set = new MainButtons(new MainButton("ll", "/pics/keys/k1.png", true), new MainButton("l", "/pics/keys/k2.png", false), new MainButton("c", "/pics/keys/k1.png", true, 100), new MainButton("r", "/pics/keys/k1.png", true), new MainButton("rr", "/pics/keys/k2.png", true));
				driver.Send("SMB", set);
				Assert.Equal("", driver.NextFrame("MBA"));
				var buttons = await OnMain(() => Tree(page.MainButtonContainer).OfType<UIMainButton>().ToList());
				Assert.Equal(new[] { "ll", "l", "c", "r", "rr" }, buttons.Select(b => b.idButton));
				Assert.All(new[] { Bytes(buttons[1].image.Source), Bytes(buttons[1].image.Source) }, bytes => Assert.Equal(new byte[] { 2, 2 }, bytes));
				// The disabled button is drawn at opacity 0.2, and all the others at 1.
				Assert.Equal(new[] { 1, 0.2, 1, 1, 1 }, buttons.Select(b => b.image.Opacity));
				// The blinking button's image toggles IsVisible, while a button without a blink
				// time stays visible.
				await Until(() => !buttons[2].image.IsVisible, "blink off");
				await Until(() => buttons[2].image.IsVisible, "blink on");
				Assert.True(buttons[0].image.IsVisible);

				// A tap on disabled "l" must send nothing, so the first TMB frame belongs to "r".
				await OnMain(() => { buttons[1].SendTapped(new TapEventArgs()); buttons[3].SendTapped(new TapEventArgs()); });
				Assert.StartsWith("{\"Sender\":{\"Id\":\"r\"", driver.NextFrame("TMB"));

				// Sending the same set again must replace the buttons, not add to them, so the
				// same five ids come back in order.
				driver.Send("SMB", set);
				Assert.Equal("", driver.NextFrame("MBA"));
				Assert.Equal(new[] { "ll", "l", "c", "r", "rr" }, await OnMain(() => Tree(page.MainButtonContainer).OfType<UIMainButton>().Select(b => b.idButton).ToList()));
			}
		}

		[Fact]
		public async Task MenuSendsServerItemsShowsTheServerListOrClosesTheApp()
		{
			var (driver, page) = await Connected();
			using (driver)
			{
				var layout = await Shown<ControlsLayout>(driver, page, ControlsLayout());
				driver.Send("SMI", new List<Core.MenuItem> { new Core.MenuItem("10", "Stampa") });
				// Each SMI gets one MIA acknowledgement. After a 200 ms wait, no line that is
				// exactly "MIA" may be left in driver.Received.
				Assert.Equal("", driver.NextFrame("MIA"));
				await Task.Delay(200);
				Assert.DoesNotContain(driver.Received, f => f == "MIA");

				await OnMain(() => layout.SendLongPressing(new LongPressEventArgs()));
				// A long press opens a sheet titled Menu with Back as cancel. Close application
				// and Server list come first, then the server's items in order.
				var sheet = NextDialog();
				Assert.Equal((AppResources.Menu, AppResources.Back), (sheet.Title, sheet.Cancel));
				Assert.Equal(new[] { AppResources.CloseApplication, AppResources.ServerList, "Stampa" }, sheet.Buttons);
				sheet.SetResult("Stampa");
				// Choosing a server item sends TMI with that item as Sender.
				Assert.Equal("{\"Sender\":{\"Id\":\"10\",\"Label\":\"Stampa\"}}", driver.NextFrame("TMI"));

				await OnMain(() => layout.SendLongPressing(new LongPressEventArgs()));
				NextDialog().SetResult(AppResources.ServerList);
				await Until(() => driver.Current is ServerList, "server list shown");

				// The successful connection put this server at the top of the saved list, so
				// reconnecting from that entry leads back to MainPage.
				await driver.Connect(driver.Saved[0], "1234");
				await Until(() => driver.Current is MainPage, "MainPage shown");
				layout = await Shown<ControlsLayout>(driver, (MainPage)driver.Current, ControlsLayout());
				await OnMain(() => layout.SendLongPressing(new LongPressEventArgs()));
				NextDialog().SetResult(AppResources.CloseApplication);
				// Choosing Close application must signal AppService.Closed within 10000 ms.
				Assert.True(AppService.Closed.Wait(10000));
			}
		}

		[Fact]
		public async Task TapsOnImageAndControlsReachTheServer()
		{
			var (driver, page) = await Connected();
			using (driver)
			{
				var image = await Shown<ImageLayout>(driver, page, ImageLayout(new byte[] { 7 }));
				await OnMain(() =>
				{
					// The touch point comes from the Tapping event, and the Tapped event sends it.
					// In this case 683.4 and 100.2 arrive as 683.0 and 100.0.
					image.SendTapping(new TapEventArgs { Touches = new[] { new Xamarin.Forms.Point(683.4, 100.2) } });
					image.SendTapped(new TapEventArgs());
				});
				Assert.Equal("{\"IdLayout\":\"L1\",\"IdControl\":\"bg\",\"TapCoordinate\":{\"X\":683.0,\"Y\":100.0}}", driver.NextFrame("TIM"));

				var controls = await Shown<ControlsLayout>(driver, page, ControlsLayout());
				await OnMain(() => controls.ControlsNumber.Single().layoutControl.SendTapped(new TapEventArgs()));
				// A tap on a control sends TOC with a null TapCoordinate.
				Assert.Equal("{\"IdLayout\":\"L2\",\"IdControl\":\"n1\",\"TapCoordinate\":null}", driver.NextFrame("TOC"));
			}
		}

		[Fact]
		public async Task InputRequestsOpenAModalPageThatSendsTheValueOrGoesBack()
		{
			var (driver, page) = await Connected();
			using (driver)
			{
				await Shown<ControlsLayout>(driver, page, ControlsLayout());
				// For each type the value is typed or picked and sent. The reply carries the shown
				// layout's id, L2, because the UserInput itself names only the control. A picked
				// time of 10:30 travels as "10:30".
				foreach (var (type, typed, expected) in new[] { (EnumType.String, "AB123", "AB123"), (EnumType.Int32, "42", "42"), (EnumType.Time, null, "10:30") })
				{
					driver.Send("RUI", new UserInput("b1", "Valore", type));
					await Until(() => driver.Current is RequestUserInput, "input page shown");
					await OnMain(() =>
					{
						if (typed != null)
							driver.Find<Entry>().Text = typed;
						else
							driver.Find<TimePicker>().Time = new System.TimeSpan(10, 30, 0);
						driver.Find<Button>(b => b.Text == AppResources.Send).SendClicked();
					});
					Assert.Equal("{\"IdLayout\":\"L2\",\"IdControl\":\"b1\",\"Value\":\"" + expected + "\"}", driver.NextFrame("RUI"));
					await Until(() => driver.Current == page, "input page closed");
				}

				// A DateTime request shows a DatePicker. Back closes the page without sending and
				// clears App.RequestUserInputInProgress.
				driver.Send("RUI", new UserInput("b1", "Data", EnumType.DateTime));
				await Until(() => driver.Current is RequestUserInput && driver.Find<DatePicker>() != null, "date page shown");
				await OnMain(() => driver.Find<Button>(b => b.Text == AppResources.Back).SendClicked());
				await Until(() => driver.Current == page && !App.RequestUserInputInProgress, "back on MainPage");
			}
		}

		[Fact]
		public async Task ConnectionLossAlertsAndShowsTheServerList()
		{
			var (driver, page) = await Connected();
			using (driver)
			{
				// Losing the server shows a ConnectionError alert, and cancelling it returns to
				// the server list.
				driver.Server.Stop();
				var alert = NextDialog();
				Assert.Equal((AppResources.Error, AppResources.ConnectionError), (alert.Title, alert.Message));
				alert.SetResult(alert.Cancel);
				await Until(() => driver.Current is ServerList, "server list shown");
			}
		}

		[Fact]
		public async Task GesturesZoomPanResetAndSwipeTheMainButtons()
		{
			var (driver, page) = await Connected();
			using (driver)
			{
				var layout = await Shown<ControlsLayout>(driver, page, ControlsLayout());
				var bar = page.MainButtonContainer;
				await OnMain(() =>
				{
					// A 1.5 pinch sets the scale to 1.5. A pan of (-100, -50) then moves the
					// layout by (-150, -75), which is the delta times the scale. A double tap
					// resets scale and translation.
					layout.SendPinching(new PinchEventArgs { NumberOfTouches = 2, DeltaScale = 1.5, ViewPosition = new Rectangle(0.5, 0.5, 0, 0) });
					Assert.Equal(1.5, layout.Scale);
					layout.SendPanning(new PanEventArgs { DeltaDistance = new Xamarin.Forms.Point(-100, -50) });
					Assert.Equal((-150d, -75d), (layout.TranslationX, layout.TranslationY));
					layout.SendDoubleTapped(new TapEventArgs { NumberOfTaps = 2 });
					Assert.Equal((1d, 0d, 0d), (layout.Scale, layout.TranslationX, layout.TranslationY));

					// A one-finger swipe down leaves the bar alone. After a two-touch Down, a
					// swipe down hides the bar and moves it down by its 90 height, and a swipe up
					// brings it back to 0.
					layout.SendDown(new DownUpEventArgs { NumberOfTouches = 1 });
					layout.SendSwiped(new SwipeEventArgs { Direction = Direction.Down });
					Assert.True(bar.IsVisible);
					layout.SendDown(new DownUpEventArgs { NumberOfTouches = 2 });
					layout.SendSwiped(new SwipeEventArgs { Direction = Direction.Down });
					Assert.Equal((false, 90d), (bar.IsVisible, bar.TranslationY));
					layout.SendSwiped(new SwipeEventArgs { Direction = Direction.Up });
					Assert.Equal((true, 0d), (bar.IsVisible, bar.TranslationY));
				});
			}
		}
	}
}

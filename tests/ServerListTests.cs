/*
 * Drives the server list screen through AppDriver: start-up state, probing on first start,
 * pull-to-refresh and refresh on resume, adding and deleting saved servers, the info dialog, and
 * connecting with its error alerts. Saved servers live as JSON under the ServerInfoList setting.
 * Tests write that setting directly to change what the next refresh loads, and check it through
 * driver.Saved.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Core;
using Core.Consts;
using RendaVel.Pages;
using RendaVel.Pages.Main;
using Xamarin.Forms;
using Xunit;
using static RendaVel.Tests.AppDriver;

namespace RendaVel.Tests
{
	public class ServerListTests
	{
		/// <summary>
		/// Builds entries with the Encrypted type, which tells them apart from probed entries of
		/// type Probing.
		/// </summary>
		static ServerInfo Saved(string ip, int port, string description)
			=> new ServerInfo { IPAddress = ip, Port = port, Description = description, ServerType = ServerType.Encrypted };

		[Fact]
		public async Task StartShowsTheServerListWithFramesPreparedAndALog()
		{
			using (var driver = await Start())
			{
				var navigation = Assert.IsType<NavigationPage>(driver.App.MainPage);
				Assert.IsType<ServerList>(navigation.CurrentPage);
				Assert.Equal(AppResources.ServerList, navigation.CurrentPage.Title);
				// At start the VMeter frame tables are filled with 71 big and 51 small entries.
				// Index 50 of the small table points at the file VMS0050.png under the archive
				// folder.
				Assert.Equal(71, App.VMeterUrl[VMeterControl.VMeterSize.Big].Count);
				Assert.Equal(51, App.VMeterUrl[VMeterControl.VMeterSize.Small].Count);
				Assert.EndsWith("latestversionarchive/pics/vmeter/small/VMS0050.png", ((FileImageSource)App.VMeterUrl[VMeterControl.VMeterSize.Small][50]).File);
				// The log file is created by the app's own startup, so the test polls for it.
				await Until(() => File.Exists(Path.Combine(driver.AppFolder, "RendaVel.log")), "log created");
			}
		}

		[Fact]
		public async Task FirstStartProbesAndPullToRefreshListsSavedThenProbed()
		{
			using (var driver = new AppDriver())
			{
				// The server listens on the default port, and nothing is saved yet, so the first
				// start lists the probed server. It is shown with the Serverprobing description
				// and the serverProbing image.
				driver.StartServer(Consts.DefaultPort);
				await driver.StartApp();
				await Until(() => driver.List.Cells.Count == 1, "probed server listed");
				var probed = (ServerInfo)driver.List.Cells[0].BindingContext;
				Assert.Equal(("127.0.0.1", Consts.DefaultPort, ServerType.Probing, AppResources.Serverprobing), (probed.IPAddress, probed.Port, probed.ServerType, probed.Description));
				Assert.Contains(Tree(driver.List.Cells[0]).OfType<Label>(), l => l.Text == AppResources.Serverprobing);
				Assert.Equal("serverProbing", Tree(driver.List.Cells[0]).OfType<Image>().Select(i => ((FileImageSource)i.Source).File).Single());

				// After the settings are rewritten, a pull-to-refresh lists the saved server
				// before the probed one and shows its port as label text.
				await OnMain(() => RendaVel.Helpers.Settings.SetString("ServerInfoList", Newtonsoft.Json.JsonConvert.SerializeObject(new[] { Saved("127.0.0.2", 1111, "Banco 1") })));
				await OnMain(() => driver.List.SendRefreshing());
				await Until(() => driver.List.Cells.Count == 2 && !driver.List.IsRefreshing, "saved and probed listed");
				Assert.Equal(new[] { "127.0.0.2", "127.0.0.1" }, driver.List.Cells.Select(c => ((ServerInfo)c.BindingContext).IPAddress));
				Assert.Contains(Tree(driver.List.Cells[0]).OfType<Label>(), l => l.Text == "1111");

				await OnMain(() => RendaVel.Helpers.Settings.SetString("ServerInfoList", Newtonsoft.Json.JsonConvert.SerializeObject(new[] { Saved("127.0.0.3", 2222, "Banco 2") })));
				// Sleep followed by resume reloads the list from settings. Except drops the probed
				// entry, so only the saved part is compared.
				await OnMain(() => { driver.App.SendSleep(); driver.App.SendResume(); });
				await Until(() => driver.List.Cells.Select(c => ((ServerInfo)c.BindingContext).IPAddress).Except(new[] { "127.0.0.1" }).SequenceEqual(new[] { "127.0.0.3" }), "list refreshed on resume");
			}
		}

		[Fact]
		public async Task AddServerSavesItOnTopAndRefusesAPortThatIsNotANumber()
		{
			using (var driver = await Start(Saved("127.0.0.2", 1111, "Banco 1")))
			{
				await Until(() => driver.List?.Cells.Count == 1, "saved server listed");
				await OnMain(() => driver.Find<Button>(b => b.Text == AppResources.AddServerLabel).SendClicked());
				await Until(() => driver.Current is AddNewServer, "AddNewServer shown");
				var port = await OnMain(() => driver.Find<Entry>(e => e.Placeholder == AppResources.PortRequest));
				// The port field starts filled with 26262.
				Assert.Equal("26262", port.Text);

				await OnMain(() =>
				{
					// A port that does not parse as a number gives a WrongPort alert and saves
					// nothing.
					port.Text = "26a";
					driver.Find<Button>(b => b.Text == AppResources.Add).SendClicked();
				});
				var alert = NextDialog();
				Assert.Equal((AppResources.Error, AppResources.WrongPort), (alert.Title, alert.Message));
				alert.SetResult(alert.Cancel);

				await OnMain(() =>
				{
					driver.Find<Entry>(e => e.Placeholder == AppResources.IpRequest).Text = "127.0.0.5";
					driver.Find<Entry>(e => e.Placeholder == AppResources.DescriptionRequest).Text = "Banco nuovo";
					port.Text = "26263";
					driver.Find<Button>(b => b.Text == AppResources.Add).SendClicked();
				});
				await Until(() => driver.Current is ServerList, "back on the list");
				var added = driver.Saved[0];
				// The new server is saved at index 0 next to the existing one, and the list shows
				// it on top.
				Assert.Equal(("127.0.0.5", 26263, "Banco nuovo", 2), (added.IPAddress, added.Port, added.Description, driver.Saved.Count));
				await Until(() => ((ServerInfo)driver.List.Cells[0].BindingContext).IPAddress == "127.0.0.5", "added server on top");
			}
		}

		[Fact]
		public async Task DeleteRemovesTheServerAndReloadsTheList()
		{
			using (var driver = await Start(Saved("127.0.0.2", 1111, "Banco 1"), Saved("127.0.0.3", 2222, "Banco 2")))
			{
				await Until(() => driver.List?.Cells.Count == 2, "saved servers listed");
				// The Delete context action on the first cell removes that server from settings
				// and reloads the list.
				await OnMain(() => driver.List.Cells[0].ContextActions.Single(a => a.Text == AppResources.Delete).Activate());
				await Until(() => driver.List.Cells.Count == 1, "list reloaded");
				Assert.Equal("127.0.0.3", driver.Saved.Single().IPAddress);
				Assert.Equal("127.0.0.3", ((ServerInfo)driver.List.Cells[0].BindingContext).IPAddress);
			}
		}

		[Fact]
		public async Task VersionInfoShowsTheAppNameAndVersion()
		{
			using (var driver = await Start())
			{
				// The page has a single toolbar item, and it opens the info alert.
				await OnMain(() => driver.Current.ToolbarItems.Single().Activate());
				var alert = NextDialog();
				Assert.Equal((AppResources.AppName, "Version: 1.0.0", AppResources.InfoOk), (alert.Title, alert.Message, alert.Cancel));
			}
		}

		[Fact]
		public async Task ConnectAlertsEachMistakeAndTheRightPinShowsMainPage()
		{
			using (var driver = new AppDriver())
			{
				var server = driver.StartServer();
				var unreachable = Saved("127.0.0.1", 1, "Spento");
				await driver.StartApp(unreachable, server);
				// The cases run in order. An empty PIN asks for one, "12a" is refused with
				// PinError, "99" is refused by the server, and the closed port gives
				// ConnectionError. Back returns to the list each time.
				foreach (var (target, pin, message) in new[] { (server, "", AppResources.PinRequest), (server, "12a", AppResources.PinError), (server, "99", AppResources.PinError), (unreachable, "1234", AppResources.ConnectionError) })
				{
					await driver.Connect(target, pin);
					var alert = NextDialog();
					Assert.Equal((AppResources.Error, message), (alert.Title, alert.Message));
					alert.SetResult(alert.Cancel);
					await OnMain(() => driver.Find<Button>(b => b.Text == AppResources.Back).SendClicked());
					Assert.Equal(AppResources.ServerList, driver.Current.Title);
				}
				// The first PIN frame the server saw is "99", so the empty PIN and "12a" never
				// left the app.
				Assert.Equal("99", driver.NextFrame("PIN"));

				await driver.Connect(server, "1234");
				await Until(() => driver.Current is MainPage, "MainPage shown");
				var saved = driver.Saved[0];
				// A successful connection saves the server at the top of the list together with
				// the PIN that worked.
				Assert.Equal((server.Port, "1234"), (saved.Port, saved.SavedPin));
			}
		}
	}
}

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Core;
using Newtonsoft.Json;
using RendaVel.Helpers;
using RendaVel.Host;
using RendaVel.Pages;
using RendaVel.Pages.Main;
using RendaVelServer;
using Xamarin.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RendaVel.Tests
{
	/// <summary>Starts App as the host does, beside the stand-in server, and acts as the user's finger.</summary>
	public sealed class AppDriver : IDisposable
	{
		/// <summary>
		/// Static because Page.DialogRequested is a static event subscribed to once. Each
		/// constructor empties the queue, so a test never sees an earlier test's alert.
		/// </summary>
		static readonly BlockingCollection<DialogArguments> dialogs = new BlockingCollection<DialogArguments>();

		static AppDriver()
		{
			Page.DialogRequested += (page, dialog) => dialogs.Add(dialog);
		}

		public readonly string DataFolder = Path.Combine(Path.GetTempPath(), "rv-data-" + Guid.NewGuid());
		public readonly BlockingCollection<string> Received = new BlockingCollection<string>();
		public BrakeTesterServer Server;
		public App App;

		public string AppFolder => Path.Combine(DataFolder, "RendaVel");

		public AppDriver()
		{
			// On Unix, .NET resolves LocalApplicationData from XDG_DATA_HOME, which makes the
			// app's data folder AppFolder.
			Environment.SetEnvironmentVariable("XDG_DATA_HOME", DataFolder);
			while (dialogs.TryTake(out _)) { }
			// App's static flags are reset, since an earlier test in the same process may have
			// changed them.
			App.EnableRefreshProbing = true;
			App.RequestUserInputInProgress = false;
		}

		/// <summary>A new start of the app, with these servers saved.</summary>
		public async Task StartApp(params ServerInfo[] saved)
		{
			// With no servers given, whatever Settings already holds is kept.
			if (saved.Length > 0)
				Settings.SetString("ServerInfoList", JsonConvert.SerializeObject(saved));
			App = await RendaVel.Host.Program.Start();
		}

		public static async Task<AppDriver> Start(params ServerInfo[] saved)
		{
			var driver = new AppDriver();
			await driver.StartApp(saved);
			return driver;
		}

		/// <summary>The stand-in brake tester, PIN 1234, archive version 3 holding two keys and a square.</summary>
		public ServerInfo StartServer(int port = 0)
		{
			var archive = Path.Combine(DataFolder, "tester");
			Directory.CreateDirectory(Path.Combine(archive, "pics", "keys"));
			Directory.CreateDirectory(Path.Combine(archive, "pics", "squares"));
			File.WriteAllBytes(Path.Combine(archive, "pics", "keys", "k1.png"), new byte[] { 1, 1 });
			File.WriteAllBytes(Path.Combine(archive, "pics", "keys", "k2.png"), new byte[] { 2, 2 });
			File.WriteAllBytes(Path.Combine(archive, "pics", "squares", "green_display.png"), new byte[] { 3 });
			// Port 0 lets the system pick a free port; the returned ServerInfo reads the real one
			// back through Server.Port.
			Server = new BrakeTesterServer(port, 1234, archive, 3);
			Server.FrameReceived += Received.Add;
			Server.Start();
			return new ServerInfo { IPAddress = "127.0.0.1", Port = Server.Port, Description = "Banco", ServerType = ServerType.Encrypted };
		}

		public void Dispose()
		{
			// Swaps in an empty page on the main thread and waits for that before stopping the
			// server.
			OnMain(() => App.MainPage = new ContentPage()).Wait();
			Server?.Stop();
		}

		public static Task<T> OnMain<T>(Func<T> action)
		{
			var done = new TaskCompletionSource<T>();
			Device.BeginInvokeOnMainThread(() =>
			{
				try { done.SetResult(action()); }
				catch (Exception e) { done.SetException(e); }
			});
			return done.Task;
		}

		public static Task OnMain(Action action) => OnMain(() => { action(); return true; });

		public static async Task Until(Func<bool> condition, string what)
		{
			// Up to 500 checks 20 ms apart, about ten seconds plus the main-thread round trips,
			// before the test fails.
			for (var i = 0; i < 500; i++)
			{
				if (await OnMain(condition))
					return;
				await Task.Delay(20);
			}
			Assert.Fail("never happened: " + what);
		}

		public static DialogArguments NextDialog()
		{
			// Waits up to ten seconds for an alert.
			Assert.True(dialogs.TryTake(out var dialog, 10000), "no alert shown");
			return dialog;
		}

		/// <summary>The next frame the server received with that code, skipping others.</summary>
		public string NextFrame(string code)
		{
			// Lines with other codes are consumed and lost. For example, asking for CAV when "CAV
			// 3" arrives returns "3", and a bare "NAA" returns an empty string.
			while (Received.TryTake(out var line, 10000))
				if (line.Split(' ')[0] == code)
					return line.Length > 4 ? line.Substring(4) : "";
			Assert.Fail("the server received no " + code);
			return null;
		}

		/// <summary>
		/// The topmost modal page if there is one, otherwise the visible page of a NavigationPage,
		/// otherwise the main page itself.
		/// </summary>
		public Page Current => App.MainPage.Navigation.ModalStack.LastOrDefault() ?? (App.MainPage as NavigationPage)?.CurrentPage ?? App.MainPage;

		/// <summary>
		/// Depth-first, with each element before its logical children.
		/// </summary>
		public static IEnumerable<Element> Tree(Element root) => new[] { root }.Concat(root.LogicalChildren.SelectMany(Tree));

		/// <summary>
		/// Searches only the current page's logical tree; a null match returns the first T.
		/// </summary>
		public T Find<T>(Func<T, bool> match = null) where T : Element
			=> Tree(Current).OfType<T>().FirstOrDefault(e => match == null || match(e));

		public ListView List => Find<ListView>();

		public List<ServerInfo> Saved => JsonConvert.DeserializeObject<List<ServerInfo>>(Settings.GetString("ServerInfoList", "[]"));

		/// <summary>Taps the server on the list, types the PIN and taps Connect.</summary>
		public async Task Connect(ServerInfo server, string pin)
		{
			await Until(() => List != null && List.Cells.Any(c => ((ServerInfo)c.BindingContext).Port == server.Port), "server listed");
			await OnMain(() => List.SendItemTapped(List.Cells.Select(c => c.BindingContext).First(i => ((ServerInfo)i).Port == server.Port)));
			await OnMain(() =>
			{
				Find<Entry>(e => e.IsPassword).Text = pin;
				Find<Button>(b => b.Text == AppResources.Connect).SendClicked();
			});
		}

		/// <summary>Connected with the right PIN, the archive downloaded and acknowledged: MainPage in view.</summary>
		public static async Task<(AppDriver, MainPage)> Connected()
		{
			var driver = new AppDriver();
			var server = driver.StartServer();
			await driver.StartApp(server);
			await driver.Connect(server, "1234");
			// Blocks until the server has received an NAA frame, skipping the PIN and version
			// frames that come before it.
			driver.NextFrame("NAA");
			return (driver, await OnMain(() => (MainPage)driver.Current));
		}

		/// <summary>
		/// The payload is serialised to JSON and sent as one line, CODE json, to the client that
		/// has given the right PIN.
		/// </summary>
		public void Send(string code, object payload) => Server.Send(code + " " + JsonConvert.SerializeObject(payload));
	}
}

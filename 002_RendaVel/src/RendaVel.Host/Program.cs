/*
 * Starts the app on a console host. Main answers dialogs from the console. Start sets up Forms and
 * the platform services and creates App on the main thread. Main then blocks until
 * AppService.Closed is signalled.
 */
using System;
using System.Threading.Tasks;
using Plugin.Permissions;
using RendaVel.Interface;
using RendaVel.Services;
using Xamarin.Forms;

namespace RendaVel.Host
{
	/// <summary>
	/// L'avvio dell'app, come la testa Android: piattaforma, servizi, App; risponde agli alert e ai menu
	/// </summary>
	public static class Program
	{
		public const double ScreenWidth = 1366;
		public const double ScreenHeight = 768;

		public static void Main(string[] args)
		{
			Page.DialogRequested += (page, dialog) =>
			{
				Console.WriteLine("[" + dialog.Title + "] " + (dialog.Message ?? string.Join(" | ", dialog.Buttons)));
				// An alert is answered at once with its cancel text. An action sheet waits for a
				// console line on a pool thread, so the main thread keeps running, and any trimmed
				// text typed is returned as the choice.
				if (dialog.Buttons == null)
				{
					dialog.SetResult(dialog.Cancel);
					return;
				}
				Console.WriteLine("(type an item, an empty line is " + dialog.Cancel + ")");
				Task.Run(() =>
				{
					var line = Console.ReadLine();
					dialog.SetResult(string.IsNullOrWhiteSpace(line) ? dialog.Cancel : line.Trim());
				});
			};
			Start().Wait();
			AppService.Closed.Wait();
		}

		/// <summary>
		/// Forms.Init come tablet Android 1366x768, i servizi della piattaforma, App creata e avviata sul main thread
		/// </summary>
		public static Task<App> Start()
		{
			Forms.Init(Device.Android, TargetIdiom.Tablet, ScreenWidth, ScreenHeight);
			DependencyService.Register<ISaveFile, SaveFile>();
			DependencyService.Register<IAppService, AppService>();
			DependencyService.Register<IIPAddressManager, IPAddressManager>();
			DependencyService.Register<ILocalize, Localize>();
			DependencyService.Register<IOrientationHelper, OrientationHelper>();
			CrossPermissions.Current = new DevicePermissions();
			AppService.Closed.Reset();

			var started = new TaskCompletionSource<App>();
			// Exceptions from the App constructor or from SendStart fault the returned task, so
			// Start().Wait() in Main rethrows them.
			Device.BeginInvokeOnMainThread(() =>
			{
				try
				{
					var app = new App();
					app.SendStart();
					started.SetResult(app);
				}
				catch (Exception e)
				{
					started.SetException(e);
				}
			});
			return started.Task;
		}
	}
}

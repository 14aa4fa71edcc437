/*
 * Starts the app: builds the static frame-image lists for the big and small meters, installs
 * app-wide Button and Label styles, sets up configuration and culture, and shows the server list
 * for the device's IP address. Pages talk to it through static fields. On resume, a Refresh
 * message is sent only while CurrentPage is "ServerList". RequestUserInputInProgress is cleared
 * whenever a RequestUserInput modal is popped.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using RendaVel.Interface;
using Client;
using Core;
using Core.Consts;

using Syncfusion.Licensing;

namespace RendaVel
{
	public class App : Application
	{
		/// <summary>
		/// Frame counts are the highest frame index, not list sizes: GetFotogramSources returns
		/// count+1 images, so 71 for big and 51 for small.
		/// </summary>
		private const int maxFotogramBIG = 70;
		private const int maxFotogramSMALL = 50;

        public static bool EnableRefreshProbing = true;
        public static string CurrentPage = "";
		public static bool ErrorNewArchive = false;
		public static bool RequestUserInputInProgress = false;
		/// <summary>
		/// Static, so it outlives a recreated App instance; the ContainsKey guards below stop a
		/// second Add of the same key, which would throw.
		/// </summary>
		public static Dictionary<Core.VMeterControl.VMeterSize, List<ImageSource>> VMeterUrl = new Dictionary<Core.VMeterControl.VMeterSize, List<ImageSource>>();

		public static double ScreenWidth;
		public static double ScreenHeight;
		public static double DeviceHeight;

		public static string OS => Device.RuntimePlatform;

		public static double StatusBarHeight;
		public static double SoftButtonsBarHeight;
		public App ()
		{
			Syncfusion.Licensing.SyncfusionLicenseProvider.RegisterLicense ("YOUR_SYNCFUSION_LICENSE_KEY");
			if (!VMeterUrl.ContainsKey (Core.VMeterControl.VMeterSize.Big)) {
				VMeterUrl.Add (Core.VMeterControl.VMeterSize.Big, GetFotogramSources (Consts.LatestVersionArchive + Consts.PathVMeter + "big/VMB", maxFotogramBIG));
			}
			if (!VMeterUrl.ContainsKey (Core.VMeterControl.VMeterSize.Small)) {
				VMeterUrl.Add (Core.VMeterControl.VMeterSize.Small, GetFotogramSources (Consts.LatestVersionArchive + Consts.PathVMeter + "small/VMS", maxFotogramSMALL));
			}


			// The null-conditional skips log creation when Get yields no ISaveFile implementation.
			Device.BeginInvokeOnMainThread(()=>DependencyService.Get<ISaveFile>()?.CreateLogFile()); 


            ModalPopped += App_ModalPopped;

            // Replaces any existing dictionary; the two styles are added without keys, so they act
            // as implicit styles for every Button and Label.
            Current.Resources = new ResourceDictionary();

			var buttonStyle = new Style(typeof(Button))
			{
				Setters = {
					new Setter { Property = Button.BackgroundColorProperty, Value = Color.FromRgb(230,73,55) },
					new Setter { Property = Button.BorderRadiusProperty, Value = 0 },
					new Setter { Property = Button.HeightRequestProperty, Value = 60 },
					new Setter { Property = Button.FontProperty, Value =Font.SystemFontOfSize(NamedSize.Large) },
					new Setter { Property = Button.TextColorProperty, Value = Color.White }
				}
			};
			var labelStyle = new Style (typeof(Label)) {
				Setters = {
					new Setter { Property = Label.FontProperty, Value =Font.SystemFontOfSize(NamedSize.Default) },
					new Setter { Property = Label.TextColorProperty, Value = Color.FromRgb(230,73,55) }
				}
			};

			Current.Resources.Add (buttonStyle);
			Current.Resources.Add (labelStyle);

			Client.Configuration.Initialize();
			var ipaddress = DependencyService.Get<RendaVel.Services.IIPAddressManager> ().GetIPAddress ();
			// Culture is taken from the platform everywhere except Windows Phone; OnResume repeats
			// this so a language change made while the app was in the background is picked up.
			if (Device.OS != TargetPlatform.WinPhone) {
				AppResources.Culture = DependencyService.Get<RendaVel.Services.ILocalize> ().GetCurrentCultureInfo ();
			}

			MainPage = GetServerListPage (ipaddress);
		}

		/// <summary>
		/// Le immagini dei fotogrammi 0..fotogrammi di un vmeter: path + "0000.png", "0001.png", ...
		/// </summary>
		public static List<ImageSource> GetFotogramSources (string path, int fotogrammi)
		{
			List<ImageSource> temp = new List<ImageSource> ();
			// Runs k = 0 through fotogrammi inclusive; for fotogrammi = 2 it requests
			// path0000.png, path0001.png and path0002.png, each mapped to a local path by
			// ISaveFile.GetPathImage.
			for (int k = 0; k < fotogrammi + 1; k++) {
				string frameUrl = path + k.ToString ("0000") + ".png";
				temp.Add (ImageSource.FromFile (DependencyService.Get<ISaveFile> ().GetPathImage (frameUrl)));
			}
			return temp;
		}

        private void App_ModalPopped(object sender, ModalPoppedEventArgs e)
        {
            // Exact type comparison, so a subclass of RequestUserInput would not clear the flag.
            if (e.Modal.GetType() == typeof(Pages.RequestUserInput))
            {
                RequestUserInputInProgress = false;
            }
        }

        public static Page GetServerListPage (String ipaddress){
			return new NavigationPage (new Pages.ServerList (ipaddress)) {
				BarBackgroundColor = Color.FromRgb (230, 73, 55),
				BarTextColor = Color.FromRgb (255, 255, 255)
			};
		}

		public static Page GetMainPage (Client.Client client){
			return new NavigationPage(new Pages.Main.MainPage(client));
		}


		protected override void OnStart ()
		{
		}

		protected override void OnSleep ()
		{
		}

		protected override void OnResume ()
		{
			if (Device.OS != TargetPlatform.WinPhone) {
				AppResources.Culture = DependencyService.Get<RendaVel.Services.ILocalize> ().GetCurrentCultureInfo ();
			}
            // Compared against the literal "ServerList"; other pages, such as AddNewServer, store
            // a localized title instead, so no refresh is sent while they are current.
            if (CurrentPage == "ServerList")
            {
                MessagingCenter.Send<string>("Refresh", Consts.Refresh);
            }
        }
	}
}

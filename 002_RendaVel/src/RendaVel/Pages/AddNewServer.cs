/*
 * Collects an IP address, port and description, and on Add saves a new encrypted ServerInfo at the
 * front of the JSON server list kept in Settings. Then it pops back to the previous page. Leaving
 * by Back, by a successful Add, or by any other way of disappearing sets App.EnableRefreshProbing
 * to false. AddisBusy keeps a second Add tap from running while the first is still awaiting.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using RendaVel.Helpers;
using Newtonsoft.Json;
using Core;
using Core.Consts;

namespace RendaVel.Pages
{
	public class AddNewServer : ContentPage
	{
		
		Entry ipServer;
		Entry port;
		Entry description;
		public bool AddisBusy;
		public AddNewServer ()
		{
            // Stores the localized title rather than "ServerList", so App.OnResume does not send
            // Refresh while this page is current.
            App.CurrentPage = AppResources.AddNewServer;
			var addButton = new Button ();
			var backButton = new Button ();

			var ipLabel = new Label {
				Text = AppResources.IpAdrress,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				FontAttributes=FontAttributes.Bold
			};
			// OnPlatform arguments are in iOS, Android, WinPhone order: a text keyboard on iOS, a
			// telephone keypad elsewhere.
			ipServer = new Entry {
				Placeholder = AppResources.IpRequest,
				Keyboard = Device.OnPlatform<Keyboard> (Keyboard.Text, Keyboard.Telephone, Keyboard.Telephone),
				HeightRequest=Device.OnPlatform(40,50,30)
			};

			var portLabel = new Label {
				Text = AppResources.Port,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				FontAttributes=FontAttributes.Bold
			};

			port = new Entry {
				Text=Consts.DefaultPort.ToString(),
				Placeholder = AppResources.PortRequest,
				Keyboard = Keyboard.Numeric,
				HeightRequest=Device.OnPlatform(40,50,30)
			};
			var descriptionLabel = new Label {
				Text = AppResources.DescriptionLAbel,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				FontAttributes=FontAttributes.Bold
			};
			description = new Entry {
				Placeholder = AppResources.DescriptionRequest,
				HeightRequest=Device.OnPlatform(40,50,25)
			};
			var contentView =new StackLayout{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Padding=new Thickness(10,5,10,5),
				Children={
					ipLabel,
					ipServer,
					portLabel,
					port,
					descriptionLabel,
					description,
				} 
			};
			addButton.Text = AppResources.Add;
			backButton.Text = AppResources.Back;
			addButton.Clicked += AddServer_Clicked;
			addButton.HorizontalOptions = LayoutOptions.FillAndExpand;
			backButton.Clicked += PopPage_Clicked;
			backButton.HorizontalOptions = LayoutOptions.FillAndExpand;
			var buttonContainer = new StackLayout {
				Padding = Device.OnPlatform (new Thickness (0),
					new Thickness (0),
					new Thickness (0)),
				Orientation=StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.EndAndExpand,
				Children={ backButton, addButton }
			};


			Content = new StackLayout {
				Padding=Device.OnPlatform(new Thickness(5),
					new Thickness(5),
					new Thickness(5)),
				Children = {
					contentView,
					buttonContainer
				}
			};

		}

		void PopPage_Clicked (object sender, EventArgs e)
		{
			App.EnableRefreshProbing = false;
			Navigation.PopAsync ();
		}
		private async void AddServer_Clicked (object sender, EventArgs e)
		{
			// The handler awaits, so without this flag a double tap could store the same server
			// twice.
			if (!AddisBusy) {
				AddisBusy = true;
				int portNumber=0;
				// Any text int.TryParse accepts passes, e.g. "8080". "80a" or an empty field shows
				// the WrongPort alert and stays on the page.
				bool validPort = int.TryParse(port.Text,out portNumber);
                if (validPort) {
					await AddServer (portNumber, ipServer.Text, description.Text);
					await Navigation.PopAsync ();
				} else {
					await DisplayAlert (
						AppResources.Error,
						AppResources.WrongPort,
						"Ok");
				}
				AddisBusy = false;
			}
		}
		/// <summary>
		/// Reads the whole stored list, prepends the new entry so the newest server is first, and
		/// writes the whole list back. A missing key or blank JSON starts from an empty list.
		/// Entries are not compared, so adding the same address twice stores two entries.
		/// </summary>
		async Task AddServer(int port, string ip, string description){
			ServerInfo server = new ServerInfo {
				Port = port,
				IPAddress = ip,
				Description=description,
				ServerType=ServerType.Encrypted
			};
			List<ServerInfo> temp = new List<ServerInfo> ();
			if (Settings.Contains (Consts.ServerInfoList)) {
				string json = Settings.GetString (Consts.ServerInfoList, null);
				if (!string.IsNullOrWhiteSpace (json)) {
					temp = JsonConvert.DeserializeObject<List<ServerInfo>> (json);
				}
			}
			temp.Insert(0, server);
			Settings.SetString (Consts.ServerInfoList, JsonConvert.SerializeObject (temp));
			App.EnableRefreshProbing = false;
		}
		protected override void OnAppearing ()
		{
			base.OnAppearing ();
			Title = AppResources.ServerInformation;
		}
		/// <summary>
		/// Also covers leaving through the navigation bar or hardware back, which bypass
		/// PopPage_Clicked.
		/// </summary>
		protected override void OnDisappearing ()
		{
			base.OnDisappearing ();
			App.EnableRefreshProbing = false;
		}
	}
}

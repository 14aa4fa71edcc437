/*
 * Lists servers and lets the user connect to one with a PIN. The list merges servers found by
 * network probing, through a TCP client, with servers saved as JSON in settings. The constructor
 * builds the list view and subscribes to refresh and remove messages, and OnAppearing creates a
 * fresh client and reloads through getServerList unless stopProbing is set. Tapping a row swaps
 * the page content for a connection form built by ConnectionView, and the back button restores the
 * saved list layout. The client's ValidationOk event saves the server with its PIN and replaces
 * the application's main page, while stopProbing, first and App.EnableRefreshProbing together
 * decide whether a reload probes or only reads saved servers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

using Xamarin.Forms;

using Syncfusion.SfGauge.XForms;

using RendaVel.ViewModels;
using Core;
using Core.Consts;
using Client;

using Plugin.Permissions.Abstractions;
using Plugin.Permissions;
using RendaVel.Services;
using Newtonsoft.Json;
using RendaVel.Helpers;
using System.Collections.ObjectModel;
using System.Windows.Input;
using RendaVel.Custom;

namespace RendaVel.Pages
{
    public class ServerList : ContentPage
    {
		#region FieldsProp
        /// <summary>
        /// Replaced on every OnAppearing and on every back press; ConnectionView attaches its event
        /// handlers to whichever instance is current at that moment.
        /// </summary>
        private Client.Client tcpClient;
        private ListView serverList;
        private List<ServerInfo> source;
        /// <summary>
        /// Holds the list layout so the connection form can replace Content and the back button and
        /// OnAppearing can put the list back.
        /// </summary>
        private View content;
        /// <summary>
        /// One indicator reused by every connection form; it is placed inside the port stack each
        /// time ConnectionView runs.
        /// </summary>
        private ActivityIndicator waitConnection = new ActivityIndicator();
        /// <summary>
        /// True until a load has run; with no saved list in settings, this is what makes the very
        /// first load probe.
        /// </summary>
        private bool first = true;
        /// <summary>
        /// Guards taps and clicks against reentry; it only stays set across an await inside the
        /// Connect handler, so elsewhere it is cleared before the handler returns.
        /// </summary>
        private bool isBusy = false;
        /// <summary>
        /// PIN text captured when Connect is pressed and written into settings by
        /// TcpClient_ValidationOk.
        /// </summary>
        private string okPin;
        /// <summary>
        /// Address handed to ProbingAsync on every probe.
        /// </summary>
        private string ipAddress = "";

        /// <summary>
        /// Set when leaving for AddNewServer or pressing Connect; OnAppearing then skips probing,
        /// and the final step of getServerList skips the list update and clears it.
        /// </summary>
        public bool stopProbing = false;
        public static object LockProbing = new object();

        /// <summary>
        /// Row last tapped, read later by TcpClient_ValidationOk to decide how to save it.
        /// </summary>
        private ServerInfo server;
        private static IAppService appService = DependencyService.Get<IAppService>();
		#endregion

        public ServerList()
        {

        }
        public ServerList(string ipaddress)
        {
            Title = AppResources.ServerList;
            App.CurrentPage = "ServerList";
            // Only the "Removed" payload reloads. Turning EnableRefreshProbing off first means
            // getServerList just reads settings, unless the saved list is the literal "[]", which
            // turns probing back on.
            MessagingCenter.Subscribe<string>(this, Consts.ServerRemove,async (si) =>
           {
               if (si == "Removed")
               {
                   App.EnableRefreshProbing = false;
                   serverList.IsRefreshing = false;
                   await getServerList();
               }
           });
            // Any payload on this message reloads the same way as a removal, without probing
            // unless the saved list is "[]".
            MessagingCenter.Subscribe<string>(this, Consts.Refresh, async si =>
            {
                App.EnableRefreshProbing = false;
                serverList.IsRefreshing = false;
                await getServerList();
            }
            );
            ipAddress = ipaddress;
            Button addServerButton = new Button()
            {
                Text = AppResources.AddServerLabel,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions =
                LayoutOptions.End
            };
            addServerButton.Clicked += AddServerBtn_Clicked;
            content = Content;
            StackLayout container = new StackLayout
            {

                Children = { addServerButton },
                Padding = Device.OnPlatform<Thickness>(new Thickness(5, 0, 5, 5), new Thickness(5, 0, 5, 5), new Thickness(5, 0, 5, 5))
            };
            serverList = new ListView();
            serverList.RowHeight = 80;
            serverList.IsPullToRefreshEnabled = true;
            serverList.ItemTemplate = new DataTemplate(typeof(ServerViewCell));
            serverList.ItemTapped += ServerList_ItemTapped;
            serverList.SeparatorColor = Color.FromHex("#C9C9C9");
            serverList.SeparatorVisibility = SeparatorVisibility.Default;
            serverList.VerticalOptions = LayoutOptions.FillAndExpand;
            // Pull-to-refresh does not touch EnableRefreshProbing, so whether it probes depends on
            // the value the previous load left, which is true after any load that found a saved
            // list.
            serverList.RefreshCommand = new Command(async () =>
            {
                await getServerList();
            });

            ToolbarItem item = new ToolbarItem();
            item.Text = AppResources.InfoVersion;
            ToolbarItems.Add(item);
            item.Clicked += InfoIcon_Clicked;


            // This layout is what content keeps; ConnectionView replaces Content and the back
            // button restores this object.
            content = new StackLayout()
            {
                Padding = Device.OnPlatform<Thickness>(new Thickness(0), new Thickness(0), new Thickness(0)),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children = { serverList, container }
            };
            Content = content;
        }

        

        private void InfoIcon_Clicked(object sender, EventArgs e)
        {
            string version = appService.Version;
            DisplayAlert(AppResources.AppName, "Version: " + version, AppResources.InfoOk);
        }
        protected async override void OnAppearing()
        {
            base.OnAppearing();
            // A new client per appearance means handlers attached in an earlier ConnectionView
            // stay on the old instance.
            tcpClient = new Client.Client(Configuration.Container);
            Title = AppResources.ServerList;
            // After AddNewServer or a Connect press, the list is rebuilt from settings alone.
            // stopProbing is not cleared here, so later appearances take this branch until a
            // getServerList run reaches its final step.
            if (!this.stopProbing)
            {
                await getServerList();
            }
            else
            {
                if (RendaVel.Helpers.Settings.Contains(Consts.ServerInfoList))
                {
                    List<Core.ServerInfo> serverAdded = JsonConvert.DeserializeObject<List<Core.ServerInfo>>(RendaVel.Helpers.Settings.GetString(Consts.ServerInfoList, null));
                    if (source != null && source.Count > 0)
                    {
                        // Removes every Auto entry, which includes the entries
                        // TcpClient_ValidationOk saved, so the saved list can be inserted again at
                        // the top without doubling.
                        source.RemoveAll(si => si.ServerType == ServerType.Auto);
                    }
                    if (serverAdded != null && serverAdded.Count > 0)
                    {
                        source.InsertRange(0, serverAdded);
                    }
                    App.EnableRefreshProbing = true;
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        serverList.ItemsSource = new ObservableCollection<ServerInfo>(source);
                        serverList.EndRefresh();
                    });
                }
            }
            // Puts the list back in case the connection form was showing when the page reappeared.
            Content = content;
        }

        /// <summary>
        /// ConnectionView is synchronous, so isBusy is cleared again before the handler returns.
        /// </summary>
        private void ServerList_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (!isBusy)
            {
                isBusy = true;
                ConnectionView((ServerInfo)e.Item);
                isBusy = false;
            }
        }

        private void AddServerBtn_Clicked(object sender, EventArgs e)
        {
            // The lock is on a static object but the flag belongs to this page instance.
            lock (LockProbing)
            {
                stopProbing = true;
            }
            if (!isBusy)
            {
                isBusy = true;
                content = Content;
                App.EnableRefreshProbing = false;
                // PushAsync is not awaited, so isBusy is cleared while navigation may still be in
                // progress.
                Navigation.PushAsync(new AddNewServer());
                isBusy = false;
                App.EnableRefreshProbing = false;

            }
        }

        /// <summary>
        /// Runs the load on a worker thread in stages: an optional probe, a probe on the very first
        /// load, then a merge with saved servers. Each UI change is marshalled to the main thread.
        /// For example, on a first launch with nothing saved, only the first-load probe runs, and
        /// the probed list is shown by the final block.
        /// </summary>
        private async Task getServerList()
        {
            this.source = await Task.Run(async () =>
            {
                var source = new List<ServerInfo>();
                List<ServerInfo> serverAdded = null;
                // A saved value of exactly "[]" means servers were saved and then all removed;
                // clearing first and enabling probing makes the next stage probe.
                if (RendaVel.Helpers.Settings.Contains(Consts.ServerInfoList) && source.Count ==0 && RendaVel.Helpers.Settings.GetString(Consts.ServerInfoList, null) == "[]")
                {
                    first = false;
                    App.EnableRefreshProbing = true; 
                }
                // Probes when refresh probing is on and the first load is over, and labels every
                // result with the probing text.
                if (App.EnableRefreshProbing && first == false)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        serverList.IsRefreshing = true;

                    });
                    source = await tcpClient.ProbingAsync(ipAddress);
                    foreach (var item in source)
                    {
                        item.Description = AppResources.Serverprobing;
                    }
                    first = false;
                }
                // Only the first load with no saved list reaches this branch; it then enables
                // refresh probing for later reloads.
                if (first && !RendaVel.Helpers.Settings.Contains(Consts.ServerInfoList))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        serverList.IsRefreshing = true;

                    });
                    source = await tcpClient.ProbingAsync(ipAddress);
                    foreach (var item in source)
                    {
                        // IsRefreshing is set by a queued main-thread call, so this check reads
                        // whatever value the list holds when the loop reaches it.
                        if (serverList.IsRefreshing)
						{
							item.Description = AppResources.Serverprobing;
                        }
					}
					first = false;
                    App.EnableRefreshProbing = true;
                }
                if (RendaVel.Helpers.Settings.Contains(Consts.ServerInfoList))
                {
                    serverAdded = JsonConvert.DeserializeObject<List<ServerInfo>>(RendaVel.Helpers.Settings.GetString(Consts.ServerInfoList, null));
                    if (source != null && source.Count > 0)
                    {
                        source.RemoveAll(si => si.ServerType == ServerType.Auto);
                        if (serverAdded != null && serverAdded.Count > 0)
                        {
                            source.RemoveAll(sp => serverAdded.Where(sa => sa.IPAddress == sp.IPAddress).Count() >0 && serverAdded.Where(sa => sa.IPAddress == sp.IPAddress).First()!=null); 
                        }
                    }
                    if (serverAdded != null && serverAdded.Count > 0)
                    {

                        source.InsertRange(0, serverAdded);
                    }
                    App.EnableRefreshProbing = true;
                    first = false;
                    // Items are shown here from the worker thread's result and may be assigned
                    // again by the final block below.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        serverList.ItemsSource = new ObservableCollection<ServerInfo>(source);
                        serverList.EndRefresh();
                    });
                }
                return source;

            });
            // When stopProbing is set, this update is skipped and the flag is cleared, so whatever
            // the merge stage showed stays on screen.
            Device.BeginInvokeOnMainThread(() =>
               {
                   if (!stopProbing)
				{
                       serverList.ItemsSource = new ObservableCollection<ServerInfo>(source);
                       serverList.EndRefresh();
                    
				}
                   else
                   {
                       stopProbing = false;
                   }
               });
        }

        /// <summary>
        /// Replaces the page content with a form showing the tapped server's address and port, a
        /// PIN entry, and Back and Connect buttons.
        /// </summary>
        private void ConnectionView(ServerInfo p)
        {
            server = p;
            Title = AppResources.ConnectionPageTitle;
            Button connection, back;

            Label ipAddress = new Label()
            {
                Text = AppResources.IpAdrress,
                TextColor = Color.FromRgb(104, 104, 104),
                FontSize = 18,
                FontAttributes = FontAttributes.Bold

            };
            Label ipAddressResult = new Label()
            {
                Text = p.IPAddress,
                TextColor = Color.FromRgb(230, 73, 55)
            };

            StackLayout ipAddr = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children = { ipAddress, ipAddressResult },
                Padding = new Thickness(10, 5, 10, 5)
            };

            Label port = new Label()
            {
                Text = AppResources.Port,
                FontSize = 18,
                TextColor = Color.FromRgb(104, 104, 104),
                FontAttributes = FontAttributes.Bold

            };
            Label portResult = new Label()
            {
                Text = p.Port.ToString(),
                TextColor = Color.FromRgb(230, 73, 55)
            };

            StackLayout prt = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children = { port, portResult, waitConnection },
                Padding = new Thickness(10, 5, 10, 5)
            };

            StackLayout ipPrt = new StackLayout()
            {

                Children = { ipAddr, prt }
            };

            Entry pin = new Entry
            {
                Placeholder = AppResources.PinRequest,
                IsPassword = true,
                Keyboard = Keyboard.Numeric,
                HeightRequest = Device.OnPlatform(40, 50, 25)

            };

            // Pre-fills the PIN stored for servers that earlier passed validation.
            if (p.SavedPin != null)
            {
                pin.Text = p.SavedPin;
            }
            else
            {
                pin.Text = "";
            }

            StackLayout pn = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children = { pin },
                Padding = new Thickness(10, 5, 10, 5)
            };


            // The outcome of a connect attempt arrives through these events rather than from the
            // awaited calls.
            tcpClient.ValidationOk += TcpClient_ValidationOk;
            tcpClient.WrongPIN += TcpClient_WrongPIN;
            connection = new Button()
            {
                Text = AppResources.Connect,
                HorizontalOptions = LayoutOptions.FillAndExpand,

            };

            // Connect opens the connection first and only then parses the PIN. Setting stopProbing
            // makes the next OnAppearing and getServerList final step leave the list untouched.
            connection.Clicked += async (s, e) =>
            {
                
                okPin = pin.Text;
                stopProbing = true;
                Xamarin.Insights.Track("Connect to Server started");
                // The indicator starts before the isBusy check, and the finally block that stops
                // it runs only when this click was allowed through.
                waitConnection.Color = Color.Red;
                waitConnection.IsRunning = true;
                if (!isBusy)
                {
                    isBusy = true;
                    try
                    {
                        // For example, "0123" parses to 123 and is sent, while "12a" fails to
                        // parse and shows the PIN error after the connection is already open.
                        if (pin.Text.Length > 0)
                        {
                            await tcpClient.ConnectAsync(p.IPAddress, p.Port);

                            int val = 0;
                            if (int.TryParse(pin.Text, out val))
                            {
                                await tcpClient.SendPINCommandAsync(val);
                            }
                            else
                            {

                                await DisplayAlert(AppResources.Error, AppResources.PinError, "Ok");
                            }
                        }
                        else
                        {
                            await DisplayAlert(AppResources.Error, AppResources.PinRequest, "Ok");
                        }
                    }
                    catch
                    {
                        // Any exception from connecting or sending the PIN ends up as the generic
                        // connection error alert.
                        await DisplayAlert(AppResources.Error, AppResources.ConnectionError, "Ok");
                    }
                    finally
                    {
                        isBusy = false;
                        waitConnection.IsRunning = false;
                    }
                }


            };
            back = new Button()
            {
                Text = AppResources.Back,
                HorizontalOptions = LayoutOptions.FillAndExpand

            };
            back.Clicked += (a, c) =>
            {
                if (!isBusy)
                {
                    isBusy = true;
                    Title = AppResources.ServerList;
                    Content = content;
                    isBusy = false;

                }
                // Runs even when busy, replacing the client, including one that is already
                // connected, with a fresh one that has no handlers attached.
                tcpClient = new Client.Client(Configuration.Container);
            };
            StackLayout container = new StackLayout
            {
                Padding = Device.OnPlatform<Thickness>(new Thickness(0, 0, 0, 0), new Thickness(0, 0, 0, 0), new Thickness(0, 0, 0, 0)),
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand,
                Children = { back, connection }
            };

            Content = new StackLayout
            {
                Padding = Device.OnPlatform<Thickness>(new Thickness(5, 5, 5, 5), new Thickness(5, 5, 5, 5), new Thickness(5, 5, 5, 5)),
                Children = { ipPrt, pn, container }
            };


        }


        /// <summary>
        /// Saves the validated server as Auto with its PIN at the head of the saved list, then
        /// opens the main page with the connected client. It can be raised off the UI thread, which
        /// is why the page switch is marshalled.
        /// </summary>
        private void TcpClient_ValidationOk()
        {
            try
            {
                Xamarin.Insights.Track("Validation OK");
                // A manual server is saved with its PIN unless List.Contains, which uses
                // ServerInfo's Equals, finds an equal entry already saved.
                if (server.ServerType == ServerType.Manual)
                {
                    ServerInfo serverConfirmed = new ServerInfo() { Port = server.Port, IPAddress = server.IPAddress, Description = server.Description, ServerType = ServerType.Auto, SavedPin = okPin };
                    List<ServerInfo> listaServer = new List<ServerInfo>();
                    if (RendaVel.Helpers.Settings.Contains(Consts.ServerInfoList))
                    {

                        listaServer = JsonConvert.DeserializeObject<List<ServerInfo>>(RendaVel.Helpers.Settings.GetString(Consts.ServerInfoList, null));

                    }
                    if (!listaServer.Contains(serverConfirmed))
                    {
                        listaServer.Insert(0, serverConfirmed);
                    }
                    RendaVel.Helpers.Settings.SetString(Consts.ServerInfoList, JsonConvert.SerializeObject(listaServer));
                }
                else
                {
                    // For other servers, saved entries with the same IP are removed first, then
                    // the list is read again and the server is inserted with the PIN only if no
                    // equal entry remains.
                    if (RendaVel.Helpers.Settings.Contains(Consts.ServerInfoList))
                    {

                        List<ServerInfo> listaTemp = JsonConvert.DeserializeObject<List<ServerInfo>>(RendaVel.Helpers.Settings.GetString(Consts.ServerInfoList, null));
                        listaTemp.RemoveAll(si2 => si2.IPAddress == server.IPAddress);
                        RendaVel.Helpers.Settings.SetString(Consts.ServerInfoList, JsonConvert.SerializeObject(listaTemp));

                    }
                    ServerInfo serverConfirmed = new ServerInfo() { Port = server.Port, IPAddress = server.IPAddress, Description = server.Description, ServerType = ServerType.Auto };
                    List<ServerInfo> listaServer = new List<ServerInfo>();
                    if (RendaVel.Helpers.Settings.Contains(Consts.ServerInfoList))
                    {

                        listaServer = JsonConvert.DeserializeObject<List<ServerInfo>>(RendaVel.Helpers.Settings.GetString(Consts.ServerInfoList, null));

                    }
                    if (!listaServer.Contains(serverConfirmed))
                    {
                        serverConfirmed.SavedPin = okPin;
                        listaServer.Insert(0, serverConfirmed);
                    }
                    RendaVel.Helpers.Settings.SetString(Consts.ServerInfoList, JsonConvert.SerializeObject(listaServer));
                }

                Device.BeginInvokeOnMainThread(() =>
                   {
                       Xamarin.Insights.Track("Start MainPage");
                       // The client that passed validation is handed to the main page; this page
                       // is no longer the application's root.
                       Application.Current.MainPage = App.GetMainPage(tcpClient);
                   });


            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Raised by the client after a rejected PIN; the alert is queued on the main thread.
        /// </summary>
        private void TcpClient_WrongPIN()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                DisplayAlert(AppResources.Error, AppResources.PinError, "OK");
            });

        }
    }
}

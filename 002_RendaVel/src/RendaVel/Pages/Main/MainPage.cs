/*
 * Runs the main remote-control screen. It shows a waiting view while the image archive version is
 * checked and a new archive is saved, then displays the layouts the server sends and keeps their
 * values current. Client events arrive off the UI thread. Their handlers only store the latest
 * layout, control values, main buttons and menu items in lock-guarded fields and do not touch the
 * visible page. A cancellable loop started in OnAppearing wakes every 20 ms and calls
 * refreshLastNewValue, which swaps in a pending layout and applies the buffered data on the main
 * thread. A connection error, a denied storage permission or a failed archive save stops the loop
 * and returns the app to the server list page.
 */
using System;
using System.Threading.Tasks;
using Xamarin;
using Xamarin.Forms;
using RendaVel.Interface;
using RendaVel.Layouts;
using Client;
using Core;
using Core.Consts;
using System.Collections.Generic;
using System.Threading;
using System.Linq;
using RendaVel.Controls;
using Newtonsoft.Json;
using RendaVel.Services;
using RendaVel.Helpers;
using Point = Xamarin.Forms.Point;

namespace RendaVel.Pages.Main
{
    public class MainPage : MR.Gestures.ContentPage
    {
        /// <summary>
        /// These lock objects are static, so every MainPage instance shares them. _lockObject only
        /// guards writes to _uiInProgress.
        /// </summary>
        private static readonly object _lockObject = new object();
        private static readonly object _lockLastButtons = new object();
        private static readonly object _lockLastMenuItems = new object();
        private static readonly object _lockUIInProgress = new object();
        private static readonly object _lockLastProps = new object();

        /// <summary>
        /// These two locks guard the layoutToSet and layoutMain properties. Those properties are
        /// written by MyClient_SetLayout and read by setLayoutCurrent.
        /// </summary>
        private static readonly object _lockLayoutToSet = new object();
        private static readonly object _lockLayoutMain = new object();

        /// <summary>
        /// This is the root layout built for each server layout. It holds the rendered layout
        /// filling the page and, on top of it, the main button container.
        /// </summary>
        private RelativeLayout _layoutMain = null;
        protected RelativeLayout layoutMain
        {
            get
            {
                lock (_lockLayoutMain)
                {
                    return _layoutMain;
                }
            }
            set
            {
                lock (_lockLayoutMain)
                {
                    _layoutMain = value;
                }
            }
        }

        /// <summary>
        /// The connection whose events drive this page and through which acknowledgements are sent.
        /// stopThread can disconnect it.
        /// </summary>
        Client.Client myClient = null;
        /// <summary>
        /// The layout that was last completed. It is handed to each RequestUserInput dialog.
        /// </summary>
        BaseLayout CurrentLayout = null;

        /// <summary>
        /// The most recently built layout. updateLastNewValue and the menu update in
        /// refreshLastNewValue apply buffered data to it.
        /// </summary>
        BaseLayout layoutToRender = null;
        ActivityIndicator indicator = null;
        Label activityLabel;

        /// <summary>
        /// Created lazily by startRefreshUI and then reused. Cancelling it ends the ScheduleRefresh
        /// loop.
        /// </summary>
        CancellableExecutor taskRefresh = null;

        /// <summary>
        /// Static, so one in-progress flag is shared by all instances. It is set while a UI pass or
        /// a content swap runs under _lockUIInProgress.
        /// </summary>
        private static bool _uiInProgress = false;
        /// <summary>
        /// Stays true until the first layout has been built. On a tablet, that first layout makes
        /// the button container visible.
        /// </summary>
        private bool first = true;
        public static bool UIInProgress
        {
            get
            {
                return _uiInProgress;
            }
            set
            {
                lock (_lockObject)
                {
                    _uiInProgress = value;
                }
            }
        }

        /// <summary>
        /// A button set waiting to be applied. refreshLastNewValue clears it after copying it,
        /// while mainButtons keeps the latest set so a rebuilt layout can read its container
        /// position.
        /// </summary>
        MainButtons lastMainButtons = null;

        MainButtons mainButtons = null;
        /// <summary>
        /// Kept after it is applied. It is compared by reference with the layout's
        /// menuItemsFromMainPage, so the same list object is not applied twice.
        /// </summary>
        List<Core.MenuItem> lastMenuItems { get; set; } = null;

        /// <summary>
        /// A buffer of pending control values keyed by IdControl. A later value for the same
        /// control replaces the earlier one, so each tick applies only the newest value per
        /// control. cloneLastProps empties it.
        /// </summary>
        Dictionary<string, ControlProperties> lastProps = new Dictionary<string, ControlProperties>();

        private RelativeLayout _layoutToSet;
        /// <summary>
        /// A built layout that is waiting to be shown. While it is non-null, the next refresh tick
        /// makes it the page content and then clears it.
        /// </summary>
        protected RelativeLayout layoutToSet
        {
            get
            {
                lock (_lockLayoutToSet)
                {
                    return _layoutToSet;
                }
            }
            set
            {
                lock (_lockLayoutToSet)
                {
                    _layoutToSet = value;
                }
            }

        }
        /// <summary>
        /// Replaced by a new container for every layout. The visibility of the old container is
        /// carried over to the new one.
        /// </summary>
        public MainButtonContainer MainButtonContainer;
        /// <summary>
        /// Ferma il thread di refresh della UI
        /// </summary>
        private void stopThread(bool disconnect = true)
        {
            // Cancel signals the token that ScheduleRefresh checks on each pass, so the loop ends
            // after at most one more 20 ms wait. With disconnect false the connection stays open
            // and the loop is only paused.
            if (taskRefresh != null)
            {
                taskRefresh.Cancel();
            }
            if (disconnect)
            {
                myClient.Disconnect();
            }
        }

        /// <summary>
        /// Chiude l'applicazione
        /// </summary>
        public void closeApplication()
        {
            // The loop is stopped and the client disconnected before the platform close is queued
            // on the main thread.
            stopThread();
            Device.BeginInvokeOnMainThread(() =>
            {
                DependencyService.Get<IAppService>().Close();
            });
        }

        /// <summary>
        /// Mostra la lista dei server()
        /// </summary>
        public void serverList()
        {

                // The loop is stopped and the client disconnected before the server list page,
                // built for the device IP, replaces the app's main page.
                stopThread();

                Device.BeginInvokeOnMainThread(() =>
                {
                    var ip = DependencyService.Get<IIPAddressManager>().GetIPAddress();
                    App.Current.MainPage = App.GetServerListPage(ip);
                });

        }



        /// <summary>
        /// The constructor builds the waiting view, subscribes to the client events and starts the
        /// archive version check. Layouts come later through MyClient_SetLayout.
        /// </summary>
        public MainPage(Client.Client tcpClient)
        {
            Insights.Track("MainPage created");
            this.SizeChanged += OnSizeChanged;
            myClient = tcpClient;
            indicator = new ActivityIndicator
            {
                IsRunning = true,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
            };
            var waitLayout = new RelativeLayout()
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill
            };
            var activityLabelLayout = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Children =
                {
                    (activityLabel = new Label()
                    {
                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                        HorizontalTextAlignment = TextAlignment.Center,
                        Text = "Download archivio immagini in corso..."
                    })
                }
            };
            
            // The indicator is centered by subtracting half its own size from the parent's
            // midpoint. For example, a parent 800 wide and an indicator 40 wide give x = 380.
            waitLayout.Children.Add(indicator,
                Constraint.RelativeToParent((p) => { return p.Width / 2 - indicator.Width / 2; }),
                Constraint.RelativeToParent((p) => { return p.Height / 2 - indicator.Height / 2 ; }));
            // The label band starts 4 from the left, is 8 narrower than the parent to leave 4 on
            // each side, sits 50 below the indicator's bottom and is 80 high.
            waitLayout.Children.Add(activityLabelLayout,Constraint.Constant(4), Constraint.RelativeToView(indicator, (parent, v) => { return v.Y + v.Height + 50; }), Constraint.RelativeToParent((parent) => { return parent.Width-8; }), Constraint.Constant(80));

            waitLayout.BackgroundColor = Xamarin.Forms.Color.Aqua;
            indicator.Color = Color.Black;
            NavigationPage.SetHasNavigationBar(this, false);
            // The 20 top padding on iOS tablets is matched by the 20 subtracted from the bottom
            // button container's top in MyClient_SetLayout.
            if (Device.OS == TargetPlatform.iOS && Device.Idiom == TargetIdiom.Tablet)
            {
                this.Padding = new Thickness(0, 20, 0, 0);
            }

            // This first container is hidden and placed at the bottom. Only its IsVisible value is
            // passed on to the container created for each layout.
            MainButtonContainer = new MainButtonContainer(myClient, false, MainButtons.Position.Bottom);

            // The waiting view stays as content until setLayoutCurrent swaps in the first built
            // layout.
            Content = waitLayout;
            // SetRequestUserInput is not subscribed here. MyClient_SetLayout adds it only after a
            // layout exists to pass to the dialog.
            myClient.SetLayout += MyClient_SetLayout;
            myClient.NewArchive += MyClient_NewArchive;
            myClient.SetMenuItem += MyClient_SetMenuItem;
            myClient.Error += MyClient_Error;
            myClient.DownloadProgress += MyClient_DownloadProgress;
            myClient.SetMainButton += MyClient_SetMainButton;
            myClient.SetNewValue += MyClient_SetNewValue;

            // The stored archive version is sent, or -1 when none has been saved yet, for example
            // on first run. The task is started without being awaited, so the constructor returns
            // at once.
            Task.Factory.StartNew(async () =>
            {
                Insights.Track("MainPage Constructor Task.Factory.StartNew started");
                int ver = -1;
                if (Settings.Contains(Consts.LatestVersionArchive))
                {
                    ver = Settings.GetInt(Consts.LatestVersionArchive, ver);
                }
                await myClient.SendCheckZipVersionAsync(ver);
            }, TaskCreationOptions.PreferFairness);
        }

        /// <summary>
        /// Progress is formatted as the localized form of "Download position of total bytes". The
        /// text is set on the main thread because the client raises this event off it.
        /// </summary>
        private void MyClient_DownloadProgress(long total, long position)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                activityLabel.Text = AppResources.Download + " " + position.ToString() + " " + AppResources.of + " " + total.ToString() + " " + AppResources.bytes;
            });


        }

        /// <summary>
        /// The set is stored twice. mainButtons remembers it for positioning the next container,
        /// and lastMainButtons queues it for refreshLastNewValue to apply.
        /// </summary>
        private void MyClient_SetMainButton(MainButtons mainButtons)
        {
            this.mainButtons = mainButtons;
            lock (_lockLastButtons)
            {
                this.lastMainButtons = this.mainButtons;
            }
        }

        /// <summary>
        /// The handler unsubscribes itself first, so later Error events from this client show no
        /// further alerts. It also resets RequestUserInputInProgress so that dialogs can open again
        /// after reconnecting.
        /// </summary>
        private void MyClient_Error()
        {
            this.myClient.Error -= MyClient_Error;
            App.RequestUserInputInProgress = false;
            var msg = AppResources.ConnectionError;
            var title = AppResources.Error;
            stopThread();
            Device.BeginInvokeOnMainThread(async () =>
            {
                await DisplayAlert(title, msg, "ok");
                var ip = DependencyService.Get<IIPAddressManager>().GetIPAddress();
                App.Current.MainPage = App.GetServerListPage(ip);
            });

        }

        /// <summary>
        /// The list is only stored here. refreshLastNewValue applies it to the current layout on a
        /// later tick.
        /// </summary>
        private void MyClient_SetMenuItem(List<Core.MenuItem> menuItems)
        {
            lock (_lockLastMenuItems)
            {
                this.lastMenuItems = menuItems;
            }
        }

        /// <summary>
        /// Handles a new image archive. It needs storage permission, saves the zip through the
        /// platform service, records the version and acknowledges the server. On failure it shows
        /// an error and returns to the server list.
        /// </summary>
        private async void MyClient_NewArchive(int versione, byte[] zip)
        {


            // Without storage permission nothing is saved. The alert is followed by serverList,
            // which stops the loop and disconnects.
            if (await Permissions.CheckPermissions(Permissions.AppPermission.Storage))
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Download progress is unsubscribed so that late progress events cannot
                    // overwrite the save message.
                    myClient.DownloadProgress -= MyClient_DownloadProgress;
                    activityLabel.Text = AppResources.SaveZip;
                });

                ISaveFile ServiceFile = DependencyService.Get<ISaveFile>();
                // The progress handler is attached only around SaveZipFile, so the shared service
                // stops reporting to this page once the save returns.
                ServiceFile.SaveZipProgress += ServiceFile_SaveZipProgress;
                var saved = ServiceFile.SaveZipFile(Consts.ArchiveZipFileName, zip);
                ServiceFile.SaveZipProgress -= ServiceFile_SaveZipProgress;
                if (saved)
                {

                    // The stored version is what the constructor sends on the next connection.
                    // With it, an archive already saved is not requested again.
                    Settings.Remove(Consts.LatestVersionArchive);
                    Settings.SetInt(Consts.LatestVersionArchive, versione);
                    App.ErrorNewArchive = false;

                    await this.myClient.SendNewArchiveArrived();
                }
                else
                {
                    // App.ErrorNewArchive records the failed save for the rest of the app. The
                    // alert and the page switch then run on the main thread.
                    App.ErrorNewArchive = true;
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await DisplayAlert(AppResources.Error, AppResources.ArchiveError, "Ok");
                        string ip = DependencyService.Get<IIPAddressManager>().GetIPAddress();
                        Xamarin.Forms.Application.Current.MainPage = App.GetServerListPage(ip);
                        Logger.WriteLine($"[MainPage] MyClient_NewArchive [ERROR] Errore aggiornamento archivio ");
                    });

                }
            }
            else
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await DisplayAlert(AppResources.PermissionStorageTitle, AppResources.PermissionStorageUnzip, "Ok");
                    serverList();
                });
                return;
               
            }
        }

        /// <summary>
        /// Progress reported for a name ending in .zip, compared case-insensitively, shows the save
        /// message. Any other name shows extraction counts, for example "extracting 3 of 10".
        /// </summary>
        private void ServiceFile_SaveZipProgress(string file, long total, long position)
        {

            Device.BeginInvokeOnMainThread(() =>
            {
                if (file.ToLower().EndsWith(".zip"))
                {
                    activityLabel.Text = AppResources.SaveZip;
                }
                else
                {
                    activityLabel.Text = AppResources.extracting + " " + position.ToString() + " " + AppResources.of + " " + total.ToString();
                }


            });
        }

        /// <summary>
        /// Only one input dialog is opened at a time. The app-wide flag is set before the modal is
        /// pushed, and further requests are logged and ignored while it is set. In this page, only
        /// MyClient_Error clears the flag.
        /// </summary>
        private void MyClient_SetRequestUserInput(UserInput userInput)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                Logger.WriteLine($"[MainPage] MyClient_SetRequestUserInput [INFO] User input");
                
                if (!App.RequestUserInputInProgress)
                {
                    App.RequestUserInputInProgress = true;
                    RequestUserInput requestUserInput = new RequestUserInput(userInput, myClient,CurrentLayout);
                    await Navigation.PushModalAsync(requestUserInput);
                }
                else
                {
                    Logger.WriteLine($"[MainPage] MyClient_SetRequestUserInput [INFO] User input in Progress! Do Nothing!");

                }
            });


        }

        /// <summary>
        /// Incoming values are buffered, not applied. The dictionary is changed on the main thread
        /// inside _lockLastProps, and any exception is logged instead of being raised into the
        /// dispatcher.
        /// </summary>
        private void MyClient_SetNewValue(ControlProperties props)
        {
            
            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    lock (_lockLastProps)
                    {
                        Logger.WriteLine("[MainPage] MyClient_SetNewValue [INFO]");
                        // An existing entry is overwritten, so a burst of updates to one control
                        // between ticks leaves only the last one.
                        if (lastProps.ContainsKey(props.IdControl))
                        {
                            Logger.WriteLine("[MainPage] MyClient_SetNewValue lastProps[props.IdControl] = " + props.IdControl);
                            Logger.WriteLine("[MainPage] MyClient_SetNewValue props = ",props);
                            lastProps[props.IdControl] = props;
                        }
                        else
                        {
                            Logger.WriteLine("[MainPage] MyClient_SetNewValue lastProps.Add  " + props.IdControl);
                            Logger.WriteLine("[MainPage] MyClient_SetNewValue props = ", props);
                            lastProps.Add(props.IdControl, props);
                        }
                    }

                }
                catch (Exception ex)
                {
                    Logger.WriteLine("[MainPage] MyClient_SetNewValue [EXCEPTION]",ex);
                }
            });
        }

        /// <summary>
        /// Applies each buffered value to the current layout. A value with an Image goes to the
        /// remote control of an ImageLayout. Otherwise a ControlsLayout updates the matching
        /// control. With no layout, or a layout of another type, the value is dropped. GetType is
        /// compared with the exact type, so subclasses do not match.
        /// </summary>
        private void updateLastNewValue(Dictionary<string, ControlProperties> props)
        { 
                try
                {
                    foreach (var p in props)
                    {
                        Logger.WriteLine("[MainPage] props.Count: " + props.Count.ToString());
                        var prop = p.Value;
                        if (prop.Image != null && layoutToRender != null && layoutToRender.GetType() == typeof(ImageLayout) && ((ImageLayout)layoutToRender).RemoteControl != null)
                        {
                            var imgLayout = (ImageLayout)layoutToRender;
                            Logger.WriteLine($"[MainPage] updateLastNewValue");
                            imgLayout.RemoteControl.UpdateImage(prop);
                        }
                        else if (layoutToRender != null && layoutToRender.GetType() == typeof(ControlsLayout))
                        {
                            var controlLayout = (ControlsLayout)layoutToRender;
                            Logger.WriteLine($"[MainPage] updateLastNewValue");
                            controlLayout.UpdateValue(prop);
                        }
                        Logger.WriteLine($"[MainPage] updateLastNewValue: ", prop);
                    }
                }
                catch (Exception ex)
                {
                    Logger.WriteLine($"[MainPage] updateLastNewValue ex: ", ex);
                }
        }

        /// <summary>
        /// Builds the UI tree for a server layout on the main thread but does not show it. The
        /// result is left in layoutToSet for the refresh loop to swap in. The server is then told
        /// the layout arrived.
        /// </summary>
        private void MyClient_SetLayout(Core.Layout layout)
        {

            Logger.WriteLine($"[MainPage] SetLayout: ", layout);
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    Logger.WriteLine("[MainPage] MyClient_SetLayout [INFO] Inviato nuovo layout");
                    activityLabel.Text = AppResources.preparing;
                    // User-input requests are detached while the layout is rebuilt. They are
                    // attached again only after CurrentLayout points to the new layout, so each
                    // dialog gets the layout that is actually shown.
                    myClient.SetRequestUserInput -= MyClient_SetRequestUserInput;
                    if (Device.Idiom == TargetIdiom.Tablet && first)
                    {
                        MainButtonContainer.IsVisible = true;
                    }
                    else
                    {
                        if (!MainButtonContainer.IsVisible)
                            MainButtonContainer.IsVisible = false;
                    }

                    // A layout with a main remote background control becomes an ImageLayout with
                    // that single control at the origin. Any other layout becomes a ControlsLayout
                    // filled with its control groups.
                    if (layout.MainRemoteBackgroundControl != null)
                    {
                        Logger.WriteLine("[MainPage] MyClient_SetLayout [INFO] RemoteBackgroundControl");
                        layoutToRender = new ImageLayout(myClient, layout.IdLayout, layout.MainRemoteBackgroundControl.IdControl, layout.MainRemoteBackgroundControl, layout.FillerBandColor);
                        ((ImageLayout)layoutToRender).RemoteControl = new UIRemoteBackgroundControl(layout.MainRemoteBackgroundControl);
                        ((ImageLayout)layoutToRender).Children.Add(((ImageLayout)layoutToRender).RemoteControl, new Point(0, 0));

                    }
                    else
                    {
                        layoutToRender = new ControlsLayout(myClient, layout.IdLayout, layout.FillerBandColor);
                        // The filler band color is the background shown wherever the controls do
                        // not cover the layout.
                        layoutToRender.BackgroundColor = Color.FromRgb(layout.FillerBandColor.r, layout.FillerBandColor.g, layout.FillerBandColor.b);
                        
                        // Each control group is built only when it is non-null and non-empty.
                        // Every control is placed at its own scaled rectangle.
                        if ((layout.BaseControls != null) && (layout.BaseControls.Count > 0))
                        {
                            Logger.WriteLine("[MainPage] MyClient_SetLayout [INFO] BaseControl layout");

                            layoutToRender.Controls = new UIBaseControls(layout.BaseControls, myClient);

                            foreach (UIBaseControl c in layoutToRender.Controls)
                            {
                                layoutToRender.Children.Add(c, new Rectangle(c.ScaledX, c.ScaledY, c.ScaledWidth, c.ScaledHeight));
                            }
                        }

                        if ((layout.NumberImageControls != null) && (layout.NumberImageControls.Count > 0))
                        {
                            Logger.WriteLine("[MainPage] MyClient_SetLayout [INFO] NumberImageControls layout");

                            ((ControlsLayout)layoutToRender).ControlsNumber = new UINumberImageControls(layout.NumberImageControls, myClient);
                            foreach (UINumberImageControl c in ((ControlsLayout)layoutToRender).ControlsNumber)
                            {
                                layoutToRender.Children.Add(c, new Rectangle(c.ScaledX, c.ScaledY, c.ScaledWidth, c.ScaledHeight));
                            }

                        }
                        if ((layout.VMeterControls != null) && (layout.VMeterControls.Count > 0))
                        {
                            Logger.WriteLine("[MainPage] MyClient_SetLayout [INFO] VmeterControls Layout");
                            ((ControlsLayout)layoutToRender).ControlsVMeter = new UIVMeterControls(layout.VMeterControls, myClient, ((ControlsLayout)layoutToRender));

                            foreach (UIVMeterControl c in ((ControlsLayout)layoutToRender).ControlsVMeter)
                            {
                                layoutToRender.Children.Add(c, new Rectangle(c.ScaledX, c.ScaledY, c.ScaledWidth, c.ScaledHeight));
                            }
                        }

                        if ((layout.GaugeControls != null) && (layout.GaugeControls.Count > 0))
                        {
                            Logger.WriteLine("[MainPage] MyClient_SetLayout [INFO] GaugeControls Layout");
                            ((ControlsLayout)layoutToRender).ControlsGauge = new UIGaugeControls(layout.GaugeControls, myClient, ((ControlsLayout)layoutToRender));

                            foreach (UIGaugeControl c in ((ControlsLayout)layoutToRender).ControlsGauge)
                            {
                                layoutToRender.Children.Add(c, new Rectangle(c.ScaledX, c.ScaledY, c.ScaledWidth, c.ScaledHeight));
                            }
                        }
                    }
                    // A fresh root is created for every layout. Its first child is constrained to
                    // the parent's full bounds.
                    layoutMain = new MR.Gestures.RelativeLayout();
                    layoutMain.Children.Add(layoutToRender, Constraint.RelativeToParent((parent) => { return parent.X; }), Constraint.RelativeToParent((parent) => { return parent.Y; }), Constraint.RelativeToParent((parent) => { return parent.Width; }), Constraint.RelativeToParent((parent) => { return parent.Height; }));

                    // Without a received button set, the container goes at the bottom.
                    var pos = (mainButtons!=null) ? mainButtons.PositionContainer : MainButtons.Position.Bottom;
                    // The new container takes its visibility from the previous one, so a container
                    // hidden or shown earlier stays that way.
                    MainButtonContainer = new MainButtonContainer(myClient, MainButtonContainer.IsVisible, pos);
                    // Calling the handler again queues the stored buttons in lastMainButtons. The
                    // new container then receives them on the next refresh tick.
                    if (mainButtons != null)
                        MyClient_SetMainButton(mainButtons);

                    first = false;
                    double widthMB = 0;
                    double heightMB = 0;
                    Constraint x = null;
                    Constraint y = null;

                    // Bottom: the container spans the screen width and its top is the layout's
                    // bottom minus its height. For example, a bottom of 768 and a height of 80
                    // give 688, or 668 on an iOS tablet. Left puts it at the layout's top-left
                    // corner. Right aligns its right edge with the layout's right edge.
                    switch (MainButtonContainer.PositionContainer)
                    {
                        case MainButtons.Position.Bottom:
                            widthMB = App.ScreenWidth;
                            heightMB = MainButtonContainer.HeightRequest;
                            x = Constraint.Constant(0);
                            y = Constraint.RelativeToView(layoutToRender, (parent, siblings) => {
                                var top = siblings.Bounds.Bottom - heightMB;
                                if (Device.OS == TargetPlatform.iOS && Device.Idiom == TargetIdiom.Tablet)
                                     top = top - 20;
                                return top; });

                            break;
                        case MainButtons.Position.Left:
                            widthMB = MainButtonContainer.WidthRequest;
                            heightMB = MainButtonContainer.HeightRequest;
                            x = Constraint.Constant(0);
                            y = Constraint.RelativeToView(layoutToRender, (parent, siblings) => { return siblings.Bounds.Top; });
                            break;
                        case MainButtons.Position.Right:
                            widthMB = MainButtonContainer.WidthRequest;
                            heightMB = MainButtonContainer.HeightRequest;
                            y = Constraint.RelativeToView(layoutToRender, (parent, siblings) => { return siblings.Bounds.Top; });
                            x = Constraint.RelativeToView(layoutToRender, (parent, siblings) => { return siblings.Bounds.Right - MainButtonContainer.WidthRequest; });
                            break;
                    }

                    layoutMain.Children.Add(MainButtonContainer, x, y, Constraint.Constant(widthMB), Constraint.Constant(heightMB));
                    // CurrentLayout is updated before user-input requests are attached again
                    // below.
                    CurrentLayout = layoutToRender;

                    // Handing the root to layoutToSet is the only step that makes it visible.
                    // setLayoutCurrent picks it up on the next tick.
                    layoutToSet = layoutMain;


                    myClient.SetRequestUserInput += MyClient_SetRequestUserInput;
                    // The acknowledgement is sent from a background task after the layout has been
                    // queued.
                    await Task.Factory.StartNew(async () =>
                    {
                        await myClient.SendLayoutArrived();
                    }, TaskCreationOptions.PreferFairness);
                }
                catch (Exception ex)
                {
                    Logger.WriteLine($"[MainPage] Setlayout ", ex);
                }
            });
        }

        /// <summary>
        /// Landscape is forced before each size pass, because the layout math here assumes a
        /// landscape screen.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            DependencyService.Get<IOrientationHelper>().ForceLandscape();
            base.OnSizeAllocated(width, height);
        }
        /// <summary>
        /// While an input dialog is open, the modal covers this page. The handlers and the
        /// connection are then kept and only the loop is paused. Otherwise the layout, archive,
        /// menu, error and button handlers are removed and the client is disconnected.
        /// </summary>
        protected override void OnDisappearing()
        {
            if (!App.RequestUserInputInProgress)
            {
                DependencyService.Get<IOrientationHelper>().FreeOrientation();
                this.myClient.SetLayout -= MyClient_SetLayout;
                this.myClient.NewArchive -= MyClient_NewArchive;
                this.myClient.SetMenuItem -= MyClient_SetMenuItem;
                this.myClient.Error -= MyClient_Error;
                this.myClient.SetMainButton -= MyClient_SetMainButton;
            }
          
            if (!App.RequestUserInputInProgress)
                stopThread();
            else
                stopThread(false);
            base.OnDisappearing();

        }
        /// <summary>
        /// Each appearance forces landscape, refreshes the stored screen size and restarts the
        /// refresh loop.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            DependencyService.Get<IOrientationHelper>().ForceLandscape();
            this.calculateScreenSize();
            await startRefreshUI();



        }
        /// <summary>
        /// The existing executor is reused when there is one. Its token is passed to
        /// ScheduleRefresh, which runs as a long-running task.
        /// </summary>
        private async Task startRefreshUI()
        {
            if (taskRefresh == null)
                taskRefresh = new CancellableExecutor();
            await taskRefresh.Execute((t) =>
            {

                ScheduleRefresh(t);//aggiorna la UI


            }, TaskCreationOptions.LongRunning);
        }
        /// <summary>
        /// Makes a deep copy by serializing to JSON and back. Replace makes the deserializer
        /// replace collections rather than add to defaults created in constructors. The copy holds
        /// only the members that serialize.
        /// </summary>
        private static MainButtons DeepCopy(MainButtons source)
        {
            JsonSerializerSettings serializerSettings = new JsonSerializerSettings
            {
                ObjectCreationHandling = ObjectCreationHandling.Replace
            };
            return JsonConvert.DeserializeObject<MainButtons>(JsonConvert.SerializeObject(source), serializerSettings);
        }
        /// <summary>
        /// Uses the same JSON round-trip copy for ControlProperties.
        /// </summary>
        private static ControlProperties DeepCopyControlProps(ControlProperties source)
        {
            JsonSerializerSettings serializerSettings = new JsonSerializerSettings
            {
                ObjectCreationHandling = ObjectCreationHandling.Replace
            };
            return JsonConvert.DeserializeObject<ControlProperties>(JsonConvert.SerializeObject(source), serializerSettings);
        }

        /// <summary>
        /// Takes a copy of the buffer and clears it under one lock. A value arriving right after is
        /// then kept for the next tick instead of being lost. The new dictionary shares the same
        /// value objects.
        /// </summary>
        private Dictionary<string, ControlProperties> cloneLastProps()
        {
            Dictionary<string, ControlProperties> res=null;
            lock (_lockLastProps)
            {
                Logger.WriteLine($"[MainPage] cloneLastProps ", lastProps);
                res = new Dictionary<string, ControlProperties>(lastProps);
                Logger.WriteLine($"[MainPage] cloneLastProps ", res);
                lastProps.Clear();
            }
            return res;
        }
        /// <summary>
        /// Swaps the pending layout in on the main thread. The loop is paused without
        /// disconnecting, Content is replaced, layoutToSet is cleared and the loop is restarted.
        /// </summary>
        private void setLayoutCurrent() {
            Device.BeginInvokeOnMainThread(async () =>
            {
                if (layoutToSet != null)
                {
                        stopThread(false);
                        lock (_lockUIInProgress)
                        {
                            UIInProgress = true;
                            Content = layoutToSet;//set

                            Logger.WriteLine($"[MainPage] SetLAyout refreshLastNewValue");
                            layoutToSet = null;
                            UIInProgress = false;
                        }
                        await startRefreshUI();
                }
            });
        }
        /// <summary>
        /// Runs on every loop tick. It first queues any pending layout swap. Then, unless a UI pass
        /// is marked in progress, it queues one main-thread pass that applies the buffered values,
        /// buttons and menu items.
        /// </summary>
        private void refreshLastNewValue()
        {
            setLayoutCurrent();
            if (!UIInProgress)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    lock (_lockUIInProgress)
                    {
                        UIInProgress = true;

                        // The buffer is copied and cleared before applying, so values that arrive
                        // while controls update go into the next pass.
                        if (lastProps != null && lastProps.Count > 0)
                        {
                            var clonedLastProps = cloneLastProps();
                            updateLastNewValue(clonedLastProps);
                        }

                        // The copy is taken and the pending set cleared under the same lock, so a
                        // set arriving during this pass stays queued.
                        if (lastMainButtons != null)
                        {
                            MainButtons newMainButton = null;
                            lock (_lockLastButtons)
                            {
                                newMainButton = DeepCopy(lastMainButtons);
                                lastMainButtons = null;
                            }
                            Logger.WriteLine($"[MainPage] SetMainButtonslastMainButtons");
                            MainButtonContainer.SetMainButtons(newMainButton);
                        }
                        // Menu items are applied only when the layout does not already hold this
                        // exact list object.
                        if(layoutToRender!=null && lastMenuItems!=null && layoutToRender.menuItemsFromMainPage!= lastMenuItems)
                        {
                            layoutToRender.SetMenuItem(lastMenuItems);
                        }


                        UIInProgress = false;
                    }

                });

            }
            else
            {
                Logger.WriteLine($"[MainPage] refreshLastNewValue: MainPage.UIInProgress = TRUE");
            }
        }

        /// <summary>
        /// Loops until the token is cancelled, checking it at the start of each pass. The 20 ms
        /// delay gives about 50 refresh ticks per second.
        /// </summary>
        private async void ScheduleRefresh(CancellationToken ct)
        {
            while (true)
            {

                if (ct.IsCancellationRequested)
                {
                    break;
                }

                await Task.Delay(20);
                refreshLastNewValue();
            }
        }

        private void calculateScreenSize()
        {
            var widthByHeight = Consts.Width * Height / Consts.Height;
            var heightByWidth = Consts.Height * Width / Consts.Width;
            if (widthByHeight > Width)
            {
                widthByHeight = Width;
                heightByWidth = Consts.Height * widthByHeight / Consts.Width;
            }
            else
            {
                if (heightByWidth > App.ScreenHeight)
                {
                    heightByWidth = Height;
                    widthByHeight = Consts.Width * heightByWidth / Consts.Height;
                }
            }

            // The bottom button container width is taken from App.ScreenWidth, so it follows the
            // current main page size.
            App.ScreenWidth = Xamarin.Forms.Application.Current.MainPage.Width;
            App.ScreenHeight = Xamarin.Forms.Application.Current.MainPage.Height;
            App.DeviceHeight = Xamarin.Forms.Application.Current.MainPage.Height;
        }
        /// <summary>
        /// The stored screen size is recalculated only when the device reports landscape.
        /// </summary>
        void OnSizeChanged(object sender, EventArgs e)
        {
            var mode = DependencyService.Get<IOrientationHelper>().GetOrientation();

            if (mode == DeviceOrientations.Landscape)
            {
                calculateScreenSize();
            }
        }
    }//FINE MainPage
}

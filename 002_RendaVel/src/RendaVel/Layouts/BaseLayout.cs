/*
 * A zoomable, pannable layout that also hosts a long-press menu and a two-finger swipe that shows
 * or hides the main button bar. On platforms other than Android, zoom and pan come from the
 * Xamarin.Forms pinch and pan recognizers; on Android, the MR.Gestures Pinching and Panning events
 * do the same work, and each handler returns early on the other platform. Both paths share
 * currentScale, xOffset and yOffset, which hold the zoom and the translation left after the last
 * gesture; GetInfo exposes them and a double tap resets them. Menu items from the server are
 * merged after the fixed Close and Server list entries, and the chosen item is sent back through
 * the TCP client.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using System.Threading.Tasks;
using MR.Gestures;
using System.Collections.Generic;
using RendaVel.Controls;
using Core;

namespace RendaVel.Layouts
{
    public class BaseLayout : MR.Gestures.AbsoluteLayout
    {
        /// <summary>
        /// Entries shown in the long-press action sheet: the fixed local entries first, then those
        /// given to SetMenuItem.
        /// </summary>
        private List<Core.MenuItem> menuItems;

        public UIBaseControls Controls = new UIBaseControls();
        public string idLayout { get; private set; }

        /// <summary>
        /// Zoom factor, where 1 means no zoom; pinch handling never lets it drop below 1.
        /// </summary>
        private double currentScale = 1;
        private double startScale;
        /// <summary>
        /// Translation at the end of the last pan or pinch, kept so the next gesture continues from
        /// there; once clamped it is 0 or negative.
        /// </summary>
        private double xOffset;
        private double yOffset;
        private double startX;
        private double startY;

        protected Client.Client tcpClient;

        public List<Core.MenuItem> menuItemsFromMainPage = new List<Core.MenuItem>();

        /// <summary>
        /// Largest number of fingers seen since the last single-finger touch down; Swiped acts only
        /// when it is 2.
        /// </summary>
        private int numOfTouches;

        public BaseLayout(Client.Client client, string idlayout, ColorRGB colorBackGround)
        {
            tcpClient = client;            
            if (Device.OS != TargetPlatform.Android)
            {
                var pinchRecognizer = new PinchGestureRecognizer();                
                pinchRecognizer.PinchUpdated += OnPinchUpdated;
                this.GestureRecognizers.Add(pinchRecognizer);

                var panRecognizer = new PanGestureRecognizer();
                panRecognizer.PanUpdated += OnPanUpdated;
                this.GestureRecognizers.Add(panRecognizer);
            }
            this.BackgroundColor = Color.FromRgb(colorBackGround.r, colorBackGround.g, colorBackGround.b);
            idLayout = idlayout;
            menuItems = new List<Core.MenuItem>();
            // Close application is offered only on Android, while the server list entry is added
            // on every platform; their ids are "1" and "2".
            if (Device.OS == TargetPlatform.Android)
            {
                Core.MenuItem menuItemClose = new Core.MenuItem("1", AppResources.CloseApplication);
                menuItems.Add(menuItemClose);
            }            

            Core.MenuItem menuItemServer = new Core.MenuItem("2", AppResources.ServerList);
            menuItems.Add(menuItemServer);

            // These MR.Gestures handlers are wired on every platform, but the pinch and pan ones
            // return early off Android, so they don't double the recognizers above.
            this.Panning += BaseLayout_Panning;
            this.Pinching += BaseLayout_Pinching;
            this.Up += BaseLayout_Up;
            this.Down += BaseLayout_Down;
            this.DoubleTapped += BaseLayout_DoubleTapped;
            this.LongPressing += BaseLayout_LongPressing;
            this.Swiped += BaseLayout_Swiped;
        }

        public void OnPanUpdated(object sender, PanUpdatedEventArgs e)
        {
            switch (e.StatusType)
            {
                case GestureStatus.Started:

                    startX = e.TotalX;
                    startY = e.TotalY;

                    // Anchoring at the top-left corner makes scaling grow the view right and down,
                    // so any translation that reveals other parts is 0 or negative.
                    AnchorX = 0;
                    AnchorY = 0;

                    break;
                case GestureStatus.Running:
                    // The room to move is the extra size gained by scaling. With Width 400 and
                    // Scale 2 that is 400, so TranslationX stays between -400 and 0; at Scale 1 it
                    // stays 0.
                    var width = Scale * this.Width - this.Width;
                    TranslationX = Math.Min(0, Math.Max(-width, xOffset + e.TotalX - startX));
                    var height = Scale * this.Height - this.Height;
                    TranslationY = Math.Min(0, Math.Max(-height, yOffset + e.TotalY - startY));
                    break;
                case GestureStatus.Completed:
                    // Saving the final translation lets the next pan, whose TotalX starts again
                    // from 0, add to it.
                    xOffset = this.TranslationX;
                    yOffset = this.TranslationY;
                    break;
            }
        }

        public void OnPinchUpdated(object sender, PinchGestureUpdatedEventArgs e)
        {
            if (e.Status == GestureStatus.Started)
            {
                startScale = Scale;
                AnchorX = 0;
                AnchorY = 0;
            }

            if (e.Status == GestureStatus.Running)
            {
                // Each update adds the change in the pinch, scaled by the starting zoom: starting
                // at 1 with e.Scale 1.1 gives 1.1. The result is not allowed below 1.
                currentScale += (e.Scale - 1) * startScale;
                currentScale = Math.Max(1, currentScale);

                // ScaleOrigin is a fraction of the view, so the rendered offset is turned into the
                // same kind of fraction and removed, giving the pinch centre as a share of the
                // unscaled size.
                var renderedX = this.X + xOffset;
                var deltaX = renderedX / this.Width;
                var deltaWidth = this.Width / (this.Width * startScale);
                var originX = (e.ScaleOrigin.X - deltaX) * deltaWidth;

                var renderedY = this.Y + yOffset;
                var deltaY = renderedY / this.Height;
                var deltaHeight = this.Height / (this.Height * startScale);
                var originY = (e.ScaleOrigin.Y - deltaY) * deltaHeight;

                // The view is shifted by the growth since the pinch began, times the origin's
                // position, so the point under the fingers stays roughly in place.
                var targetX = xOffset - (originX * this.Width) * (currentScale - startScale);
                var targetY = yOffset - (originY * this.Height) * (currentScale - startScale);

                // Clamping keeps the scaled view covering its bounds: with Width 400 and scale
                // 1.5, TranslationX stays within -200..0.
                TranslationX = targetX.Clamp(-this.Width * (currentScale - 1), 0);
                TranslationY = targetY.Clamp(-this.Height * (currentScale - 1), 0);

                this.Scale = currentScale;
            }

            if (e.Status == GestureStatus.Completed)
            {
                // Store the translation delta's of the wrapped view so the next time
                // it scales, it scales from the correct position

                xOffset = TranslationX;
                yOffset = TranslationY;
            }
        }

        private void BaseLayout_Pinching(object sender, PinchEventArgs e)
        {
            if (Device.OS != TargetPlatform.Android)
                return;
            // Only two-finger pinches zoom. Here startScale is taken from the gesture's total
            // scale on every event rather than once at the start, and the anchor is the centre
            // rather than the corner.
            if (e.NumberOfTouches == 2)
            {
                startScale = e.TotalScale;
                AnchorX = 0.5;
                AnchorY = 0.5;

                currentScale += (e.DeltaScale - 1) * startScale;
                currentScale = Math.Max(1, currentScale);

                var renderedX = this.X + xOffset;
                var deltaX = renderedX / this.Width;
                var deltaWidth = this.Width / (this.Width * startScale);
                var originX = (e.ViewPosition.X - deltaX) * deltaWidth;

                var renderedY = this.Y + yOffset;
                var deltaY = renderedY / this.Height;
                var deltaHeight = this.Height / (this.Height * startScale);
                var originY = (e.ViewPosition.Y - deltaY) * deltaHeight;

                var targetX = xOffset - (originX * this.Width) * (currentScale - startScale);
                var targetY = yOffset - (originY * this.Height) * (currentScale - startScale);

                TranslationX = targetX.Clamp(-this.Width * (currentScale - 1), 0);
                TranslationY = targetY.Clamp(-this.Height * (currentScale - 1), 0);

                this.Scale = currentScale;               
            }
        }

        /// <summary>
        /// Converts a point in the parent's coordinates into anchor fractions, so the parent's
        /// centre gives 0.5, 0.5; ParentView must be set and sized.
        /// </summary>
        public void SetAnchor(Xamarin.Forms.Point center)
        {
            var centerX = (center.X / this.ParentView.Width);
            AnchorX = centerX;
            var centerY = (center.Y / this.ParentView.Height);
            AnchorY = centerY; 

        }

        private void BaseLayout_Panning(object sender, PanEventArgs e)
        {
            if (Device.OS != TargetPlatform.Android)
                return;
            // One finger pans. DeltaDistance, scaled by the zoom, is added to the stored offset,
            // which is updated at once so each event builds on the last; the lower bound is the
            // gap between the scaled size and the parent's size.
            if (e.NumberOfTouches == 1)
            {
                TranslationX = Math.Max(Math.Min(0, xOffset + (e.DeltaDistance.X * currentScale)), -Math.Abs(this.Width * currentScale - this.ParentView.Width));
                TranslationY = Math.Max(Math.Min(0, yOffset + (e.DeltaDistance.Y * currentScale)), -Math.Abs((this.Height * currentScale) - this.ParentView.Height));
                xOffset = TranslationX;
                yOffset = TranslationY;
            }
        }

        /// <summary>
        /// Rebuilds the menu with the fixed entries first and the server's items after them, keeps
        /// the given list as menuItemsFromMainPage, then tells the server the items arrived.
        /// </summary>
        public async void SetMenuItem(List<Core.MenuItem> mi)
        {
            this.menuItems.Clear();
            if (Device.OS == TargetPlatform.Android)
            {
                Core.MenuItem menuItemClose = new Core.MenuItem("1", AppResources.CloseApplication);
                menuItems.Add(menuItemClose);
            }

            Core.MenuItem menuItemServer = new Core.MenuItem("2", AppResources.ServerList);
            menuItems.Add(menuItemServer);

            menuItemsFromMainPage = mi;
            menuItems.AddRange(mi);

            // StartNew with an async lambda returns the outer task, so this await ends once the
            // send has started, not when it has finished.
            await Task.Factory.StartNew(async () => {
                await tcpClient.SendMenuItemArrived();
            }, TaskCreationOptions.LongRunning);
        }

        private void BaseLayout_Down(object sender, DownUpEventArgs e)
        {
            // A single-finger down starts a new count and later downs only raise it, so the count
            // holds the most fingers used in the gesture.
            if (e.NumberOfTouches == 1)
            {
                numOfTouches = e.NumberOfTouches;
                return;
            }

            if (e.NumberOfTouches > numOfTouches)
            {
                numOfTouches = e.NumberOfTouches;
                return;
            }
        }

        private void BaseLayout_Up(object sender, DownUpEventArgs e)
        {
            if (e.NumberOfTouches == 1 && numOfTouches == 1)
            {
                numOfTouches = e.NumberOfTouches;
            }
            else if(e.NumberOfTouches == 2 && numOfTouches == 2)
            {
                numOfTouches = e.NumberOfTouches;
            }          
        }

        private void BaseLayout_Swiped(object sender, SwipeEventArgs e)
        {
            if (numOfTouches != 2)
                return;

            // The main page is taken as the first page on the navigation stack. A swipe away from
            // the bar's edge shows the bar and the opposite swipe hides it.
            var mainPage = Xamarin.Forms.Application.Current.MainPage.Navigation.NavigationStack[0] as RendaVel.Pages.Main.MainPage;
            var container = mainPage.MainButtonContainer;
            switch (container.PositionContainer)
            {
                case MainButtons.Position.Bottom:
                    if (e.Direction == Direction.Up)
                    {
                        container.AnimateMainButton(true);
                    }
                    else if (e.Direction == Direction.Down)
                    {
                        container.AnimateMainButton(false);                        
                    }
                    break;
                case MainButtons.Position.Left:
                    if (e.Direction == Direction.Right)
                    {
                        container.AnimateMainButton(true);                                                               
                    }
                    else if (e.Direction == Direction.Left)
                    {
                        container.AnimateMainButton(false);                        
                    }
                    break;
                case MainButtons.Position.Right:
                    if (e.Direction == Direction.Left)
                    {
                        container.AnimateMainButton(true);                        
                    }
                    else if (e.Direction == Direction.Right)
                    {
                        container.AnimateMainButton(false);                        
                    }
                    break;
                default:
                    break;
            }
        }

        private async void BaseLayout_LongPressing(object sender, LongPressEventArgs e)
        {
            {

                // Labels and their send actions are built side by side. TryAdd keeps the first
                // action for a repeated label, while the sheet still lists every label.
                string[] menuList = new string[menuItems.Count];
                int index = 0;
                var listAction = new Dictionary<string, Action>();

                foreach (var menuItem in menuItems)
                {                                        
                    // Each action sends its own MenuItem back to the server as a tap.
                    listAction.TryAdd(menuItem.Label, async () => {
                        var m = new MenuItemEventArgs(menuItem);
                        await tcpClient.SendTapOnMenuItem(m);
                    });
                    menuList[index] = menuItem.Label;
                    index++;
                }

                var title = AppResources.Menu;
                var cancelButton = AppResources.Back;
                var taskMenu = Xamarin.Forms.Application.Current.MainPage.DisplayActionSheet(title, cancelButton, null, menuList);

                var option = await taskMenu;
                // The result is matched by label text. The two fixed entries are handled locally
                // and never sent; any other text, including the cancel button's, goes to
                // actionDefault, which does nothing when no label matches.
                if (option == AppResources.CloseApplication)
                {
                    closeApplication();
                }
                else if (option == AppResources.ServerList)
                {
                    serverList();
                }
                else
                {
                    actionDefault(listAction, option);
                }
            }
        }

        /// <summary>
        /// Returns currentScale, xOffset and yOffset in that order; ImageLayout reads them by
        /// index.
        /// </summary>
        protected double[] GetInfo()
        {
            var returnValues = new double[3];
            returnValues[0] = currentScale;
            returnValues[1] = xOffset;
            returnValues[2] = yOffset;
            return returnValues;
        }

        private void actionDefault(Dictionary<string, Action> listAction, string action)
        {
            // The lookup and the send both run on the main thread.
            Device.BeginInvokeOnMainThread(() =>
            {                
                var taskAction = listAction.FirstOrDefault(a => a.Key == action);
                if(taskAction.Value != null)
                {
                    taskAction.Value.Invoke();
                }                
            });            
        }

        private void serverList()
        {
            // Like the swipe handler, this expects the first page of the navigation stack to be
            // MainPage.
            var MainPage = Xamarin.Forms.Application.Current.MainPage.Navigation.NavigationStack[0] as RendaVel.Pages.Main.MainPage;
            MainPage.serverList();
        }

        private void closeApplication()
        {
            var MainPage = Xamarin.Forms.Application.Current.MainPage.Navigation.NavigationStack[0] as RendaVel.Pages.Main.MainPage;
            MainPage.closeApplication();
        }

        private void BaseLayout_DoubleTapped(object sender, TapEventArgs e)
        {
            // A double tap restores the unzoomed state (scale 1, centred anchor, no translation,
            // zero stored offsets), so the next gesture starts fresh.
            if (e.NumberOfTaps > 1)
            {
                currentScale = 1;
                startScale = currentScale;
                this.Scale = currentScale;
                this.AnchorX = 0.5;
                this.AnchorY = 0.5;
                this.TranslationX = 0;
                this.TranslationY = 0;
                xOffset = 0;
                yOffset = 0;
            }
        }
    }

    public static class NumericExtensions
    {
        /// <summary>
        /// Max is applied before Min, so if min exceeds max the result is max; 5.Clamp(-200, 0)
        /// gives 0.
        /// </summary>
        public static double Clamp(this double self, double min, double max)
        {
            return Math.Min(max, Math.Max(self, min));
        }
    }
}

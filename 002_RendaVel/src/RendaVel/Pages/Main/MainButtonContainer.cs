/*
 * A bar of main buttons docked at the bottom, left or right of the screen, with larger sizes on
 * tablets. The constructor sizes the bar and its inner stack for that position. SetMainButtons
 * fills the stack from server data meant for that position, centres it in the bar and then
 * notifies the server. AnimateMainButton, called from the swipe handler in BaseLayout, slides the
 * bar in or out along its docking edge.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using Xamarin.Forms;
using Core;
using Core.Consts;
using RendaVel.Controls;
using MR.Gestures;
using Client;

namespace RendaVel.Pages.Main
{
    public class MainButtonContainer : MR.Gestures.RelativeLayout
    {
        public MainButtons.Position PositionContainer;
        private Client.Client myClient;
        private Xamarin.Forms.StackLayout containerButtons;
        protected MR.Gestures.StackLayout _layout;
        private IList<UIMainButton> uiMainButtons = new List<UIMainButton>();
        /// <summary>
        /// Size factor for every button and bar size: 1 on phones, 1.5 on tablets.
        /// </summary>
        private double moltiplicatore = 1;

        public MainButtonContainer(Client.Client myClient, bool visibility, MainButtons.Position position = MainButtons.Position.Bottom)
        {
            IsVisible = visibility;

            PositionContainer = position;

            if (Device.Idiom == TargetIdiom.Tablet)
            {
                moltiplicatore = 1.5;
            }

            this.myClient = myClient;
            VerticalOptions = LayoutOptions.Center;
            HorizontalOptions = LayoutOptions.Center;

            // A bottom bar is 60 units tall; a side bar takes the full device height and is 60
            // units wide.
            if (PositionContainer == MainButtons.Position.Bottom)
            {
                this.HeightRequest = 60 * moltiplicatore;
            }
            else
            {
                this.HeightRequest = App.DeviceHeight;
                this.WidthRequest = 60 * moltiplicatore;
            }           
            this.BackgroundColor = Color.FromRgba(230, 73, 55, 0.6);

            var widthStack = 0.0;
            var heightStack = 0.0;
            var orientation = StackOrientation.Horizontal;         

            if (PositionContainer == MainButtons.Position.Bottom)
            {
                // Five buttons 90 units wide with four 6-unit gaps: 474 on a phone, 699 on a
                // tablet. Side stacks stay 0 by 0 here and are sized when buttons are set.
                widthStack = 90 * moltiplicatore * 5 + (4 * 6);
                heightStack = 60 * moltiplicatore;
            }
            else
            {
                orientation = StackOrientation.Vertical;
            }

            containerButtons = new Xamarin.Forms.StackLayout { Orientation = orientation, WidthRequest = widthStack, HeightRequest = heightStack, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Center };
        }

        public async void SetMainButtons(MainButtons mainButtons)
        {
            // The server is notified even when setMainButtons ignores data meant for another
            // position, and errors from starting the send are swallowed.
            setMainButtons(mainButtons);

            try
            {
                await Task.Factory.StartNew(async () => {
                    await myClient.SendMainButtonArrived();
                }, TaskCreationOptions.LongRunning);
            }
            catch
            {

            }
        }

        private void setMainButtons(MainButtons mainButtons)
        {
            // Data for another docking position is ignored, so only the container at the matching
            // position changes.
            if(mainButtons.PositionContainer != PositionContainer)
            { 
                return;
            }

            var iconPath = Consts.LatestVersionArchive;

            if (PositionContainer == MainButtons.Position.Bottom)
            { 
                // For the bottom bar the list is rebuilt from the five named slots in
                // left-to-right order, replacing any list sent with it.
                mainButtons.Buttons = new List<MainButton>();
                mainButtons.Buttons.Add(mainButtons.LL);
                mainButtons.Buttons.Add(mainButtons.L);
                mainButtons.Buttons.Add(mainButtons.C);
                mainButtons.Buttons.Add(mainButtons.R);
                mainButtons.Buttons.Add(mainButtons.RR);
            }

            // Old buttons are cleared first, so repeated calls replace the set instead of adding
            // to it.
            containerButtons.Children.Clear();
            uiMainButtons.Clear();
            if (mainButtons.Buttons != null)
            {
                foreach (var item in mainButtons.Buttons)
                {
                    UIMainButton mainButtonControl = new UIMainButton(myClient, PositionContainer);
                    uiMainButtons.Add(mainButtonControl);
                    containerButtons.Children.Add(mainButtonControl);
                    // Icon file names are resolved against the LatestVersionArchive path.
                    string filename = iconPath + item.BackgroundImage;
                    mainButtonControl.UpdateImage(filename, item.Id, item.Enabled, item.BlinkTime);
                }
                if (PositionContainer != MainButtons.Position.Bottom)
                {
                    // Side stacks are sized from the button count: three buttons on a phone give
                    // 48*3 + 2*6 = 156 tall and 46 wide.
                    containerButtons.WidthRequest = 46 * moltiplicatore;
                    containerButtons.HeightRequest = 48 * moltiplicatore * mainButtons.Buttons.Count + ((mainButtons.Buttons.Count - 1) * 6);
                }               
                // Removing first keeps the stack from being added twice; the constraints centre it
                // using its requested size.
                this.Children.Remove(containerButtons);
                this.Children.Add(containerButtons, Constraint.RelativeToParent((parent) => { return parent.Width / 2 - containerButtons.WidthRequest / 2; }),
                            Constraint.RelativeToParent((parent) => { return parent.Height / 2 - containerButtons.HeightRequest / 2; }));

                // Buttons are made visible only after all of them have been added and the stack
                // placed.
                foreach (var item in uiMainButtons)
                {
                    item.SetVisibility(true);
                }
            }           
        }

        public async void AnimateMainButton(bool visibility)
        {
            // A call asking for the current state does nothing, so repeated swipes don't restart
            // the animation.
            if (this.IsVisible == visibility)
                return;

            this.IsVisible = visibility;
            // Translation 0,0 is the shown position. Hiding moves the bar by its own height
            // downward, or by its own width left or right, over 400 ms.
            switch (PositionContainer)
            {
                case MainButtons.Position.Bottom:
                    if (IsVisible)
                        await this.TranslateTo(0, 0, 400, Easing.CubicIn);
                    else                    
                        await this.TranslateTo(0, this.Height, 400, Easing.CubicOut);                    
                    break;
                case MainButtons.Position.Left:
                    if (IsVisible)
                        await this.TranslateTo(0, 0, 400, Easing.CubicIn);
                    else
                        await this.TranslateTo(-this.Width, 0, 400, Easing.CubicOut);
                    break;
                case MainButtons.Position.Right:
                    if (IsVisible)
                        await this.TranslateTo(0, 0, 400, Easing.CubicIn);
                    else
                       await this.TranslateTo(this.Width, 0, 400, Easing.CubicOut);
                    break;
            }
        }
    }
}

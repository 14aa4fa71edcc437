/*
 * A zoomable layout showing a remote background image that reports taps to the server in image
 * coordinates. Tapping converts the touch from screen units to the reference size in Consts and
 * stores it in point. Tapped then sends that point with the layout and control ids, so it relies
 * on Tapping having run first for the same touch.
 */
using System;
using Xamarin.Forms;
using Core;
using Core.Consts;
using RendaVel.Controls;
using MR.Gestures;

namespace RendaVel.Layouts
{
    public class ImageLayout : BaseLayout
    {
        public UIRemoteBackgroundControl RemoteControl;
        protected string idControl { get; private set; }
        protected Core.Point point { get; private set; }
        protected double ratioX { get; private set; }
        protected double ratioY { get; private set; }

        public ImageLayout(Client.Client client, string idLayout, string idControl, RemoteBackgroundControl control, ColorRGB colorBackGround) : base(client, idLayout, colorBackGround)
        {
            // A background colour carried by the control replaces the layout colour set by the
            // base constructor.
            if (control.BackgroundColor != null)
            {
                var color = (ColorRGB)control.BackgroundColor;
                this.BackgroundColor = Color.FromRgb(color.r, color.g, color.b);
            }
            this.idControl = idControl;
            this.Tapping += ImageLayout_Tapping;
            Tapped += ImageLayout_Tapped;
            this.VerticalOptions = LayoutOptions.FillAndExpand;
            this.HorizontalOptions = LayoutOptions.FillAndExpand;
        }

        private void ImageLayout_Tapping(object sender, TapEventArgs e)
        {
            // These ratios map screen units to the reference size: if Consts.Width were twice
            // App.ScreenWidth, a touch at x 100 would become 200.
            ratioX = (Consts.Width / App.ScreenWidth);
            ratioY = (Consts.Height / App.ScreenHeight);
            int xImage;
            int yImage = 0;
            double[] position = GetInfo();
            var y = e.Touches[0].Y;
            var x = e.Touches[0].X;
            var currentScale = position[0];
            var xOffset = position[1];
            var yOffset = position[2];
            if (currentScale != 0)
            {
                try
                {
                    // Convert.ToInt32 rounds half to even, so 10.5 becomes 10 and 11.5 becomes 12.
                    // On overflow, point keeps its previous value.
                    xImage = Convert.ToInt32((x * ratioX));
                    yImage = Convert.ToInt32((y * ratioY));                    
                    point = new Core.Point(xImage, yImage);
                }
                catch (OverflowException)
                {

                }                
            }            
        }

        private async void ImageLayout_Tapped(object sender, TapEventArgs e)
        {             
            // Sends whatever point the latest Tapping stored; until one has run, point holds its
            // default value.
            await tcpClient.SendTapOnImage(new ClickEventArgs(idLayout, idControl, point));
        }      
    }    
}

/*
 * Turns a gesture-aware absolute layout into a main-screen button that shows an image loaded by
 * path. When the button is enabled, a tap sends a MainButtonEventArgs through the shared Client.
 * While a finger is down, the background turns gray. UpdateImage swaps the image, the enabled
 * state and the blink period. A Device timer toggles the image's visibility until the blink period
 * drops to zero.
 */
using System;
using Xamarin.Forms;
using Core;
using Client;
using System.Threading;
using RendaVel.Interface;
using MR.Gestures;
using RendaVel.Helper;
using System.IO;

namespace RendaVel.Controls
{
	public class UIMainButton: MR.Gestures.AbsoluteLayout
	{
		/// <summary>
		/// Counts blink timers started so far. Each timer captures the count at its start and stops
		/// as soon as a newer timer has incremented it.
		/// </summary>
		public int flagBlink;
		/// <summary>
		/// The blink period that last started a timer. It keeps a repeated UpdateImage with the
		/// same period from starting a second timer.
		/// </summary>
		public int oldTime;
		public MainButtonBackControl image;

		public double moltiplicatore;


		public Client.Client myClient {get;set;}

		public string idButton {get;set;}

		public string backGroundImage { get; set;}

		public int blinkTime {get; set;}

		public static ManualResetEvent blinkDone = new ManualResetEvent (false);


		public UIMainButton()
		{

		}

        /// <summary>
        /// Initializes a new instance of the <see cref="UIMainButton"/> class.
        /// </summary>
        /// <param name="tcpClient">Object client.</param>
        /// <param name="position">Position.</param>
        public UIMainButton(Client.Client tcpClient, MainButtons.Position position)
        {
			// Tablets scale the image by 1.5. For example, the left button's 90 by 54 becomes 135
			// by 81.
			moltiplicatore = 1;
			if (Device.Idiom == TargetIdiom.Tablet)
				moltiplicatore = 1.5;

            this.myClient = tcpClient;
            this.Tapped += UIMainButton_Tapped;


            this.Down += UIMainButton_Down;
            this.Up += UIMainButton_Up;
			this.HorizontalOptions = LayoutOptions.Start;
			this.VerticalOptions = LayoutOptions.Center;

			double heightImage = 0;
			double widthImage = 0;
			if (position == MainButtons.Position.Left) {
				this.Padding = new Thickness (0.0, 3.0, 0.0, 3.0);
				heightImage = 54*moltiplicatore;
				widthImage = 90*moltiplicatore;
			} else {
				this.Padding = new Thickness (0.0, 1.0, 0.0, 1.0);
				heightImage = 46 * moltiplicatore;
				widthImage = 46*moltiplicatore;
			}

			// The image starts hidden. It appears through SetVisibility or the blink timer.
			image = new MainButtonBackControl (){
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center,
				Aspect = Aspect.AspectFit,
				HeightRequest = heightImage,
				WidthRequest = widthImage,
				IsActive = true,
				IsVisible= false
			};
			
		
            this.Children.Add(image);
        }

		private void UIMainButton_Up(object sender, DownUpEventArgs e)
        {
			this.BackgroundColor = Color.Transparent;
        }

		private void UIMainButton_Down(object sender, DownUpEventArgs e)
        {
			if (this.IsEnabled)
            {
                this.BackgroundColor = Color.Gray.MultiplyAlpha(0.7);
            }
        }

		/// <summary>
		/// Toggles visibility on the main thread while blinkTime is positive. When blinkTime is
		/// zero or less, it shows the image, records oldTime and returns false, which ends the
		/// timer. For example, after blinking at 500 ms, an update with blinkTime 0 leaves the
		/// image visible on the next tick.
		/// </summary>
		private bool timerElapsed()
		{
			Device.BeginInvokeOnMainThread (() => {
				if (blinkTime > 0)
					this.image.IsVisible = !this.image.IsVisible;
				else
					this.image.IsVisible = true;
			});

			if (blinkTime > 0) {
				return true;
			} else {
				oldTime = blinkTime;
				return false;
			}

		}



        async void UIMainButton_Tapped(object sender, TapEventArgs e)
        {
			if (this.IsEnabled)
            {
				await this.myClient.SendTapOnMainButton(new MainButtonEventArgs(new MainButton(this.idButton, this.backGroundImage, this.IsEnabled)));
			}
        }

		private void setImageOpacity(){
			if (this.IsEnabled) {
				image.Opacity = 1.0;
			} else {
				image.Opacity = 0.2;
			}
		}

        /// <summary>
        /// Updates the image.
        /// </summary>
        /// <param name="path">Path.</param>
        /// <param name="idButton">Button id.</param>
        /// <param name="enabled">If set to <c>true</c> the button is enable.</param>
		public void UpdateImage(string path, string idButton, bool enabled, int blinkTime)
        {
            // Once an id is assigned, updates meant for other buttons are ignored. The first
            // update adopts its id.
            if (this.idButton != null && this.idButton != idButton)
            {
                return;
            }
			this.backGroundImage = path;
			this.IsEnabled = enabled;
			this.image.IsEnabled = enabled;
            this.idButton = idButton;
			this.blinkTime = blinkTime;

			var bytesImage = DependencyService.Get<ISaveFile> ().GetByteArray (path);
			// When the bytes are missing, the state above is still updated, but the image and the
			// timer are left unchanged.
			if (bytesImage == null) {
				return;
			}

			this.UpdateImageFromArray (bytesImage);

			if (this.blinkTime > 0 && this.oldTime != this.blinkTime) {
				this.oldTime = this.blinkTime;
				// Bumping the counter makes any older timer return false on its next tick, so only
				// the newest timer keeps blinking.
				var flag = ++this.flagBlink;
				Device.StartTimer (TimeSpan.FromMilliseconds (this.blinkTime), () => flag == this.flagBlink && this.timerElapsed ());
			}
		}

		public void SetVisibility(bool visible){
			this.image.IsVisible = visible;
		}

		public void UpdateImageFromArray(byte[] arrayImage){
			ImageSource imgSourceRif = ImageSource.FromStream (() => {
				return new MemoryStream (arrayImage);
			});

			this.image.Source = imgSourceRif;
			// Dims the image to 0.2 opacity when the button is disabled.
			setImageOpacity ();
		}
    }
}

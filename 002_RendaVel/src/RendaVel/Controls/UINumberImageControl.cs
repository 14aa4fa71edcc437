/*
 * Shows a numeric reading as a label over a background that signals its state. setValueControl
 * compares DoubleValue with FirstTermOfValidity and SecondTermOfValidity under the model's
 * ConditionValidity to pick green, yellow or red. setAlert then applies that choice, either as a
 * background color or as an image path under Consts.PathSquares. With no condition, the model's
 * own fixed color is used instead. UpdateValue stores a new value and runs the same path again.
 */
using System;
using System.Collections.Generic;
using RendaVel.Helper;
using Xamarin.Forms;
using Client;
using Core;
using Core.Consts;
using System.Globalization;
using Newtonsoft.Json;

namespace RendaVel.Controls
{
    public class UINumberImageControl : UIBaseControl
    {
        protected Client.Client tcpClient;
        /// <summary>
        /// Becomes true when the model has neither a BackgroundColor nor an IDImageLocalRepository.
        /// It is only ever set to true, so later updates keep using images.
        /// </summary>
        private bool useLocalImageRepository;
        public UINumberImageControl(Client.Client tcpClient, NumberImageControl numberControl) : base(tcpClient, numberControl)
        {
            this.setValueControl(numberControl);

            this.Content = this.layoutControl;
        }

        private enum Alert
        {
            Green,
            Yellow,
            Red
        }

        /// <summary>
        /// Either colors layoutControl or, in image mode, writes a lower-cased file name under
        /// Consts.PathSquares into the model's IDImageLocalRepository, changing the model in place.
        /// </summary>
        private void setAlert(Alert alert, Core.NumberImageControl control)
        {

            Color red = Color.FromRgb(184, 0, 0);
            Color yellow = Color.FromRgb(255, 234, 79);
            Color green = Color.FromRgb(47, 174, 0);
            string path = Consts.PathSquares;


            switch (alert)
            {
                case Alert.Green:
                    if (this.useLocalImageRepository){
						control.IDImageLocalRepository = path+ (App.OS == "Android" ? "green_display.png" : "green_display.png").ToLower();
                    }
                    else{
						this.layoutControl.BackgroundColor = green;
                    }
                    
                    break;
                case Alert.Yellow:
                    if (this.useLocalImageRepository){
                        control.IDImageLocalRepository = path + (App.OS == "Android" ? "yellow_display.png" : "yellow_display.png").ToLower();
                    }else     
					    this.layoutControl.BackgroundColor = yellow;

                    break;
                case Alert.Red:
                    if (this.useLocalImageRepository){
						control.IDImageLocalRepository = path + (App.OS == "Android" ? "red_display.png" : "red_display.png").ToLower();
                    }else
				        this.layoutControl.BackgroundColor = red;
                    break;
                default:
                    break;
            }


			// In image mode, the previous background image is taken out of the layout before
			// SetImageLocalRepository receives the model with its new path.
			if (control.DoubleValue.HasValue && this.useLocalImageRepository)
				{
					if (this.BackgroundImageControl != null)
					{
						this.layoutControl.Children.Remove(this.BackgroundImageControl);
					}


					this.SetImageLocalRepository(control);


				}
        }

        private void setValueControl(NumberImageControl numberControl)
        {

            if (numberControl.BackgroundColor == null && numberControl.IDImageLocalRepository == null)
            {
                this.useLocalImageRepository = true;
            }

            // Here high is good. With First 10 and Second 20, a value of 25 gives green, 15 gives
            // yellow (both bounds inclusive) and 5 gives red. A null DoubleValue makes every
            // lifted comparison false, so no alert is set.
            if (numberControl.ConditionValidity == ConditionValidity.IsInValidityRange)
            {
                if (numberControl.DoubleValue > numberControl.SecondTermOfValidity)
                {
                    setAlert(Alert.Green, numberControl);
                }
                if (numberControl.DoubleValue <= numberControl.SecondTermOfValidity)
                {
                    if (numberControl.DoubleValue >= numberControl.FirstTermOfValidity)
                    {
                        setAlert(Alert.Yellow, numberControl);

                    }
                }
                if (numberControl.DoubleValue < numberControl.FirstTermOfValidity)
                {
                    setAlert(Alert.Red, numberControl);

                }
            }
            else if (numberControl.ConditionValidity == ConditionValidity.IsNotInValidityRange)
            {
                // Inverted scale: with First 10 and Second 20, a value of 25 gives red, 15 gives
                // yellow and 5 gives green.
                if (numberControl.DoubleValue > numberControl.SecondTermOfValidity)
                {
                    setAlert(Alert.Red, numberControl);

                }
                if (numberControl.DoubleValue <= numberControl.SecondTermOfValidity)
                {
                    if (numberControl.DoubleValue >= numberControl.FirstTermOfValidity)
                    {
                        setAlert(Alert.Yellow, numberControl);

                    }
                }
                if (numberControl.DoubleValue < numberControl.FirstTermOfValidity)
                {
                    setAlert(Alert.Green, numberControl);

                }
            }
            else
            {
                // With no validity condition, a fixed model color is applied if present; otherwise
                // the background is left unchanged.
                if (numberControl.BackgroundColor != null)
                {
                    ColorRGB color = (ColorRGB)numberControl.BackgroundColor;

                    this.layoutControl.BackgroundColor = Color.FromRgb(color.r, color.g, color.b);

                }

            }



            double? value = numberControl.DoubleValue;

            // A fixed "." separator shows 3.5 as "3.5" whatever the device culture. A null value
            // leaves the label text null.
            NumberFormatInfo provider = new NumberFormatInfo();

            provider.NumberDecimalSeparator = ".";


            this.label.Text = value?.ToString(provider);

            // Stretches the label over the parent layout's full bounds.
            this.layoutControl.Children.Add(
                   this.label,
                   Constraint.RelativeToParent((RelativeLayout p) => { return p.X; }),
                   Constraint.RelativeToParent((RelativeLayout p) => { return p.Y; }),
                   Constraint.RelativeToParent((RelativeLayout p) => { return p.Width; }),
                   Constraint.RelativeToParent((RelativeLayout p) => { return p.Height; })
               );
        }

        /// <summary>
        /// Stores the value in the model and removes the current label, because setValueControl
        /// adds it again while rebuilding color or image.
        /// </summary>
        public void UpdateValue(double value, NumberImageControl control)
        {
            control.DoubleValue = value;

            if (this.label != null)
            {
                this.layoutControl.Children.Remove(this.label);




            }
            setValueControl(control);
            this.Content = this.layoutControl;
        }


    }
}

/*
 * Shows a modal page that asks the user for one value described by a UserInput and sends it to the
 * server through the given Client. The constructor builds a different form for each input type:
 * text, number, date or time. Each form's Send handler closes the page first, then wraps the
 * layout id, the control id and the value as text in a RequestInputEventArgs and awaits SendInput.
 * Back only closes the page. The page must be pushed modally, since both buttons call
 * PopModalAsync, and any other type leaves Content unset.
 */
using System;
using Client;
using Core;
using Syncfusion.SfGauge.XForms;
using Xamarin.Forms;
using RendaVel.Layouts;

namespace RendaVel.Pages
{
	public class RequestUserInput : ContentPage
    {
        /// <summary>
        /// Created when the field is initialized, so it exists before the constructor body runs;
        /// only the text and number forms use it.
        /// </summary>
        Entry InputEntry = new Entry();
        Client.Client tcpClient;
        UserInput inputUser;
        /// <summary>
        /// Gives the idLayout that every sent input carries, so the reply is tied to the layout
        /// that asked for it.
        /// </summary>
        BaseLayout currentLayout;
        string newValue;
        /// <summary>
        /// Keeps the three arguments in fields so the Send handlers can still reach them after the
        /// constructor has returned.
        /// </summary>
        public RequestUserInput(UserInput userInput, Client.Client MyClient, BaseLayout CurrentLayout)
        {
            tcpClient = MyClient;
            inputUser = userInput;
            currentLayout = CurrentLayout;
            Button ButtonInput = new Button
            {
                Text = AppResources.Send,
                WidthRequest = 200,
            };
            Button ButtonBack = new Button
            {
                Text = AppResources.Back,
                WidthRequest = 200,
            };
            // Back is wired the same way for every type and sends nothing.
            ButtonBack.Clicked += backButton_Clicked;
            switch (userInput.Type)
            {
                case EnumType.String:
                    InputEntry.Keyboard = Keyboard.Text;
                    var lbl = new Label { Text = AppResources.SetValue };
                    lbl.HorizontalOptions = LayoutOptions.CenterAndExpand;
                    lbl.FontAttributes = FontAttributes.Bold;
                    lbl.FontSize = 18;
                    // Device.OnPlatform takes its values in iOS, Android, WinPhone order, so the
                    // label is 110 high on iOS and Android and 25 on Windows Phone.
                    lbl.HeightRequest = Device.OnPlatform(110,110,25);
                    InputEntry.Placeholder = userInput.Placeholder;
                    InputEntry.HeightRequest = Device.OnPlatform(40, 40, 25);
                    
                   
                    ButtonInput.Clicked += async (a, c) =>
                    {
                        // The page is closed before the value is sent, so a failing SendInput can
                        // no longer show anything on this page.
                        await Navigation.PopModalAsync();
                        // Entry.Text is read when the button is clicked, so it holds whatever the
                        // user has typed by then and is null if the field was never edited.
                        var eventInputLayout = new RequestInputEventArgs(currentLayout.idLayout, inputUser.IdControl, InputEntry.Text);
                        await tcpClient.SendInput(eventInputLayout);
                    };

                   
                    // The two buttons sit side by side, under the label and entry block, in the
                    // outer vertical stack.
                    StackLayout sl = new StackLayout
                    {
                        Padding = new Thickness(100,100,100,100),
                        Orientation = StackOrientation.Horizontal,
                        Children ={
            ButtonInput,
            ButtonBack
            
        }
                    };
                    StackLayout sla = new StackLayout
                    {
                        Children = {
                lbl,
                InputEntry
            }
                    ,
                        Padding = new Thickness(100,100,100,100),
                        HorizontalOptions = LayoutOptions.FillAndExpand
                    };
                    StackLayout slc = new StackLayout
                    {
                        Children = {
                sla,
                sl
            }
                    ,
                        Padding = new Thickness(100,100,100,100),
                        VerticalOptions = LayoutOptions.Start
                    };
                    Content = slc;
                    
                    break;
                case EnumType.Int32:
                    // The numeric keyboard only limits which keys are offered; the value is still
                    // sent as the entry's text.
                    InputEntry.Keyboard = Keyboard.Numeric;
                    Label InputNumber = new Label();
                    InputNumber.Text = AppResources.NumberRequest;
                    InputEntry.Placeholder = userInput.Placeholder;
                    newValue = InputEntry.Text;
                    Content = new StackLayout
                    {
                        Padding = new Thickness(100,100,100,100),
                        Children =
                        {
                InputNumber,
                InputEntry,
                ButtonInput,
                ButtonBack
                
            }
                    };

                   
                    ButtonInput.Clicked += async (a, c) =>
                    {
                        // The try covers both the pop and the send, and only an OverflowException
                        // becomes an alert; any other exception escapes the async handler.
                        try
                        {
                            await Navigation.PopModalAsync();
                            var eventInputLayout = new RequestInputEventArgs(currentLayout.idLayout, inputUser.IdControl, InputEntry.Text);
                            await tcpClient.SendInput(eventInputLayout);
                        }
                        catch (OverflowException e)
                        {
                           await DisplayAlert("Messaggio", AppResources.Error, "OK");
                        }
                    };

                    
                    break;
                case EnumType.DateTime:
                    DatePicker InputPicker = new DatePicker()
                    {
                        
                    };
                    Label Date = new Label();
                    Date.Text = AppResources.DateRequest;
                    Content = new StackLayout
                    {
                        Padding = new Thickness(100,100,100,100),
                        Children =
                        {
                Date,
                InputPicker,
                ButtonInput,
                ButtonBack
                
            }
                    };
                    ButtonInput.Clicked += async (a, c) =>
                    {
                        await Navigation.PopModalAsync();
                        // DateTime.ToString() with no format uses the current culture's general
                        // pattern and includes the midnight time part, so the text sent depends on
                        // the device's culture settings.
                        var eventInputLayout = new RequestInputEventArgs(currentLayout.idLayout, inputUser.IdControl, InputPicker.Date.ToString());
                        await tcpClient.SendInput(eventInputLayout);
                    };
                    break;
                case EnumType.Time:
                    // The "HH:mm" format sets only how the picker shows the time on screen; the
                    // value sent is formatted on its own at send time.
                    TimePicker TimePicker = new TimePicker()
                    {
                        Format = "HH:mm"
                    };
                    Label Tempo = new Label();
                    Tempo.Text = AppResources.DateRequest;
                    Content = new StackLayout
                    {
                        Padding = new Thickness(100,100,100,100),
                        Children =
                        {
                Tempo,
                TimePicker,
                ButtonInput,
                ButtonBack
                
            }
                    };
                    ButtonInput.Clicked += async (a, c) =>
                    {
                        await Navigation.PopModalAsync();
                        // TimePicker.Time is a TimeSpan, and the escaped colon is needed in a
                        // custom TimeSpan format; 9 hours 5 minutes is sent as "09:05".
                        var eventInputLayout = new RequestInputEventArgs(currentLayout.idLayout, inputUser.IdControl, TimePicker.Time.ToString(@"hh\:mm"));
                        await tcpClient.SendInput(eventInputLayout);
                    };
                    break;
                default:
                    break;
            }

        }

        /// <summary>
        /// Declared async void because it is an event handler; it closes the modal page without
        /// sending anything.
        /// </summary>
        private async void backButton_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopModalAsync();
        }
    }
}

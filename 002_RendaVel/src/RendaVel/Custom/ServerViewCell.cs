/*
 * A list cell that shows a server's image, description, IP address and port, each bound to a
 * property of its binding context. A destructive context action deletes that server from the JSON
 * list kept in settings and then broadcasts a removal message. When the binding context changes,
 * the cell recolors its shared layout from the bound ServerInfo's ServerType. Empty-type entries
 * get a white background and lose their context actions, and every other entry gets a translucent
 * red tint.
 */
namespace RendaVel.Custom
{
    using System;
    using System.Collections.Generic;
    using Core;
    using Core.Consts;
    using Newtonsoft.Json;
    using RendaVel.Helpers;
    using Xamarin.Forms;
    using MenuItem = Xamarin.Forms.MenuItem;

    public class ServerViewCell : ViewCell
    {
        /// <summary>
        /// Bindable property backing TypeServer, defaulting to ServerType.Empty; the background
        /// choice in OnBindingContextChanged reads the bound ServerInfo's ServerType rather than
        /// this property.
        /// </summary>
        public static readonly BindableProperty TypeServerProperty = BindableProperty.Create<ServerViewCell, ServerType>(p => p.TypeServer, ServerType.Empty);
        /// <summary>
        /// Held as a field so OnBindingContextChanged can change the background of the same layout
        /// the constructor builds and assigns to View.
        /// </summary>
        StackLayout cellLayout = new StackLayout();

        public ServerViewCell()
        {
            var image = new Image { VerticalOptions = LayoutOptions.Center };
            var descriptionLabel = new Label { TextColor = Color.FromRgb(104, 104, 104), FontAttributes = FontAttributes.Bold };
            var ipLabel = new Label { TextColor = Color.FromRgb(104, 104, 104), Text = AppResources.IpAdrress + ":", FontSize = Device.OnPlatform<int>(15, 15, 14), HorizontalOptions = LayoutOptions.Start };
            var ipValueLabel = new Label { TextColor = Color.FromRgb(230, 73, 55), FontSize = Device.OnPlatform<int>(15, 15, 14), HorizontalOptions = LayoutOptions.StartAndExpand, WidthRequest = 120 };
            var portLabel = new Label { TextColor = Color.FromRgb(104, 104, 104), HorizontalOptions = LayoutOptions.Fill, FontSize = Device.OnPlatform<int>(15, 15, 14), Text = "Porta:" };
            var portValueLabel = new Label { TextColor = Color.FromRgb(230, 73, 55), FontSize = Device.OnPlatform<int>(15, 15, 14), HorizontalOptions = LayoutOptions.FillAndExpand };

            image.WidthRequest = Device.OnPlatform<int>(25, 30, 30);
            image.HeightRequest = Device.OnPlatform<int>(25, 30, 30);

            image.SetBinding(Image.SourceProperty, new Binding("ImageServer"));
            descriptionLabel.SetBinding(Label.TextProperty, "Description");
            ipValueLabel.SetBinding(Label.TextProperty, "IPAddress");
            portValueLabel.SetBinding(Label.TextProperty, "Port");

            var ipStack = new StackLayout { Orientation = StackOrientation.Horizontal, Children = { ipLabel, ipValueLabel } };
            var portStack = new StackLayout { Orientation = StackOrientation.Horizontal, Children = { portLabel, portValueLabel }};

            var verticalStack = new StackLayout
            {
                Padding = new Thickness(2, 0, 0, 0),
                Spacing = 0,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children = { descriptionLabel, ipStack, portStack },
            };
           
            cellLayout = new StackLayout
            {
                Padding = new Thickness(10, 5, 10, 5),
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Children = { image, verticalStack },
            };

            var deleteAction = new MenuItem { Text = AppResources.Delete, IsDestructive = true };
            // Binding "." makes the whole binding context, the ServerInfo, the command parameter,
            // which OnDelete casts to find the entry to remove.
            deleteAction.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));
            deleteAction.Clicked += OnDelete;
            ContextActions.Add(deleteAction);
       
            View = cellLayout;
        }

        public ServerType TypeServer
        {
            get { return (ServerType)GetValue(TypeServerProperty); }
            set { SetValue(TypeServerProperty, value); }
        }

        async void OnDelete(object sender, EventArgs e)
        {
            // The sender is the delete MenuItem, so its CommandParameter carries the ServerInfo
            // shown in this cell.
            var item = ((MenuItem)sender);

            var list = new List<ServerInfo>();
            // With no stored value the default is null, and a blank string leaves the list empty,
            // so the removal below has nothing to match.
            var json = Settings.GetString(Consts.ServerInfoList, null);
            if (!string.IsNullOrWhiteSpace(json))
            {
                list = JsonConvert.DeserializeObject<List<ServerInfo>>(json);
            }

            // Entries match on both IP address and port, and the description is ignored; for
            // example, two saved entries with the same IP and port 80 are both removed.
            list.RemoveAll(s => s.IPAddress == ((ServerInfo)item.CommandParameter).IPAddress && s.Port == ((ServerInfo)item.CommandParameter).Port);

            // The list is written back even when nothing matched.
            Settings.SetString(Consts.ServerInfoList, JsonConvert.SerializeObject(list));
            // Subscribers to ServerRemove get the "Removed" message and can rebuild their lists
            // from settings.
            MessagingCenter.Send("Removed", Consts.ServerRemove);
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // A context that is not a ServerInfo makes this cast throw, and a null context returns
            // below without restyling.
            var serverInfo = (ServerInfo)BindingContext;
            if (serverInfo == null)
            {
                return;
            }

            if (serverInfo.ServerType == ServerType.Empty)
            {
                cellLayout.BackgroundColor = Color.FromHex("#FFFFFF"); 
                // Clearing the context actions drops the delete action, so empty entries offer
                // nothing to swipe or long-press.
                ContextActions.Clear();
            } 
            else
            {
                // The same red as the value labels (230, 73, 55), at 17% opacity.
                cellLayout.BackgroundColor = Color.FromRgba(230 / 255.0, 73 / 255.0, 55 / 255.0, 0.17);
            }
                    
            View = cellLayout;
        }
    }
}

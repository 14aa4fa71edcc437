/*
 * Turns server-described control definitions into Xamarin.Forms views and sends taps on them back
 * through the client. The constructor optionally creates a label and styles it, then builds a
 * BaseControlLayout that carries the control's layout and control ids. It scales the control's
 * size and position from the design resolution in Consts to the current screen. UpdateValue later
 * applies partial property updates, but only to the view whose ids match. It then forwards the
 * value to the derived view that matches the control's exact runtime type. UIBaseControls builds
 * one view per definition.
 */
using RendaVel.Interface;
using System.Collections.Generic;
using System;
using Xamarin.Forms;
using System.IO;
using Core;
using Core.Consts;

namespace RendaVel.Controls
{
    /// <summary>
    /// Base view for every control; derived views reuse the label, layout and scaling set up here.
    /// </summary>
    public class UIBaseControl : ContentView
    {
        /// <summary>
        /// Holds the ids that UpdateValue matches against and that the tap handler sends to the
        /// client.
        /// </summary>
        public BaseControlLayout layoutControl;
        protected Image BackgroundImageControl;
        /// <summary>
        /// Client used to report taps; it is fixed at construction.
        /// </summary>
        private Client.Client myClient { get; set; }

        public UIBaseControl(Client.Client tcpClient, BaseControl baseControl)
        {
            myClient = tcpClient;
            
            // A label is created only when there is non-empty text, a numeric value, or a
            // NumberImageControl; otherwise label stays null, and later steps test for null before
            // touching it.
            if ((baseControl.StringValue != null && baseControl.StringValue != string.Empty) || baseControl.DoubleValue != null || baseControl is NumberImageControl)
            {
                label = new Label();

                if (baseControl.FontSize.HasValue)
                {
                    double displayCoef;
                    // On phones the font size is divided by the display coefficient, while tablets
                    // keep it unchanged; for example, FontSize 20 with a coefficient of 2 gives
                    // 10.
                    if (Device.Idiom != TargetIdiom.Tablet)
                    {
                        displayCoef = DependencyService.Get<IOrientationHelper>().getDisplayCoef();
                    }
                    else
                    {
                        displayCoef = 1.0;
                    }

                    label.FontSize = baseControl.FontSize.Value / displayCoef;
                }
                    
            }

            if (label != null)
            {
                if (baseControl.TextColor.HasValue)
                {
                    ColorRGB colorText = baseControl.TextColor.Value;
                    label.TextColor = Color.FromRgb(colorText.r, colorText.g, colorText.b);
                }
            }

            if (label != null)
            {
                // Any alignment value without a case falls back to Start, both here and in the
                // vertical switch below.
                switch (baseControl.HorizontalAlignments)
                {
                    case HorizonalAlignments.Left:
                        label.HorizontalTextAlignment = TextAlignment.Start;
                        break;
                    case HorizonalAlignments.Center:
                        label.HorizontalTextAlignment = TextAlignment.Center;
                        break;
                    case HorizonalAlignments.Right:
                        label.HorizontalTextAlignment = TextAlignment.End;
                        break;
                    default:
                        label.HorizontalTextAlignment = TextAlignment.Start;
                        break;
                }

                switch (baseControl.VerticalAlignments)
                {
                    case VerticalAlignments.Top:
                        label.VerticalTextAlignment = TextAlignment.Start;
                        break;
                    case VerticalAlignments.Center:
                        label.VerticalTextAlignment = TextAlignment.Center;
                        break;
                    case VerticalAlignments.Bottom:
                        label.VerticalTextAlignment = TextAlignment.End;
                        break;
                    default:
                        label.VerticalTextAlignment = TextAlignment.Start;
                        break;
                }
            }

            if (baseControl.Visible.HasValue)
            {
                this.IsVisible = baseControl.Visible.Value;
            }

            // The layout must exist before SetImageLocalRepository runs, because that method adds
            // the image into it.
            layoutControl = new BaseControlLayout();

            layoutControl.BaseControl = baseControl;
            layoutControl.IdLayout = baseControl.IdLayout;
            layoutControl.IdControl = baseControl.IdControl;

            // Every tap on the layout goes to LayoutControl_Tapped, which reads the ids from the
            // sender.
            layoutControl.Tapped += LayoutControl_Tapped;

            layoutControl.HorizontalOptions = LayoutOptions.FillAndExpand;
            layoutControl.VerticalOptions = LayoutOptions.FillAndExpand;

            // Text is set only when the runtime type is exactly BaseControl, so derived control
            // types skip it even if they carry a string.
            if (baseControl.StringValue != null && baseControl.StringValue != string.Empty && baseControl.GetType().Equals(typeof(Core.BaseControl)))
            {
                label.Text = baseControl.StringValue;
            }

            if (baseControl.GetType().Equals(typeof(Core.BaseControl)))
            {
                SetImageLocalRepository(baseControl);
            }

            // A local image takes precedence over a background color: the color is applied only
            // when no image id is set.
            if (baseControl.BackgroundColor.HasValue && baseControl.IDImageLocalRepository == null)
            {
                ColorRGB mColor = baseControl.BackgroundColor.Value;
                this.BackgroundColor = Color.FromRgb(mColor.r, mColor.g, mColor.b);
            }

            // RemoteBackgroundControl receives no size request, so its ScaledWidth and
            // ScaledHeight stay 0.
            if (!baseControl.GetType().Equals(typeof(Core.RemoteBackgroundControl)))
            {
                // The design size is divided by the ratio of design resolution to screen
                // resolution; if the design width were 1000 and the screen 500, the ratio would be
                // 2 and a 200-wide control would become 100.
                var controlWidth = baseControl.Width / (Consts.Width / App.ScreenWidth);
                var controlHeight = baseControl.Height / (Consts.Height / App.ScreenHeight);

                layoutControl.WidthRequest = controlWidth;
                ScaledWidth = controlWidth;
                ScaledHeight = controlHeight;
                layoutControl.HeightRequest = controlHeight;
            }

            // The label is added after the background image, so it sits above the image in the
            // layout and fills the whole parent.
            if (baseControl.StringValue != null && baseControl.StringValue != string.Empty && baseControl.GetType().Equals(typeof(Core.BaseControl)))
            {
                layoutControl.Children.Add(
                  label,
                  Constraint.RelativeToParent((p) => p.X),
                  Constraint.RelativeToParent((p) => p.Y),
                  Constraint.RelativeToParent((p) => p.Width),
                  Constraint.RelativeToParent((p) => p.Height)
                );
            }

            // With a position, ScaledX and ScaledY are scaled like the size. Without one, they
            // stay 0 and the layout is instead marked for the top-left corner at automatic size,
            // which only takes effect inside an AbsoluteLayout.
            if (baseControl.Position != null)
            {
                ScaledX = baseControl.Position.X / (Consts.Width / App.ScreenWidth);
                ScaledY = baseControl.Position.Y / (Consts.Height / App.ScreenHeight);
            }
            else
            {
                AbsoluteLayout.SetLayoutFlags(this.layoutControl, AbsoluteLayoutFlags.XProportional | AbsoluteLayoutFlags.YProportional);
                AbsoluteLayout.SetLayoutBounds(this.layoutControl, new Rectangle(0, 0, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
            }

            // Only exact BaseControl instances set Content here.
            if (baseControl.GetType().Equals(typeof(BaseControl)))
            {
                this.Content = layoutControl;
            }
        }

        /// <summary>
        /// Derived views can read the label but cannot replace it.
        /// </summary>
        protected Label label
        {
            get;
            private set;
        }

        /// <summary>
        /// Loads the image from local storage, using a name made of Consts.LatestVersionArchive
        /// followed by the id, and stretches it over the whole layout. It requires layoutControl to
        /// exist already, and nothing is added to the layout when no bytes come back.
        /// </summary>
        public void SetImageLocalRepository(BaseControl baseControl)
        {
            if (baseControl.IDImageLocalRepository != null)
            {
                BackgroundImageControl = new Image();
                BackgroundImageControl.Aspect = Aspect.Fill;

                var imageFileName = Consts.LatestVersionArchive + baseControl.IDImageLocalRepository;

                var bytes = DependencyService.Get<ISaveFile>().GetByteArray(imageFileName);

                if (bytes != null)
                {
                    // The factory opens a new MemoryStream over the same bytes on each call, so
                    // the source can be read more than once.
                    ImageSource imageSource = ImageSource.FromStream(() => new MemoryStream(bytes));
                    BackgroundImageControl.Source = imageSource;

                    layoutControl.Children.Add(
                        BackgroundImageControl,
                        Constraint.RelativeToParent((p) => p.X),
                        Constraint.RelativeToParent((p) => p.Y),
                        Constraint.RelativeToParent((p) => p.Width),
                        Constraint.RelativeToParent((p) => p.Height)
                    );
                }
            }
        }

        /// <summary>
        /// An async void event handler. Taps on a disabled view are ignored, and enabled ones send
        /// the layout and control ids with a null third argument.
        /// </summary>
        public async void LayoutControl_Tapped(object sender, MR.Gestures.TapEventArgs e)
        {
            BaseControlLayout bcLayout = (BaseControlLayout)sender;
            if (this.IsEnabled)
            {
                await myClient.SendTapOnControl(new ClickEventArgs(bcLayout.IdLayout, bcLayout.IdControl, null));
            }
        }

        /// <summary>
        /// Applies only the properties present in props, so absent values leave the current state
        /// untouched.
        /// </summary>
        private void updatePropsBaseControl(ControlProperties props)
        {
            if (props.FontSize.HasValue && label != null)
            {
                double displayCoef;
                if (Device.Idiom != TargetIdiom.Tablet)
                {
                    displayCoef = DependencyService.Get<IOrientationHelper>().getDisplayCoef();
                }
                else
                {
                    displayCoef = 1.0;
                }

                label.FontSize = props.FontSize.Value / displayCoef;
            }

            // The Image is created and added to the layout only once; later updates just swap its
            // Source.
            if (props.IDImageLocalRepository != null)
            {
                var imageFileName = Consts.LatestVersionArchive + props.IDImageLocalRepository;

                var bytes = DependencyService.Get<ISaveFile>().GetByteArray(imageFileName);

                if (bytes != null)
                {
                    ImageSource imageSource = ImageSource.FromStream(() => new MemoryStream(bytes));

                    if (BackgroundImageControl == null)
                    {
                        BackgroundImageControl = new Image();
                        BackgroundImageControl.Aspect = Aspect.Fill;

                        layoutControl.Children.Add(
                            BackgroundImageControl,
                            Constraint.RelativeToParent((p) => p.X),
                            Constraint.RelativeToParent((p) => p.Y),
                            Constraint.RelativeToParent((p) => p.Width),
                            Constraint.RelativeToParent((p) => p.Height)
                        );
                    }

                    BackgroundImageControl.Source = imageSource;
                }
            }

            // A color update clears any image source so the new background color is not hidden
            // behind the old picture.
            if (props.BackgroundColor.HasValue
                && props.IDImageLocalRepository == null
                )
            {
                this.BackgroundColor = Color.FromRgb(props.BackgroundColor.Value.r, props.BackgroundColor.Value.g, props.BackgroundColor.Value.b);

                if (BackgroundImageControl != null)
                {
                    BackgroundImageControl.Source = null;
                }
            }

            // A null or empty string leaves the current text in place rather than clearing it.
            if (props.StringValue != null
                && props.StringValue != string.Empty
                && label != null
                )
            {
                label.Text = props.StringValue;
            }

            if (props.TextColor.HasValue && label != null)
            {
                label.TextColor = Color.FromRgb(props.TextColor.Value.r, props.TextColor.Value.g, props.TextColor.Value.b);
            }

            if (props.Visible.HasValue)
                this.IsVisible = props.Visible.Value;
        }

        public void UpdateValue(ControlProperties props)
        {
            // Updates meant for another layout or control are ignored completely.
            if (layoutControl.IdLayout == props.IdLayout && layoutControl.IdControl == props.IdControl)
            {
                updatePropsBaseControl(props);
                // The type checks are exact and this view is cast to the matching derived view, so
                // the view must have been created as that derived type or the cast throws
                // InvalidCastException.
                if (layoutControl.BaseControl.GetType() == typeof(NumberImageControl))
                {
                    NumberImageControl numberImageControl = (NumberImageControl)layoutControl.BaseControl;

                    // A missing DoubleValue skips the numeric update, while the common properties
                    // above are still applied.
                    if (props.DoubleValue != null)
                        ((UINumberImageControl)this).UpdateValue((double)props.DoubleValue, numberImageControl);
                }

                if (layoutControl.BaseControl.GetType() == typeof(VMeterControl))
                {
                    VMeterControl vmeterControl = (VMeterControl)layoutControl.BaseControl;

                    ((UIVMeterControl)this).UpdateValue((int)props.IntValue, vmeterControl);
                }

                if (layoutControl.BaseControl.GetType() == typeof(GaugeControl))
                {
                    GaugeControl gaugeControl = (GaugeControl)layoutControl.BaseControl;

                    ((UIGaugeControl)this).UpdateValue((int)props.IntValue, gaugeControl);
                }
            }
        }

        /// <summary>
        /// The scaled values are set only in the constructor and remain 0 where it skips them.
        /// </summary>
        public double ScaledX { get; private set; }

        public double ScaledY { get; private set; }

        public double ScaledWidth { get; private set; }

        public double ScaledHeight { get; private set; }
    }

    /// <summary>
    /// Gesture-enabled layout that carries the ids and definition a tap or an update needs to
    /// identify its control.
    /// </summary>
    public class BaseControlLayout : MR.Gestures.RelativeLayout
    {
        public string IdLayout { get; set; }
        public string IdControl { get; set; }
        public Core.BaseControl BaseControl { get; set; }
    }

    /// <summary>
    /// Ordered collection of control views.
    /// </summary>
    public class UIBaseControls : System.Collections.ObjectModel.Collection<UIBaseControl>
    {
        public UIBaseControls()
        {
        }

        /// <summary>
        /// Builds one view per definition in list order, all sharing the same client; an empty list
        /// gives an empty collection.
        /// </summary>
        public UIBaseControls(List<BaseControl> controls, Client.Client tcpClient)
        {
            foreach (var control in controls)
            {
                UIBaseControl bLayout = new UIBaseControl(tcpClient, control);
                Add(bLayout);
            }
        }
    }
}

// Stand-in for Xamarin.Forms (not served here): visual elements, layouts and controls. Layouts
// place their children by the constraints and bounds the code gives (nothing is measured or
// drawn); what the device raises has a public method that raises it, as a renderer would.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Xamarin.Forms
{
	public class VisualElement : Element
	{
		public static readonly BindableProperty BackgroundColorProperty = BindableProperty.Create("BackgroundColor", typeof(Color), typeof(VisualElement), Color.Default);
		public static readonly BindableProperty HeightRequestProperty = BindableProperty.Create("HeightRequest", typeof(double), typeof(VisualElement), -1d);

		public Color BackgroundColor { get { return (Color)GetValue(BackgroundColorProperty); } set { SetValue(BackgroundColorProperty, value); } }
		public double HeightRequest { get { return (double)GetValue(HeightRequestProperty); } set { SetValue(HeightRequestProperty, value); } }
		public double WidthRequest { get; set; } = -1;
		public bool IsVisible { get; set; } = true;
		public bool IsEnabled { get; set; } = true;
		public double Opacity { get; set; } = 1;
		public double Scale { get; set; } = 1;
		public double Rotation { get; set; }
		public double AnchorX { get; set; } = 0.5;
		public double AnchorY { get; set; } = 0.5;
		public double TranslationX { get; set; }
		public double TranslationY { get; set; }
		public double X { get; private set; }
		public double Y { get; private set; }
		public double Width { get; private set; } = -1;
		public double Height { get; private set; } = -1;
		public Rectangle Bounds => new Rectangle(X, Y, Width, Height);

		public event EventHandler SizeChanged;

		/// <summary>
		/// Both are empty here, whereas Xamarin.Forms defers layout updates between them.
		/// </summary>
		public void BatchBegin() { }
		public void BatchCommit() { }

		/// <summary>
		/// Sets the translation at once and ignores length and easing, whereas Xamarin.Forms
		/// animates over length milliseconds.
		/// </summary>
		public Task<bool> TranslateTo(double x, double y, uint length = 250, Easing easing = null)
		{
			TranslationX = x;
			TranslationY = y;
			return Task.FromResult(true);
		}

		/// <summary>Gives the element its bounds, as the platform's layout pass does, and places its children.</summary>
		public void Layout(Rectangle bounds)
		{
			X = bounds.X;
			Y = bounds.Y;
			if (bounds.Width == Width && bounds.Height == Height)
			{
				LayoutChildren();
				return;
			}
			Width = bounds.Width;
			Height = bounds.Height;
			OnSizeAllocated(Width, Height);
			SizeChanged?.Invoke(this, EventArgs.Empty);
		}

		protected virtual void OnSizeAllocated(double width, double height) => LayoutChildren();

		internal virtual void LayoutChildren() { }

		internal void InvalidateLayout()
		{
			if (Width >= 0)
				LayoutChildren();
		}

		internal Rectangle Requested(double x, double y) => new Rectangle(x, y, Math.Max(0, WidthRequest), Math.Max(0, HeightRequest));
	}

	public class GestureRecognizer : Element { }

	public class View : VisualElement
	{
		public LayoutOptions HorizontalOptions { get; set; } = LayoutOptions.Fill;
		public LayoutOptions VerticalOptions { get; set; } = LayoutOptions.Fill;
		public IList<GestureRecognizer> GestureRecognizers { get; } = new List<GestureRecognizer>();
	}

	public abstract class Layout : View
	{
		public Thickness Padding { get; set; }
	}

	public class ContentView : Layout
	{
		View content;

		public View Content { get { return content; } set { var old = content; content = value; ReplaceChild(old, value); } }

		internal override void LayoutChildren() => content?.Layout(new Rectangle(0, 0, Width, Height));
	}

	/// <summary>
	/// Has no LayoutChildren here, so its children get no bounds and keep Width and Height at -1,
	/// whereas Xamarin.Forms stacks them by Orientation and Spacing.
	/// </summary>
	public class StackLayout : Layout
	{
		public StackOrientation Orientation { get; set; }
		public double Spacing { get; set; } = 6;
		public ElementCollection<View> Children { get; }

		public StackLayout() { Children = new ElementCollection<View>(this); }
	}

	public class AbsoluteLayout : Layout
	{
		public const double AutoSize = -1;
		static readonly BindableProperty LayoutFlagsProperty = BindableProperty.Create("LayoutFlags", typeof(AbsoluteLayoutFlags), typeof(AbsoluteLayout));
		static readonly BindableProperty LayoutBoundsProperty = BindableProperty.Create("LayoutBounds", typeof(Rectangle), typeof(AbsoluteLayout), new Rectangle(0, 0, AutoSize, AutoSize));

		public AbsoluteList Children { get; }

		public AbsoluteLayout() { Children = new AbsoluteList(this); }

		public static void SetLayoutFlags(BindableObject bindable, AbsoluteLayoutFlags flags) => bindable.SetValue(LayoutFlagsProperty, flags);

		public static void SetLayoutBounds(BindableObject bindable, Rectangle bounds) => bindable.SetValue(LayoutBoundsProperty, bounds);

		/// <summary>
		/// Ignores LayoutFlags, so bounds are always taken as device units, whereas in
		/// Xamarin.Forms flagged values are proportions of the layout's size.
		/// </summary>
		internal override void LayoutChildren()
		{
			foreach (var child in Children.ToList())
			{
				var bounds = (Rectangle)child.GetValue(LayoutBoundsProperty);
				var requested = child.Requested(bounds.X, bounds.Y);
				child.Layout(new Rectangle(bounds.X, bounds.Y, bounds.Width == AutoSize ? requested.Width : bounds.Width, bounds.Height == AutoSize ? requested.Height : bounds.Height));
			}
		}

		public class AbsoluteList : ElementCollection<View>
		{
			internal AbsoluteList(Element owner) : base(owner) { }

			public void Add(View view, Rectangle bounds)
			{
				SetLayoutBounds(view, bounds);
				Add(view);
			}

			public void Add(View view, Point position) => Add(view, new Rectangle(position.X, position.Y, AutoSize, AutoSize));
		}
	}

	public class Constraint
	{
		readonly Func<RelativeLayout, double> compute;

		Constraint(Func<RelativeLayout, double> compute) { this.compute = compute; }

		internal double Compute(RelativeLayout parent) => compute(parent);

		public static Constraint Constant(double size) => new Constraint(_ => size);

		public static Constraint RelativeToParent(Func<RelativeLayout, double> measure) => new Constraint(measure);

		public static Constraint RelativeToView(View view, Func<RelativeLayout, View, double> measure) => new Constraint(parent => measure(parent, view));
	}

	public class RelativeLayout : Layout
	{
		readonly Dictionary<View, Constraint[]> constraints = new Dictionary<View, Constraint[]>();

		public RelativeList Children { get; }

		public RelativeLayout() { Children = new RelativeList(this); }

		internal override void LayoutChildren()
		{
			foreach (var child in Children.ToList())
			{
				var c = constraints.TryGetValue(child, out var found) ? found : new Constraint[4];
				var requested = child.Requested(c[0]?.Compute(this) ?? 0, c[1]?.Compute(this) ?? 0);
				child.Layout(new Rectangle(requested.X, requested.Y, c[2]?.Compute(this) ?? requested.Width, c[3]?.Compute(this) ?? requested.Height));
			}
		}

		public class RelativeList : ElementCollection<View>
		{
			readonly RelativeLayout owner;

			internal RelativeList(RelativeLayout owner) : base(owner) { this.owner = owner; }

			public void Add(View view, Constraint xConstraint = null, Constraint yConstraint = null, Constraint widthConstraint = null, Constraint heightConstraint = null)
			{
				owner.constraints[view] = new[] { xConstraint, yConstraint, widthConstraint, heightConstraint };
				base.Add(view);
			}
		}
	}

	public class Label : View
	{
		public static readonly BindableProperty TextProperty = BindableProperty.Create("Text", typeof(string), typeof(Label));
		public static readonly BindableProperty TextColorProperty = BindableProperty.Create("TextColor", typeof(Color), typeof(Label), Color.Default);
		public static readonly BindableProperty FontProperty = BindableProperty.Create("Font", typeof(Font), typeof(Label));

		public string Text { get { return (string)GetValue(TextProperty); } set { SetValue(TextProperty, value); } }
		public Color TextColor { get { return (Color)GetValue(TextColorProperty); } set { SetValue(TextColorProperty, value); } }
		public double FontSize { get; set; }
		public FontAttributes FontAttributes { get; set; }
		public TextAlignment HorizontalTextAlignment { get; set; }
		public TextAlignment VerticalTextAlignment { get; set; }
	}

	public class Button : View
	{
		public static readonly BindableProperty TextColorProperty = BindableProperty.Create("TextColor", typeof(Color), typeof(Button), Color.Default);
		public static readonly BindableProperty FontProperty = BindableProperty.Create("Font", typeof(Font), typeof(Button));
		public static readonly BindableProperty BorderRadiusProperty = BindableProperty.Create("BorderRadius", typeof(int), typeof(Button));

		public string Text { get; set; }

		public event EventHandler Clicked;

		/// <summary>Raised by the platform when the user taps the button.</summary>
		public void SendClicked() => Clicked?.Invoke(this, EventArgs.Empty);
	}

	public class Entry : View
	{
		/// <summary>
		/// A plain property here that cannot be bound and raises no TextChanged or PropertyChanged,
		/// unlike Xamarin.Forms.
		/// </summary>
		public string Text { get; set; }
		public string Placeholder { get; set; }
		public Keyboard Keyboard { get; set; } = Keyboard.Text;
		public bool IsPassword { get; set; }
	}

	public class DatePicker : View
	{
		public DateTime Date { get; set; } = DateTime.Today;
	}

	public class TimePicker : View
	{
		public TimeSpan Time { get; set; }
		public string Format { get; set; }
	}

	public class ActivityIndicator : View
	{
		public bool IsRunning { get; set; }
		public Color Color { get; set; } = Color.Default;
	}

	public abstract class ImageSource
	{
		public static ImageSource FromFile(string file) => new FileImageSource { File = file };

		public static ImageSource FromStream(Func<Stream> stream) => new StreamImageSource { Stream = stream };
	}

	public class FileImageSource : ImageSource
	{
		public string File { get; set; }
	}

	public class StreamImageSource : ImageSource
	{
		public Func<Stream> Stream { get; set; }
	}

	public class Image : View
	{
		public static readonly BindableProperty SourceProperty = BindableProperty.Create("Source", typeof(ImageSource), typeof(Image));

		public ImageSource Source { get { return (ImageSource)GetValue(SourceProperty); } set { SetValue(SourceProperty, value); } }
		public Aspect Aspect { get; set; }
	}

	public class MenuItem : Element
	{
		public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create("CommandParameter", typeof(object), typeof(MenuItem));

		public object CommandParameter { get { return GetValue(CommandParameterProperty); } set { SetValue(CommandParameterProperty, value); } }
		public string Text { get; set; }
		public bool IsDestructive { get; set; }

		public event EventHandler Clicked;

		/// <summary>Raised by the platform when the user chooses the item.</summary>
		public void Activate() => Clicked?.Invoke(this, EventArgs.Empty);
	}

	public class ToolbarItem : MenuItem { }

	public class Cell : Element
	{
		public ElementCollection<MenuItem> ContextActions { get; }

		public Cell() { ContextActions = new ElementCollection<MenuItem>(this); }
	}

	public class ViewCell : Cell
	{
		View view;

		public View View { get { return view; } set { var old = view; view = value; ReplaceChild(old, value); } }
	}

	public class DataTemplate
	{
		readonly Type type;

		public DataTemplate(Type type) { this.type = type; }

		public object CreateContent() => Activator.CreateInstance(type);
	}

	/// <summary>
	/// Takes only an Action: CanExecute is always true, the parameter is ignored and
	/// CanExecuteChanged handlers are dropped. Xamarin.Forms Command also accepts a canExecute
	/// function and raises CanExecuteChanged on ChangeCanExecute.
	/// </summary>
	public class Command : ICommand
	{
		readonly Action execute;

		public Command(Action execute) { this.execute = execute; }

		public event EventHandler CanExecuteChanged { add { } remove { } }

		public bool CanExecute(object parameter) => true;

		public void Execute(object parameter) => execute();
	}

	public class ItemTappedEventArgs : EventArgs
	{
		public object Group { get; }
		public object Item { get; }

		public ItemTappedEventArgs(object group, object item)
		{
			Group = group;
			Item = item;
		}
	}

	public class ListView : View
	{
		IEnumerable itemsSource;

		public int RowHeight { get; set; }
		public bool IsPullToRefreshEnabled { get; set; }
		public bool IsRefreshing { get; set; }
		public ICommand RefreshCommand { get; set; }
		public DataTemplate ItemTemplate { get; set; }
		public Color SeparatorColor { get; set; }
		public SeparatorVisibility SeparatorVisibility { get; set; }

		/// <summary>One cell per item, made from ItemTemplate with the item as its BindingContext.</summary>
		public IReadOnlyList<Cell> Cells { get; private set; } = new List<Cell>();

		/// <summary>
		/// Cells are built once when ItemsSource is set, and later changes to an observable
		/// collection are not followed, unlike Xamarin.Forms.
		/// </summary>
		public IEnumerable ItemsSource
		{
			get { return itemsSource; }
			set
			{
				itemsSource = value;
				var cells = new List<Cell>();
				foreach (var item in value ?? new object[0])
				{
					var cell = (Cell)ItemTemplate.CreateContent();
					cell.Parent = this;
					cell.BindingContext = item;
					cells.Add(cell);
				}
				Cells = cells;
			}
		}

		public event EventHandler<ItemTappedEventArgs> ItemTapped;

		public void EndRefresh() => IsRefreshing = false;

		/// <summary>Raised by the platform when the user taps a row.</summary>
		public void SendItemTapped(object item) => ItemTapped?.Invoke(this, new ItemTappedEventArgs(null, item));

		/// <summary>Raised by the platform when the user pulls the list down to refresh it.</summary>
		public void SendRefreshing()
		{
			if (!IsPullToRefreshEnabled)
				return;
			IsRefreshing = true;
			RefreshCommand?.Execute(null);
		}
	}

	public class PinchGestureUpdatedEventArgs : EventArgs
	{
		public GestureStatus Status { get; set; }
		public double Scale { get; set; } = 1;
		public Point ScaleOrigin { get; set; }
	}

	public class PanUpdatedEventArgs : EventArgs
	{
		public GestureStatus StatusType { get; set; }
		public double TotalX { get; set; }
		public double TotalY { get; set; }
	}

	public class PinchGestureRecognizer : GestureRecognizer
	{
		public event EventHandler<PinchGestureUpdatedEventArgs> PinchUpdated;
	}

	public class PanGestureRecognizer : GestureRecognizer
	{
		public event EventHandler<PanUpdatedEventArgs> PanUpdated;
	}
}

// Stand-in for Xamarin.Forms (not served here): the device, its platform and screen, set once by
// the host through Forms.Init, and the value types the app uses.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;

namespace Xamarin.Forms
{
	public static class Forms
	{
		static MainThread mainThread;

		internal static double ScreenWidth, ScreenHeight;

		/// <summary>What the platform head does at start: the device's platform, idiom and screen, and its main thread.</summary>
		public static void Init(string runtimePlatform, TargetIdiom idiom, double screenWidth, double screenHeight)
		{
			Device.RuntimePlatform = runtimePlatform;
			Device.OS = runtimePlatform == Device.iOS ? TargetPlatform.iOS : runtimePlatform == Device.Android ? TargetPlatform.Android : TargetPlatform.Windows;
			Device.Idiom = idiom;
			ScreenWidth = screenWidth;
			ScreenHeight = screenHeight;
			if (mainThread == null)
				mainThread = new MainThread();
		}

		internal static void Post(Action action) => mainThread.Post(_ => action(), null);
	}

	public enum TargetPlatform { Other, iOS, Android, WinPhone, Windows }

	public enum TargetIdiom { Unsupported, Phone, Tablet, Desktop }

	public static class Device
	{
		public const string iOS = "iOS";
		public const string Android = "Android";
		public const string UWP = "UWP";

		static readonly List<Timer> timers = new List<Timer>();

		public static string RuntimePlatform { get; internal set; }
		public static TargetPlatform OS { get; internal set; }
		public static TargetIdiom Idiom { get; internal set; }

		public static T OnPlatform<T>(T iOS, T Android, T WinPhone)
			=> OS == TargetPlatform.iOS ? iOS : OS == TargetPlatform.Android ? Android : WinPhone;

		public static void BeginInvokeOnMainThread(Action action) => Forms.Post(action);

		public static void StartTimer(TimeSpan interval, Func<bool> callback)
		{
			Timer timer = null;
			timer = new Timer(_ => Forms.Post(() =>
			{
				if (!callback())
				{
					lock (timers)
						timers.Remove(timer);
					timer.Dispose();
				}
			}), null, interval, interval);
			lock (timers)
				timers.Add(timer);
		}
	}

	/// <summary>
	/// The record's positional constructor stores the components as given, so values outside 0 to 1
	/// survive, and Default depends on that for its -1s. Xamarin.Forms' public Color constructor
	/// clamps them; this stub clamps only in FromRgba.
	/// </summary>
	public readonly record struct Color(double R, double G, double B, double A)
	{
		public static readonly Color Default = new Color(-1, -1, -1, -1);
		public static readonly Color Transparent = new Color(1, 1, 1, 0);
		public static readonly Color Black = FromHex("#000000");
		public static readonly Color White = FromHex("#FFFFFF");
		public static readonly Color Aqua = FromHex("#00FFFF");
		public static readonly Color Blue = FromHex("#0000FF");
		public static readonly Color Fuchsia = FromHex("#FF00FF");
		public static readonly Color Gray = FromHex("#808080");
		public static readonly Color Green = FromHex("#008000");
		public static readonly Color Lime = FromHex("#00FF00");
		public static readonly Color Maroon = FromHex("#800000");
		public static readonly Color Navy = FromHex("#000080");
		public static readonly Color Olive = FromHex("#808000");
		public static readonly Color Orange = FromHex("#FFA500");
		public static readonly Color Purple = FromHex("#800080");
		public static readonly Color Pink = FromHex("#FF66FF");
		public static readonly Color Red = FromHex("#FF0000");
		public static readonly Color Silver = FromHex("#C0C0C0");
		public static readonly Color Teal = FromHex("#008080");
		public static readonly Color Yellow = FromHex("#FFFF00");

		public static Color FromRgba(double r, double g, double b, double a)
			=> new Color(Math.Clamp(r, 0, 1), Math.Clamp(g, 0, 1), Math.Clamp(b, 0, 1), Math.Clamp(a, 0, 1));

		public static Color FromRgb(int r, int g, int b) => FromRgba(r / 255.0, g / 255.0, b / 255.0, 1);

		/// <summary>
		/// Only six-digit RGB strings give what Xamarin.Forms gives. The three-, four- and
		/// eight-digit forms come out wrong here. An invalid string throws FormatException here,
		/// where Xamarin.Forms returns Color.Default.
		/// </summary>
		public static Color FromHex(string hex)
		{
			var rgb = int.Parse(hex.TrimStart('#'), NumberStyles.HexNumber);
			return FromRgb(rgb >> 16 & 0xFF, rgb >> 8 & 0xFF, rgb & 0xFF);
		}

		public Color MultiplyAlpha(double alpha) => new Color(R, G, B, A * alpha);
	}

	public readonly record struct Point(double X, double Y);

	public readonly record struct Rectangle(double X, double Y, double Width, double Height)
	{
		public double Left => X;
		public double Top => Y;
		public double Right => X + Width;
		public double Bottom => Y + Height;
	}

	public readonly record struct Thickness(double Left, double Top, double Right, double Bottom)
	{
		public Thickness(double uniformSize) : this(uniformSize, uniformSize, uniformSize, uniformSize) { }
	}

	public enum LayoutAlignment { Start, Center, End, Fill }

	public readonly record struct LayoutOptions(LayoutAlignment Alignment, bool Expands)
	{
		public static readonly LayoutOptions Start = new LayoutOptions(LayoutAlignment.Start, false);
		public static readonly LayoutOptions Center = new LayoutOptions(LayoutAlignment.Center, false);
		public static readonly LayoutOptions End = new LayoutOptions(LayoutAlignment.End, false);
		public static readonly LayoutOptions Fill = new LayoutOptions(LayoutAlignment.Fill, false);
		public static readonly LayoutOptions StartAndExpand = new LayoutOptions(LayoutAlignment.Start, true);
		public static readonly LayoutOptions CenterAndExpand = new LayoutOptions(LayoutAlignment.Center, true);
		public static readonly LayoutOptions EndAndExpand = new LayoutOptions(LayoutAlignment.End, true);
		public static readonly LayoutOptions FillAndExpand = new LayoutOptions(LayoutAlignment.Fill, true);
	}

	public enum NamedSize { Default, Micro, Small, Medium, Large }

	public readonly record struct Font(NamedSize NamedSize)
	{
		public static Font SystemFontOfSize(NamedSize size) => new Font(size);
	}

	public enum TextAlignment { Start, Center, End }
	public enum FontAttributes { None, Bold, Italic }
	public enum Aspect { AspectFit, AspectFill, Fill }
	public enum StackOrientation { Vertical, Horizontal }
	public enum SeparatorVisibility { Default, None }
	public enum GestureStatus { Started, Running, Completed, Canceled }

	[Flags]
	public enum AbsoluteLayoutFlags { None = 0, XProportional = 1, YProportional = 2, WidthProportional = 4, HeightProportional = 8 }

	public sealed class Keyboard
	{
		public static readonly Keyboard Text = new Keyboard();
		public static readonly Keyboard Numeric = new Keyboard();
		public static readonly Keyboard Telephone = new Keyboard();
	}

	public sealed class Easing
	{
		public static readonly Easing CubicIn = new Easing();
		public static readonly Easing CubicOut = new Easing();
	}

	public class Setter
	{
		public BindableProperty Property { get; set; }
		public object Value { get; set; }
	}

	public class Style
	{
		public Type TargetType { get; }
		public IList<Setter> Setters { get; } = new List<Setter>();

		public Style(Type targetType) { TargetType = targetType; }
	}

	public class ResourceDictionary : Dictionary<string, object>
	{
		public void Add(Style implicitStyle) => this[implicitStyle.TargetType.FullName] = implicitStyle;
	}
}

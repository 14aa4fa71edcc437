// Stand-in for MR.Gestures (not served here): gesture-aware pages and layouts. The device's
// gestures reach them through a public Send method per event, as its renderer would raise them.
using System;

namespace MR.Gestures
{
	public enum Direction { NotClear, Left, Right, Up, Down }

	public class GestureEventArgs : EventArgs
	{
		public Xamarin.Forms.Point[] Touches { get; set; } = new Xamarin.Forms.Point[0];
		public int NumberOfTouches { get; set; } = 1;
		public Xamarin.Forms.Rectangle ViewPosition { get; set; }
	}

	public class TapEventArgs : GestureEventArgs
	{
		public int NumberOfTaps { get; set; } = 1;
	}

	public class DownUpEventArgs : GestureEventArgs { }

	public class LongPressEventArgs : GestureEventArgs { }

	public class PanEventArgs : GestureEventArgs
	{
		public Xamarin.Forms.Point DeltaDistance { get; set; }
	}

	public class PinchEventArgs : GestureEventArgs
	{
		public double DeltaScale { get; set; } = 1;
		public double TotalScale { get; set; } = 1;
	}

	public class SwipeEventArgs : GestureEventArgs
	{
		public Direction Direction { get; set; }
	}

	/// <summary>
	/// Unlike MR.Gestures, whose ContentPage raises the gesture events, this stub's page has none.
	/// </summary>
	public class ContentPage : Xamarin.Forms.ContentPage { }

	public class StackLayout : Xamarin.Forms.StackLayout { }

	public class RelativeLayout : Xamarin.Forms.RelativeLayout
	{
		public event EventHandler<TapEventArgs> Tapped;

		public void SendTapped(TapEventArgs e) => Tapped?.Invoke(this, e);
	}

	public class AbsoluteLayout : Xamarin.Forms.AbsoluteLayout
	{
		public event EventHandler<TapEventArgs> Tapping;
		public event EventHandler<TapEventArgs> Tapped;
		public event EventHandler<TapEventArgs> DoubleTapped;
		public event EventHandler<DownUpEventArgs> Down;
		public event EventHandler<DownUpEventArgs> Up;
		public event EventHandler<PanEventArgs> Panning;
		public event EventHandler<PinchEventArgs> Pinching;
		public event EventHandler<LongPressEventArgs> LongPressing;
		public event EventHandler<SwipeEventArgs> Swiped;

		public void SendTapping(TapEventArgs e) => Tapping?.Invoke(this, e);
		public void SendTapped(TapEventArgs e) => Tapped?.Invoke(this, e);
		public void SendDoubleTapped(TapEventArgs e) => DoubleTapped?.Invoke(this, e);
		public void SendDown(DownUpEventArgs e) => Down?.Invoke(this, e);
		public void SendUp(DownUpEventArgs e) => Up?.Invoke(this, e);
		public void SendPanning(PanEventArgs e) => Panning?.Invoke(this, e);
		public void SendPinching(PinchEventArgs e) => Pinching?.Invoke(this, e);
		public void SendLongPressing(LongPressEventArgs e) => LongPressing?.Invoke(this, e);
		public void SendSwiped(SwipeEventArgs e) => Swiped?.Invoke(this, e);
	}
}

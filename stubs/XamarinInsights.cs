// Stand-in for Xamarin.Insights (not served here), an analytics service: it sends nothing.
namespace Xamarin
{
	public static class Insights
	{
		public static void Track(string trackIdentifier) { }
	}
}

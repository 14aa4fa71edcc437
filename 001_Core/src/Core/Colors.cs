/*
 * Holds one RGB color as three byte channels, each ranging from 0 to 255.
 */
namespace Core
{
	public struct ColorRGB
	{
		public byte r { get; set; }
		public byte g { get; set; }
		public byte b { get; set; }
	}
}

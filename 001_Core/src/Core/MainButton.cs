/*
 * Describes one main button by its id, background image name, enabled flag and blink time.
 */
namespace Core
{
    public class MainButton
    {
        public string Id { get; set; }
		public string BackgroundImage { get; set; }
		public bool Enabled { get; set; }
		public int BlinkTime { get; set; }


		public MainButton(string id, string BackgroundImage, bool enabled) {
            Id = id;
			this.BackgroundImage = BackgroundImage;
            Enabled = enabled;
			// The three-argument form always sets a blink time of zero.
			BlinkTime = 0;
        }

		public MainButton(string id, string BackgroundImage, bool enabled,int blinkTime) {
			Id = id;
			this.BackgroundImage = BackgroundImage;
			Enabled = enabled;
			BlinkTime = blinkTime;
		}

		/// <summary>
		/// Leaves every member at its default, so the id and image are null.
		/// </summary>
		public MainButton() { }

    }
}

/*
 * A background control carrying raw image bytes.
 */
namespace Core
{
    public class RemoteBackgroundControl:BaseControl
    {
        /// <summary>
        /// Hides the inherited Image, so code that writes Image through a ControlProperties
        /// reference sets the other property.
        /// </summary>
        public byte[] Image { get; set; }

        public RemoteBackgroundControl() { }

        public RemoteBackgroundControl(byte[] image) {
            Image = image;
        }
    }
}

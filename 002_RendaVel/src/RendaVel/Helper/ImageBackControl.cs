/*
 * An Image whose IsActive flag shows it at full opacity when set, and hides it and drops its
 * picture when cleared.
 */
using Xamarin.Forms;

namespace RendaVel.Helper
{
    public class ImageBackControl : Image
    {
        private bool isActive;

        public ImageBackControl()
        {            
        }

        public bool IsActive
        {
            get
            {
                return this.isActive;
            }
            set
            {
                // Only a real change has any effect. Clearing also sets Source to null, so turning
                // it back on shows nothing until a new Source is assigned.
                if (isActive != value)
                {
                    isActive = value;
                    if (isActive)
                        this.Opacity = 1;
                    else
                    {
                        this.Opacity = 0;
                        this.Source = null;
                    }
                }
            }
        }
    }
}

/*
 * An Image whose IsActive flag also depends on IsEnabled: active and enabled shows it fully,
 * active but disabled dims it to 0.2, and inactive hides it and clears its picture.
 */
using Xamarin.Forms;

namespace RendaVel.Helper
{
    public class MainButtonBackControl : Image
    {
        private bool isActive;

        public MainButtonBackControl()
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
                if (isActive != value)
                {
                    isActive = value;
                    // IsEnabled is read only when IsActive changes, so changing IsEnabled later
                    // does not update the opacity.
                    if (isActive)
                        if (this.IsEnabled)
                        {
                            this.Opacity = 1;
                        }
                        else
                        {
                            this.Opacity = 0.2;
                        }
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

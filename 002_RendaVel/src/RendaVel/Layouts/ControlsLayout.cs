/*
 * A zoomable layout that holds number, vertical meter and gauge controls beside the base controls,
 * and routes server value updates to the matching control by layout and control id.
 */
using System.Linq;
using RendaVel.Controls;
using Core;

namespace RendaVel.Layouts
{
    public class ControlsLayout : BaseLayout
    {
        public UINumberImageControls ControlsNumber = new UINumberImageControls();
        public UIVMeterControls ControlsVMeter = new UIVMeterControls();
        public UIGaugeControls ControlsGauge = new UIGaugeControls();

        public ControlsLayout(Client.Client client, string idLayout, ColorRGB colorBackGround) : base(client, idLayout, colorBackGround)
        {           
            // The layout starts with no children, so UpdateValue does nothing until controls have
            // been added.
            if (this.Children.Count > 0)
            {
                this.Children.Clear();
            }
        }      

        public void UpdateValue(Core.ControlProperties props)
        {                      
            if (this.idLayout == props.IdLayout && this.Children.Count > 0)
            {
                // The four collections are searched in order, base controls first. The first
                // control whose layout id and control id both match gets the update; unknown ids
                // are ignored.
                var item = Controls.Concat(ControlsNumber).Concat(ControlsVMeter).Concat(ControlsGauge)
                .FirstOrDefault(c => c.layoutControl.IdLayout == props.IdLayout && c.layoutControl.IdControl == props.IdControl);

                if (item != null)
                {
                    item.UpdateValue(props);
                }
            }
        }
    }
}

/*
 * Wraps each Core.VMeterControl in a UIVMeterControl that shares one TCP client and target layout,
 * and collects the wrappers in input order.
 */
using System;
using System.Collections.Generic;

using Xamarin.Forms;
using System.Collections.ObjectModel;
using Core;
using Client;

using RendaVel.Layouts;

namespace RendaVel.Controls
{
    public class UIVMeterControls : Collection<UIVMeterControl>
    {
        public UIVMeterControls()
        {
        }

        public UIVMeterControls (List<Core.VMeterControl> controls, Client.Client tcpClient, ControlsLayout layoutToRender)
        {
            foreach (VMeterControl control in controls)
            {
                UIVMeterControl vmeter = new UIVMeterControl (tcpClient, control, control.Type, control.Side, layoutToRender);
                // AddVMeter runs before the wrapper joins the collection, so the collection holds
                // only meters on which it has already been called.
                vmeter.AddVMeter();
                Add (vmeter);
            }
        }
    }
}

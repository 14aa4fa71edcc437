/*
 * Builds one UINumberImageControl per NumberImageControl model, in list order, all sharing one
 * client. The parameterless constructor leaves the collection empty.
 */
using Core;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace RendaVel.Controls
{
    public class UINumberImageControls : Collection<UINumberImageControl>
    {
        public UINumberImageControls()
        {

        }
        public UINumberImageControls(List<NumberImageControl> controls, Client.Client tcpClient)
        {
            foreach(NumberImageControl c in controls)
            {
                UINumberImageControl control = new UINumberImageControl(tcpClient, c);
				this.Add(control);
            }
        }
    }
}

/*
 * Event data carrying the MenuItem that raised the event.
 */
using System;

namespace Core
{
    public class MenuItemEventArgs:EventArgs
    {
		public MenuItem Sender { get; private set; }

		public MenuItemEventArgs(MenuItem sender) {
            Sender = sender;
        }


    }
}

/*
 * Event data wrapping the MainButton that raised the event, fixed at construction.
 */
using System;

namespace Core
{
    public class MainButtonEventArgs : EventArgs
    {
        public MainButton Sender { get; private set; }

        public MainButtonEventArgs(MainButton sender)
        {
            Sender = sender;
        }
    }
}

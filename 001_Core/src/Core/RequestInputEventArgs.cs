/*
 * Event data that pairs a layout id and a control id with a string value, each fixed by the
 * constructor.
 */
using System;

namespace Core
{
    public class RequestInputEventArgs:EventArgs
    {
        public string IdLayout { get; private set; }
        public string IdControl { get; private set; }
        public string Value { get; private set; }

        public RequestInputEventArgs(string idLayout, string idControl, string value) {
            this.IdLayout = idLayout;
            this.IdControl = idControl;
            this.Value = value;
        }
    }
}

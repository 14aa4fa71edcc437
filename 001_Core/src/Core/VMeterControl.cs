using System;

namespace Core
{
    public class VMeterControl : BaseControl
    {
        public enum VMeterSide
        {
            Left,
            Right,
            Both
        }

        public enum VMeterOrientation
        {
            Vertical,
            Horizontal
        }

        public enum VMeterType
        {
            Car, Truck, Motorbike, Pedal, Time
        }

        public enum VMeterSize
        {
            Big,
            Small
        }

        private VMeterSide side;
        private VMeterType type;

        public VMeterSide Side { get { return side; } set { side = value; } }

        public VMeterType Type {
            get { return type; }
            set {
                type = value;
                if (value == VMeterType.Car ||value==VMeterType.Motorbike ||value==VMeterType.Truck)
                {
                    Size = VMeterSize.Big;
                }
                else
                {
                    Size = VMeterSize.Small;
                }
            }
        }

        public VMeterOrientation Orientation { get; set; }

        public VMeterSize Size { get; set; }

        public VMeterControl()
        {
			TypeControl = TypeControl.VMeter;
		}
    }
}

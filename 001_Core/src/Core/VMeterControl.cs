/*
 * A meter control with a side, orientation, size and meter type, marked as VMeter by its
 * constructor. Size is plain settable, but the Type setter also overwrites it.
 */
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
            BrakeMaxPressure, ParkingValue, SpringActingTime, ChangingLane, CarBraking
        }

        public enum VMeterSize
        {
            Big,
            Small
        }

        private VMeterSide side;
        private VMeterType type;

        public VMeterSide Side { get { return side; } set { side = value; } }

        /// <summary>
        /// Because setting Type resets Size, Size keeps an explicit value only if it is assigned
        /// after Type, for example when JSON lists Size after Type.
        /// </summary>
        public VMeterType Type {
            get { return type; }
            set {
                type = value;
                // BrakeMaxPressure, SpringActingTime and ParkingValue select Big, and ChangingLane
                // and CarBraking select Small. For example, Type = CarBraking sets Size to Small.
                if (value == VMeterType.BrakeMaxPressure ||value==VMeterType.SpringActingTime ||value==VMeterType.ParkingValue)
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

        /// <summary>
        /// A new control has Size Big and Type BrakeMaxPressure, both being the first enum values,
        /// which already matches the setter's rule.
        /// </summary>
        public VMeterSize Size { get; set; }

        public VMeterControl()
        {
			TypeControl = TypeControl.VMeter;
		}
    }
}

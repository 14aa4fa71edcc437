/*
 * A numeric display control with a decimal value, a color and a validity range given by two terms
 * and an inside-or-outside condition; the constructor marks it as Number.
 */
using Newtonsoft.Json;

namespace Core
{
    public class NumberImageControl : BaseControl
    {
        public double FirstTermOfValidity { get; set; }

        public double SecondTermOfValidity { get; set; }

        public ConditionValidity ConditionValidity { get; set; }

        public NumberColor Color { get; set; }

		public decimal Value { get; set; }

        public NumberImageControl()
        {
			TypeControl = TypeControl.Number;
        }
    }
}

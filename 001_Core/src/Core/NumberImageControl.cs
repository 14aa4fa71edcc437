using Newtonsoft.Json;

namespace Core
{
    public class NumberImageControl : BaseControl
    {
        public decimal FirstTermOfValidity { get; set; }

        public decimal SecondTermOfValidity { get; set; }

        public ConditionValidity ConditionValidity { get; set; }

        public NumberColor Color { get; set; }

		public decimal Value { get; set; }

        public NumberImageControl()
        {
			TypeControl = TypeControl.Number;
        }
    }
}

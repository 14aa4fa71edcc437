/*
 * Describes a requested input: the target control id, the placeholder text and the expected value
 * type, all fixed at construction.
 */
using System;

namespace Core
{
    public class UserInput
    {
        public string IdControl { get; private set; }
        public string Placeholder { get; private set; }
		public EnumType Type { get; private set; }
        public UserInput(string idControl, string placeholder,EnumType type) {
            IdControl = idControl;
            Placeholder = placeholder;
            Type = type;
        }
    }
}

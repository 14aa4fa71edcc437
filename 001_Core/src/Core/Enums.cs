/*
 * Declares the enums used across the model: server kind, alignments, control kind, validity
 * condition, number color and input value type.
 */
using System;

namespace Core
{
    public enum ServerType
    {
        Probing, Manual, Encrypted, Auto, Empty
    }

	public enum HorizonalAlignments { Left,Center,Right }
	public enum VerticalAlignments { Top ,Center , Bottom }

	public enum TypeControl { Base,Number,VMeter,Gauge }
	public enum ConditionValidity { IsInValidityRange, IsNotInValidityRange }
	public enum NumberColor { Red, White, Yellow, Blue }

	public enum EnumType { String ,Int32 ,DateTime ,Time }
}

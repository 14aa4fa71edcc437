using System;

namespace Core
{
    public enum ServerType
    {
        Probing, Manual
    }

	public enum HorizonalAlignments { Left,Center,Right }
	public enum VerticalAlignments { Top ,Middle , Bottom }

	public enum TypeControl { Base,Number,VMeter,Gauge }
	public enum ConditionValidity { Up, Down }
	public enum NumberColor { Red, White, Yellow, Blue }

	public enum EnumType { String ,Number ,Date ,Time }
}

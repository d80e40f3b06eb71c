/*
 * Field-only Unity PropertyAttribute that stores the names of an enum type, ordered by underlying
 * value as Enum.GetNames returns them.
 */
using System;
using UnityEngine;

namespace PriviTia
{
	[AttributeUsage(AttributeTargets.Field)]
	public class EnumArrayLabelsAttribute : PropertyAttribute
	{
		internal string[] enumStrings;

		public EnumArrayLabelsAttribute(Type enumType)
		{
			enumStrings = Enum.GetNames(enumType);
		}
	}
}

using System;
using System.ComponentModel;
using System.Reflection;

namespace Common.Utils
{
	public static class EnumUtils
	{
		// The member's [Description], else its name.
		public static string StringValue(this Enum value)
		{
			var field = value.GetType().GetField(value.ToString());
			var description = field != null ? field.GetCustomAttribute<DescriptionAttribute>() : null;
			return description != null ? description.Description : value.ToString();
		}

		// Finds the member whose [Description] or name is text.
		public static bool TryGetEnumValue<T>(string text, out T value) where T : struct
		{
			foreach (T candidate in Enum.GetValues(typeof(T)))
			{
				var member = (Enum)(object)candidate;
				if (member.StringValue() == text || member.ToString() == text)
				{
					value = candidate;
					return true;
				}
			}
			value = default(T);
			return false;
		}
	}
}

/*
 * Defines combinable account status bits and a text-to-boolean reader with a fallback value.
 */
using System;

namespace BCAPI
{
	//Note - this is ints so we can consume as flags
    [Flags]
    public enum BCAPISiteStatus : uint 
    { 
		UNKNOWN = 0, TRIAL_IN_PROGRESS = 1, 
		TRIAL_EXPIRED = 2 , 
		GRACE_PERIOD = 4, 
		DELETED = 8, 
		DISABLED = 16, 
		PAID = 32, 
		FREE = 64 
	} 


	public static class ParsingUtils
	{
	    //Helper method; C# does not provide a bool.Parse(string, default)
		public static bool ToBool(string str, bool def)
		{
			// Matches "true" or "false" in any case; null, empty or other text returns def, e.g.
			// ToBool("Yes", true) is true.
			bool result = def;
			if(!string.IsNullOrEmpty(str))
			{
				if (str.ToLower() == "false")
				{
					result = false;
				}
				else if(str.ToLower() == "true")
				{
					result = true;
				}
			}
			return result;
		}
	}

}

/*
 * Wraps a native dynamically typed value in a managed HybridObject and reads and writes it through
 * static native-call delegates shared by all instances. Each typed getter first asks for the
 * value's type name and returns a fallback when the type does not match: an empty string, false,
 * int.MinValue, NaN, -1 or a new default instance. Setters pass the value straight to the native
 * side. Arrays and dictionaries hold further instances, and a color converts to and from a
 * dictionary with the keys r, g, b and a.
 */
using Common.Utils;
using Common.Drawbot;
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Common.UI
{
public class any_regular_t : HybridObject
{
	/// <summary>
	/// These are type names as reported by valueType; bool and double values are instead compared
	/// against the literals "bool" and "double" below.
	/// </summary>
	protected const string empty_t = "empty_t:version_1:adobe";
    protected const string name_t = "name_t:version_1:adobe";
	protected const string string_t = "string_t:version_1:adobe";
	protected const string array_t = "vector:version_1:adobe";
	protected const string dictionary_t = "closed_hash_map:version_1:adobe";

	public any_regular_t(IntPtr nativeObj) : base(nativeObj)
	{
		RegisterCallbacks();
	}

	public any_regular_t()
	{
		RegisterCallbacks();
	}
	public any_regular_t(string s)
	{
		RegisterCallbacks();

		stringValue = s;
	}

    public any_regular_t(double d)
    {
        RegisterCallbacks();

        doubleValue = d;
    }

    public any_regular_t(bool b)
    {
        RegisterCallbacks();

        boolValue = b;
    }
    protected override string nativeTypeName
    {
        get
        {
            return "any_regular_t";
        }
    }

    public String valueType 
	{ 
		get
		{
			// The first call passes no buffer and size 0, and the int it returns sizes the
			// StringBuilder; the second call fills it. Strings and names use the same two-call
			// pattern.
			StringBuilder textBuffer = new StringBuilder(getTypeCallback(nativeObjPtr, null, 0));
			getTypeCallback(nativeObjPtr, textBuffer, textBuffer.Capacity);
			return textBuffer.ToString();
		}
	}

    public String stringValue 
	{ 
		get
		{
			// Only a value whose type is string_t is read here. A name value gives String.Empty
			// and has to be read through nameValue.
			if(valueType == string_t)
			{
				StringBuilder textBuffer = new StringBuilder(getStringCallback(nativeObjPtr, null, 0));
				getStringCallback(nativeObjPtr, textBuffer, textBuffer.Capacity);
				return textBuffer.ToString();
			}
			return String.Empty;
		}
		set
		{
			setStringCallback(nativeObjPtr, value);
		}
	}

    public String nameValue
    {
        get
        {
            if (valueType == name_t)
            {
                StringBuilder textBuffer = new StringBuilder(getNameCallback(nativeObjPtr, null, 0));
                getNameCallback(nativeObjPtr, textBuffer, textBuffer.Capacity);
                return textBuffer.ToString();
            }
            return String.Empty;
        }
        set
        {
            setNameCallback(nativeObjPtr, value);
        }
    }

    public bool boolValue 
	{ 
		get
		{
			return valueType == "bool" ? getBoolCallback(nativeObjPtr) : false;
		}
		set
		{
			setBoolCallback(nativeObjPtr, value);
		}
	}

	public int intValue 
	{ 
		get
		{
			if(valueType == "double")
			{
				// The cast truncates toward zero, so 2.7 becomes 2 and -2.7 becomes -2. A value
				// that is not a double gives int.MinValue.
				return (int)getDoubleCallback(nativeObjPtr);
			}
			return int.MinValue;
		}
		set
		{
			// Ints are widened and stored through the same double callback as floatValue and
			// doubleValue, which read the value back only when valueType is "double".
			setDoubleCallback(nativeObjPtr, value);
		}
	}
	
	public float floatValue 
	{ 
		get
		{
			if(valueType == "double")
			{
				return (float) getDoubleCallback(nativeObjPtr);
			}
			return float.NaN;
		}
		set
		{
			setDoubleCallback(nativeObjPtr, value);
		}
	}
	
	public double doubleValue 
	{ 
		get
		{
			if(valueType == "double")
			{
				return getDoubleCallback(nativeObjPtr);
			}
			return Double.NaN;
		}
		set
		{
			setDoubleCallback(nativeObjPtr, value);
		}
	}

	public int GetArrayLength()
	{
		if(IsArray())
		{
			return getArrayLengthCallback(nativeObjPtr);
		}
		// Returning -1 tells a non-array apart from an empty array, whose length is 0.
		return -1;
	}

	public any_regular_t GetArrayItem(int indexer)
	{
		if(IsArray())
		{
			int length = GetArrayLength();
			// Valid indexes run from 0 to length - 1. For a length of 3, an index of 3 or -1 falls
			// through to a fresh default instance instead of throwing.
			if(indexer >= 0 && indexer < length)
			{
				return (any_regular_t) ProxyManager.GetProxiedObject(getArrayItemCallback(nativeObjPtr, indexer));
			}
		}
		return new any_regular_t();
	}

	public void AddArrayItem(any_regular_t item)
	{
		// Only the native pointer of item is passed; the managed item itself is not kept by this
		// object.
		addArrayItemCallback(nativeObjPtr, item.nativeAny);
	}
	
	public int GetDictionaryLength()
	{
		if(IsDictionary())
		{
			return getDictionaryLengthCallback(nativeObjPtr);
		}
		return -1;
	}

	public any_regular_t GetDictionaryValueForKey(String key)
	{
		if(IsDictionary())
		{
			// The native call returns a 64-bit handle, which is passed to
			// ProxyManager.GetProxiedObject, and the result is cast here.
			return (any_regular_t) ProxyManager.GetProxiedObject(getDictionaryValueForKeyCallback(nativeObjPtr, key));
		}
		return new any_regular_t();
	}

	public void AddDictionaryValueForKey(String key, any_regular_t item)
	{
		addDictionaryValueForKeyCallback(nativeObjPtr, key, item.nativeAny);
	}


	public ColorRGBA? GetAsColorRGBA()
	{
		// Only the alpha default matters: r, g and b are always overwritten when a color is built,
		// and a stays 1 when the dictionary has no non-empty "a" entry.
		var r = 1f;
		var g = 0f;
		var b = 0f;
		var a = 1f;
		ColorRGBA? color = null;

		// Each key is looked up again on every call instead of being cached. A non-dictionary, or
		// an empty r, g or b, gives null rather than a partial color.
		if(IsDictionary() && !GetDictionaryValueForKey("r").IsEmpty() && !GetDictionaryValueForKey("g").IsEmpty() && !GetDictionaryValueForKey("b").IsEmpty())
		{
			r = GetDictionaryValueForKey("r").floatValue;
			g = GetDictionaryValueForKey("g").floatValue;
			b = GetDictionaryValueForKey("b").floatValue;

			if(!GetDictionaryValueForKey("a").IsEmpty())
			{
				a = GetDictionaryValueForKey("a").floatValue;
			}
			color = new ColorRGBA(r, g, b, a);
		}		
		return color;
	}

	/// <summary>
	/// Writes the four channels as doubles under "r", "g", "b" and "a", the layout GetAsColorRGBA
	/// reads back, so alpha survives the round trip.
	/// </summary>
	public any_regular_t(ColorRGBA color)
	{
		RegisterCallbacks();

		this.AddDictionaryValueForKey("r", new any_regular_t((double)color.red));
		this.AddDictionaryValueForKey("g", new any_regular_t((double)color.green));
		this.AddDictionaryValueForKey("b", new any_regular_t((double)color.blue));
		this.AddDictionaryValueForKey("a", new any_regular_t((double)color.alpha));	
	}

	public bool IsEmpty()
	{
		return valueType == empty_t;
	}

	public bool IsArray()
	{
		return valueType == array_t;
	}

	public bool IsDictionary()
	{
		return valueType == dictionary_t;
	}

	/// <summary>
	/// The raw native pointer, handed to native calls that take another value as an item.
	/// </summary>
	public IntPtr nativeAny
	{
		get
		{
			return nativeObjPtr;
		}
	}
	
	
	/// <summary>
	/// For example, a double 2.5 gives "any_regular_t: double value: 2.5", and a three-element
	/// array ends in "array of length:3".
	/// </summary>
	public override string ToString()
	{
		var mytype = valueType;
		string typeStr = "any_regular_t: "+mytype+" value: ";
		if(mytype == "bool")
			typeStr += boolValue ? "true": "false";
		else if ( mytype == "double")
			typeStr += doubleValue;
        else if ( mytype == name_t )
            typeStr += nameValue;
		else if ( mytype == string_t )
			typeStr += stringValue;
		else if ( mytype == array_t )
			typeStr += "array of length:" + GetArrayLength();
		else if ( mytype == dictionary_t )
			typeStr += "dictionary of length:" + GetDictionaryLength();
		else if ( mytype == empty_t )
			typeStr += "<empty_t>";
		else
			typeStr += "<not printable yet>";
		
		return typeStr;
	}

	/// <summary>
	/// These delegates use the C calling convention and marshal strings as UTF-16 (LPWStr); the
	/// StringBuilder forms let native code write into a buffer sized by the caller.
	/// </summary>
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	delegate int GetTypeCallbackDelegate(IntPtr nativeObj,
	                                     [MarshalAs(UnmanagedType.LPWStr)]StringBuilder textBuffer, int bufferSize);

	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	delegate void SetBoolCallbackDelegate(IntPtr nativeObj, [MarshalAs(UnmanagedType.U1)]bool value);

	/// <summary>
	/// U1 marshals the bool as a single byte rather than the default four-byte value.
	/// </summary>
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	[return: MarshalAs(UnmanagedType.U1)]
	delegate bool GetBoolCallbackDelegate(IntPtr nativeObj);
	
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	delegate void SetDoubleCallbackDelegate(IntPtr nativeObj, double value);

	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	delegate double GetDoubleCallbackDelegate(IntPtr nativeObj);

	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	delegate void SetStringCallbackDelegate(IntPtr nativeObj, [MarshalAs(UnmanagedType.LPWStr)]string text);

	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	delegate int GetStringCallbackDelegate(IntPtr nativeObj, [MarshalAs(UnmanagedType.LPWStr)]StringBuilder textBuffer, int bufferSize);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    delegate void SetNameCallbackDelegate(IntPtr nativeObj, [MarshalAs(UnmanagedType.LPWStr)]string name);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    delegate int GetNameCallbackDelegate(IntPtr nativeObj, [MarshalAs(UnmanagedType.LPWStr)]StringBuilder textBuffer, int bufferSize);

	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	delegate int GetArrayLengthCallbackDelegate(IntPtr nativeObj);

	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	delegate long GetArrayItemCallbackDelegate(IntPtr nativeObj, int index);

	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	delegate void AddArrayItemCallbackDelegate(IntPtr nativeObj, IntPtr item);

	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	delegate int GetDictionaryLengthCallbackDelegate(IntPtr nativeObj);

	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	delegate long GetDictionaryValueForKeyCallbackDelegate(IntPtr nativeObj, [MarshalAs(UnmanagedType.LPWStr)]String key);

	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	delegate void AddDictionaryValueForKeyCallbackDelegate(IntPtr nativeObj, [MarshalAs(UnmanagedType.LPWStr)]String key, IntPtr item);

	/// <summary>
	/// The fields are static, so one set of delegates serves every instance.
	/// </summary>
	private static GetTypeCallbackDelegate getTypeCallback = null;
	private static SetBoolCallbackDelegate setBoolCallback = null;
	private static GetBoolCallbackDelegate getBoolCallback = null;
	private static SetDoubleCallbackDelegate setDoubleCallback = null;
	private static GetDoubleCallbackDelegate getDoubleCallback = null;
	private static SetStringCallbackDelegate setStringCallback = null;
	private static GetStringCallbackDelegate getStringCallback = null;
    private static SetNameCallbackDelegate setNameCallback = null;
    private static GetNameCallbackDelegate getNameCallback = null;
	private static GetArrayLengthCallbackDelegate getArrayLengthCallback = null;
	private static GetArrayItemCallbackDelegate getArrayItemCallback = null;
	private static AddArrayItemCallbackDelegate addArrayItemCallback = null;
	private static GetDictionaryLengthCallbackDelegate getDictionaryLengthCallback = null;
	private static GetDictionaryValueForKeyCallbackDelegate getDictionaryValueForKeyCallback = null;
	private static AddDictionaryValueForKeyCallbackDelegate addDictionaryValueForKeyCallback = null;


	private static bool sCallbacksRegistered = false;
	private static readonly System.Object sCallbackLock = new System.Object();

	/// <summary>
	/// Double-checked locking: the unlocked test keeps later calls from taking the lock, and the
	/// second test inside the lock stops two first callers from both passing.
	/// </summary>
	protected static void RegisterCallbacks()
	{
		if(!sCallbacksRegistered)
		{
			lock (sCallbackLock) {	
				if(!sCallbacksRegistered)
				{
					sCallbacksRegistered = true;				
				}
			}
		}
	}
}

}

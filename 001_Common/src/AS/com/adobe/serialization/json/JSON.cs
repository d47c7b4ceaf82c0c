namespace AS.com.adobe.serialization.json
{
	/// <summary>
	/// Both methods call class-level host functions. Encode sends obj.atom, and Decode casts the
	/// host result to Obj.
	/// </summary>
	public class JSON : global::AS.Wrapper
	{
		public static global::AS.Class<global::AS.com.adobe.serialization.json.JSON> GetClass() 
		{
			return global::AS.Wrapper.GetClass<global::AS.com.adobe.serialization.json.JSON>();
		}
		public static global::Common.Actionscript.Obj Decode(string jsonString) 
		{
			return (global::Common.Actionscript.Obj)GetClass().obj.CallMethod(Method.decode, new object[] { jsonString });
		}
		public static string Encode(global::Common.Actionscript.Obj obj) 
		{
			return (string)GetClass().obj.CallMethod(Method.encode, new object[] { obj.atom });
		}
		public enum Method
		{
			encode,
			decode,
		}
	}
}

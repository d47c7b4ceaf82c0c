/*
 * Wraps a script-side site resolution object and exposes its source attribute name, standard flag,
 * id and multiplier as read-only values.
 */
using Avm = Common.Actionscript;
using AS.com.adobe.muse.framework;
using AS.com.adobe.pash.ape;


namespace AS.com.adobe.muse.site.model {
	public class ISiteResolution : Wrapper {
		
		public static new Class<ISiteResolution> GetClass() {
			return Wrapper.GetClass<ISiteResolution>();
		}
		
		public ISiteResolution (Avm::Atom toWrap) : base(toWrap) {
		}
		
		public ISiteResolution (Avm::Obj obj) : base(obj) {
		}
		
		public string srcAttrName
		{
			get 
			{
				return (string)obj.GetProperty(Properties.srcAttrName);
			}
		}
		public bool isStandard
		{
			get { return (bool) obj.GetProperty(Properties.isStandard); }
		}
		public int id
		{
			get { return (int)obj.GetProperty(Properties.id); }
		}
		/// <summary>
		/// The stored value is unboxed as an int and then widened to long, so a value of 2 reads
		/// back as 2L.
		/// </summary>
		public long multiplier
		{
			get { return (int)obj.GetProperty(Properties.multiplier); }
		}

		private enum Properties
		{
			srcAttrName,
			isStandard,
			id,
			multiplier,
		}
	}
}

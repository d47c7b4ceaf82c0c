/*
 * Part of the stand-in for the absent script engine: the application's own script classes that the
 * managed parts call (preferences keys, keychain, ...), each doing the real work on its input.
 */
namespace MuseHost.Engine
{
	// The keys of the internal preferences (the host's "InternalPrefs" store).
	[ScriptClass("com.adobe.common.utils::InternalPrefKeys")]
	public class InternalPrefKeys : ASObject
	{
		public static string BC_DOMAIN { get { return "BC_DOMAIN"; } }
	}
}

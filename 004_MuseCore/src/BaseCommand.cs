/*
 * Lets native code drive commands. Each BaseCommand constructor makes sure a fixed set of delegate
 * types has been passed to ProxiedObject.SetManagedCallback, once per process. The private static
 * callbacks receive an object ID, look up the object through ProxyManager.GetProxiedObject, cast
 * it to BaseCommand and call the matching overridable method. Subclasses must supply DoCommand and
 * DoCalcEnabled, and may override the modal, checked and label queries.
 */
using System.Runtime;
using Common.Utils;

namespace MuseCore
{
	public abstract class BaseCommand : ProxiedObject
	{
		private static bool sCallbacksRegistered = false;

		/// <summary>
		/// Every constructor calls registration, but only the first call does any work, so creating
		/// any subclass instance is enough to set it up.
		/// </summary>
		public BaseCommand() {
			RegisterCallbacks();
		}

		private static readonly object sCallbackLock = new object();

		protected abstract bool DoCommand();

		protected abstract bool DoCalcEnabled();

		protected virtual bool IsEnabledInModal() {
			return false;
		}

		protected virtual bool DoCalcChecked() {
			return false;
		}

		protected virtual string DoGetUpdatedLabel()
		{
			return "";
		}
		/// <summary>
		/// If the ID resolves to an object that is not a BaseCommand, the cast throws
		/// InvalidCastException inside the callback.
		/// </summary>
		private static bool DoCommandCallback( long objID ){ return ( ( BaseCommand )ProxyManager.GetProxiedObject( objID ) ).DoCommand(); }
		private static bool DoCalcEnabledCallback( long objID ){ return ( ( BaseCommand )ProxyManager.GetProxiedObject( objID ) ).DoCalcEnabled(); }
		private static bool IsEnabledInModalCallback( long objID ){ return ( ( BaseCommand )ProxyManager.GetProxiedObject( objID ) ).IsEnabledInModal(); }
		private static bool DoCalcCheckedCallback( long objID ){ return ( ( BaseCommand )ProxyManager.GetProxiedObject( objID ) ).DoCalcChecked(); }
		private static string DoGetUpdatedLabelCallback( long objID ) { return ((BaseCommand) ProxyManager.GetProxiedObject(objID)).DoGetUpdatedLabel();}
		private static void RegisterCallbacks()
		{
			// The first check avoids taking the lock once registration has happened.
			if( !sCallbacksRegistered )
			{
				lock( sCallbackLock )
				{
					// The second check is needed because a thread that waited on the lock while
					// another thread registered will find the flag set here, and so skips a
					// duplicate registration.
					if( !sCallbacksRegistered )
					{
						ProxiedObject.SetManagedCallback( typeof( DoCommandDelegate ));
						ProxiedObject.SetManagedCallback( typeof( DoCalcEnabledDelegate ));
						ProxiedObject.SetManagedCallback( typeof( IsEnabledInModalDelegate ));
						ProxiedObject.SetManagedCallback( typeof( DoCalcCheckedDelegate ));
						ProxiedObject.SetManagedCallback( typeof( DoGetUpdatedLabelDelegate ));
						// The flag is set only after all five types have been passed.
						sCallbacksRegistered = true;
					}
				}
			}
		}
		/// <summary>
		/// The four bool results cross as a single byte (U1), and the label comes back as a wide
		/// LPWStr string.
		/// </summary>
		[return: System.Runtime.InteropServices.MarshalAs( System.Runtime.InteropServices.UnmanagedType.U1 )]
		private delegate bool DoCommandDelegate( long objID );
		[return: System.Runtime.InteropServices.MarshalAs( System.Runtime.InteropServices.UnmanagedType.U1 )]
		private delegate bool DoCalcEnabledDelegate( long objID );
		[return: System.Runtime.InteropServices.MarshalAs( System.Runtime.InteropServices.UnmanagedType.U1 )]
		private delegate bool IsEnabledInModalDelegate( long objID );
		[return: System.Runtime.InteropServices.MarshalAs( System.Runtime.InteropServices.UnmanagedType.U1 )]
		private delegate bool DoCalcCheckedDelegate( long objID );
		[return: System.Runtime.InteropServices.MarshalAs( System.Runtime.InteropServices.UnmanagedType.LPWStr )]
		private delegate string DoGetUpdatedLabelDelegate( long objID );
	}
}

/*
 * Wraps a script-side database object so managed code can ask whether it is closed, closing or
 * still has pending processes, and whether a UID string passes its checks. The instance queries go
 * to the wrapped object, while IsValidUID calls the script class object, so it needs no database
 * instance.
 */
using AS.com.adobe.muse.framework.objectModel;
using System;
using Common.Actionscript;
namespace AS.com.adobe.muse.framework.objectModel
{
	public class DataBase : Wrapper
	{
		public static Class<DataBase> GetClass()
		{
			return Wrapper.GetClass<DataBase>();
		}
		enum Method 
		{
			hasPendingProcesses = 0,
			isClosed, 
			isValidUID,
			isUIDInLegalRangeForDB,
		}
		enum Property
		{
			isClosing = 0,
		}
		public DataBase( Atom toWrap )
            : base( toWrap )
        {
        }
        public DataBase( Obj obj )
            : base( obj )
        {
        }
		public Boolean hasPendingProcesses( )
        {
			return (Boolean) obj.CallMethod( DataBase.Method.hasPendingProcesses );
        }
		public Boolean isClosed( )
        {
			return (Boolean) obj.CallMethod( DataBase.Method.isClosed );
        }
		public Boolean isClosing { get { return (Boolean) obj.GetProperty( DataBase.Property.isClosing ); } }
		public static Boolean IsValidUID( String uid )
        {
			return (Boolean) GetClass().obj.CallMethod( DataBase.Method.isValidUID, uid );
        }
		/// <summary>
		/// Unlike the static IsValidUID, this check goes through the wrapped instance, so its
		/// answer belongs to this particular database.
		/// </summary>
		public Boolean IsUIDInLegalRangeForDB( String uid )
        {
			return (Boolean) obj.CallMethod( DataBase.Method.isUIDInLegalRangeForDB, uid );
        }
	}
}

/*
 * Wraps a script-side user action: managed code reads its ID, localizable name, state and whether
 * it can be aborted, and finishes it with EndUserAction or RollbackUserAction. The BEGUN, ENDED
 * and ROLLEDBACK state strings are read from the script class object rather than written into this
 * code.
 */
using AS.com.adobe.common.utils;
using AS.com.adobe.muse.framework.undo;
using System;
using Common.Actionscript;
namespace AS.com.adobe.muse.framework.undo
{
	public class UserAction : Wrapper
	{
		public static Class<UserAction> GetClass()
		{
			return Wrapper.GetClass<UserAction>();
		}
		enum Method 
		{
			endUserAction = 0,
			rollbackUserAction,
		}
		enum Property
		{
		    actionID = 0,
			actionName,
			actionState,
			isAbortable,
			BEGUN,
			ENDED,
			ROLLEDBACK,
		}
		public UserAction( Atom toWrap ) : base( toWrap )
        {
        }
        public UserAction( Obj obj ) : base( obj )
        {
        }
        /// <summary>
        /// Each of these static reads calls into the class object; nothing is cached here.
        /// </summary>
        public static String BEGUN { get { return (String) GetClass().obj.GetProperty( Property.BEGUN ); } }
		public static String ENDED { get { return (String) GetClass().obj.GetProperty( Property.ENDED ); } }
		public static String ROLLEDBACK { get { return (String) GetClass().obj.GetProperty( Property.ROLLEDBACK ); } }
		public String actionID { get { return (String) obj.GetProperty( Property.actionID ); } }
		public LocalizableString actionName { get { return new LocalizableString( obj.GetProperty( Property.actionName ) ); } }
		public String actionState { get { return (String) obj.GetProperty( Property.actionState ); } }
		public Boolean isAbortable { get { return (Boolean) obj.GetProperty( Property.isAbortable ); } }
		/// <summary>
		/// mergeHandler defaults to null, and that null is passed to the script method unchanged.
		/// </summary>
		public void EndUserAction( Obj mergeHandler = null )
        {
			obj.CallMethod( UserAction.Method.endUserAction, mergeHandler );
        }
		public void RollbackUserAction()
        {
			obj.CallMethod( UserAction.Method.rollbackUserAction );
        }
	}
}

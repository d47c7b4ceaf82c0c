/*
 * Static gateway to the ActionScript page facade. Each method unwraps its breakpoint or context
 * arguments to their obj, calls the class object with a Method member, and unboxes the result. The
 * Can* queries return booleans that sit beside the action of the same name. Validation codes come
 * back as integers and are mapped onto the Validation enum by value, and InvalidatePageNameAlert
 * sends such a code back as an integer.
 */
using Common.Actionscript;
using System;

namespace AS.com.adobe.muse.pageitem.page
{
	public sealed class PageFacade : Wrapper
	{
		public enum Method
		{
			canResetPageProperties,
			resetPagePropertiesSync,
			resetPagePropertiesAsync,
			canResetBreakpointProperties,
			resetPageBreakpointPropertiesSync,
			openPageProperties,
			validatePageTitle,
			validatePageName,
			canApplyMasterToPage,
			applyMasterToPage,
			getAppliedMasters,
			canGoToMyMaster,
			goToMyMaster,
			validatePageFilename,
			invalidatePageNameAlert,
		};

		/// <summary>
		/// Members map by position to the integer the validate calls return: kSuccess is 0 and
		/// kDuplicatePageFileNameError is 6. Inserting or reordering members would misread every
		/// code after that point.
		/// </summary>
		public enum Validation
		{
			kSuccess,
			kEmptyPageNameError,
			kEmptyPageTitleError,
			kEmptyPageFileNameError,
			kIllegalFileNameCharsError,
			kDuplicateMasterNameError,
			kDuplicatePageFileNameError,
		}

		public static new Class<PageFacade> GetClass() { return Wrapper.GetClass<PageFacade>(); }

		// STATICS
		public static bool CanResetPageProperties( Obj pagePageItem )
		{
			return (bool) GetClass().obj.CallMethod( Method.canResetPageProperties, pagePageItem );
		}

		/// <summary>
		/// This calls resetPagePropertiesSync. ResetPagePropertiesAsynch below takes the same
		/// arguments and differs only in calling resetPagePropertiesAsync.
		/// </summary>
		public static void ResetPageProperties( Obj pagePageItem, Obj layoutWidget )
		{
			GetClass().obj.CallMethod( Method.resetPagePropertiesSync, pagePageItem, layoutWidget );
		}

		public static void ResetPagePropertiesAsynch( Obj pagePageItem, Obj layoutWidget )
		{
			GetClass().obj.CallMethod( Method.resetPagePropertiesAsync, pagePageItem, layoutWidget );
		}

		public static void OpenPageProperties( Obj pagePageItem )
		{
			GetClass().obj.CallMethod( Method.openPageProperties, pagePageItem );
		}

		public static bool CanResetBreakpointProperties( Obj pagePageItem, responsive.ResponsiveContext rc )
		{
			// rc must be non-null, because its obj is read before the call.
			return (bool) GetClass().obj.CallMethod( Method.canResetBreakpointProperties, pagePageItem, rc.obj );
		}

		public static void ResetPageBreakpointProperties( responsive.ResponsiveBreakpoint bp, Obj layoutWidget )
		{
			GetClass().obj.CallMethod( Method.resetPageBreakpointPropertiesSync, bp.obj, layoutWidget);
		}

		public static Validation ValidatePageTitle( string title )
		{
			// The cast goes through int so the returned code selects the enum member with that
			// value; for example, 1 becomes kEmptyPageNameError.
			return (Validation) (int) GetClass().obj.CallMethod( Method.validatePageTitle, title );
		}

		public static Validation ValidatePageName( string title, Obj pagePageItem )
		{
			return (Validation) (int) GetClass().obj.CallMethod( Method.validatePageName, title, pagePageItem );
		}

		/// <summary>
		/// validateEmpty defaults to true and is forwarded unchanged along with the name and the
		/// page.
		/// </summary>
		public static Validation ValidatePageFilename( string name, Obj pagePageItem, bool validateEmpty = true )
		{
			return (Validation) (int) GetClass().obj.CallMethod( Method.validatePageFilename, name, pagePageItem, validateEmpty );
		}

		public static void InvalidatePageNameAlert( Obj pagePageItem, Validation code )
		{
			// The code is sent back as its integer value, the inverse of the cast in the validate
			// methods.
			GetClass().obj.CallMethod( Method.invalidatePageNameAlert, pagePageItem, (int) code );
		}

		public static bool CanApplyMasterToPage( Obj page, Obj master )
		{
			return (bool) GetClass().obj.CallMethod( Method.canApplyMasterToPage, page, master );
		}

		public static void ApplyMasterToPage( Obj page, Obj master, Obj layoutWidget )
		{
			GetClass().obj.CallMethod( Method.applyMasterToPage, page, master, layoutWidget );
		}

		public static PagePageItem[] GetAppliedMasters( Obj pagePageItem )
		{
			// The returned object is wrapped as an Array, and each element is converted to a
			// PagePageItem wrapper.
			return new Array( (Obj) GetClass().obj.CallMethod( Method.getAppliedMasters, pagePageItem) ).ToArray<PagePageItem>();
		}

		public static bool CanGoToMyMaster( Obj pagePageItem )
		{
			return (bool) GetClass().obj.CallMethod( Method.canGoToMyMaster, pagePageItem );
		}

		public static void goToMyMaster( Obj pagePageItem )
		{
			GetClass().obj.CallMethod( Method.goToMyMaster, pagePageItem );
		}
	}
}

/*
 * Typed wrappers over the ActionScript responsive-breakpoint layer. ResponsiveBreakpoint wraps one
 * breakpoint: its properties read and write the wrapped object by Property name, its instance
 * methods call through obj, and its statics call the ActionScript class object.
 * ResponsiveBreakpointFacade holds only statics; these unwrap breakpoints to their obj, forward
 * them with pages and layout widgets, and wrap any returned breakpoint in a new
 * ResponsiveBreakpoint. BreakpointsBar turns gradient colors computed on the ActionScript side
 * into uint. Breakpoint colors themselves are resolved locally: colorIndex selects an entry of
 * BREAKPOINT_COLORS.
 */
using Common.Actionscript;
using System;

namespace AS.com.adobe.muse.pageitem.responsive
{
    public sealed class ResponsiveBreakpoint : Wrapper
    {
		public const string kClassName = "breakpoint";
		public const int kBPWidthInfinity = 8675309;
		public const int kBPMinGap = 25;
		public const int kBPMinimumBrowserWidth = 200;
		public const int kBPMaximumBrowserWidth = 150000;
		public const int kBPSnapLimit = 24;

		/// <summary>
		/// Holds eight entries, the same count as BREAKPOINT_COLORS.
		/// </summary>
		public static string[] BREAKPOINT_COLOR_NAMES = new string[] {"Purple", "Blue", "Aqua", "Green", "Yellow", "Orange", "Red", "Magenta" };
		/// <summary>
		/// GetColor indexes this array directly by colorIndex, so an index outside 0 to 7 throws
		/// IndexOutOfRangeException. Each entry is handed to the ColorRGBA constructor as is.
		/// </summary>
		public static UInt32[] BREAKPOINT_COLORS = new UInt32[] { 12030689, 6197455, 5296326, 11061605, 13749095, 14724192, 15042677, 14387402 };
		/// <summary>
		/// Computed from the name array during type initialization, so it starts at 8. It follows
		/// BREAKPOINT_COLOR_NAMES, not BREAKPOINT_COLORS.
		/// </summary>
		public static int BREAKPOINT_COLOR_COUNT = BREAKPOINT_COLOR_NAMES.Length;

		/// <summary>
		/// Each member is passed to CallMethod to choose the ActionScript method to run; for
		/// example, toString backs the ToString override below.
		/// </summary>
		private enum Method
		{
			privateDispatchEvent,
			convertReference,
			deactivateBreakpoint,
			getPage,
			recursiveDelete,
			toString,
			addResponsiveClasses,
			getColor,
			calculateLabel,
			calculateToolTip,
		};

		/// <summary>
		/// Keys for GetProperty and SetProperty on the wrapped breakpoint object.
		/// </summary>
		private enum Property
		{
			classDescription,
			minBrowserWidth,
			minBrowserWidthInt,
			maxBrowserWidth,
			squishyPageWidth,
			isDefault,
			colorIndex,
			hidden,
		};

		public static new Class<ResponsiveBreakpoint> GetClass() { return Wrapper.GetClass<ResponsiveBreakpoint>(); }

        public ResponsiveBreakpoint( Atom toWrap ) : base( toWrap ) { }
        public ResponsiveBreakpoint( Obj obj )     : base( obj     ) { }
        /// <summary>
        /// Forwards a persistence context, a uid string and an optional class description to the
        /// Wrapper base constructor; derivedClassDescription defaults to null.
        /// </summary>
        public ResponsiveBreakpoint( Obj persistContext, string uidStr, Obj derivedClassDescription = null ) : base( persistContext, uidStr, derivedClassDescription ) { }

		public Obj classDescription
		{
			get { return (Obj) obj.GetProperty(Property.classDescription); }
			// value must be non-null, because its atom is read here; the other setters pass value
			// directly.
			set { obj.SetProperty(Property.classDescription, value.atom); }
		}

		public bool squishyPageWidth
		{
			get { return (bool) obj.GetProperty(Property.squishyPageWidth); }
			set { obj.SetProperty(Property.squishyPageWidth, value); }
		}

		/// <summary>
		/// Reads the minBrowserWidth property as a double. The minBrowserWidth C# property below
		/// reads the separate minBrowserWidthInt property as an int, so the names are crossed
		/// relative to the Property members.
		/// </summary>
		public double minBrowserWidthF { get { return (double) obj.GetProperty(Property.minBrowserWidth); } }
		public int minBrowserWidth { get { return (int) obj.GetProperty(Property.minBrowserWidthInt); } }
		/// <summary>
		/// Unlike the minimum width, the maximum width is both readable and writable from C#.
		/// </summary>
		public int maxBrowserWidth
		{
			get { return (int) obj.GetProperty(Property.maxBrowserWidth); }
			set { obj.SetProperty(Property.maxBrowserWidth, value); }
		}

		public bool hidden
		{
			get { return (bool) obj.GetProperty(Property.hidden); }
			set { obj.SetProperty(Property.hidden, value); }
		}

		public bool isDefault { get { return (bool) obj.GetProperty(Property.isDefault); } }

		/// <summary>
		/// GetColor reads this on every call, so a value set here changes the next color returned.
		/// The value must stay within 0 to 7.
		/// </summary>
		public int colorIndex
		{
			get { return (int) obj.GetProperty(Property.colorIndex); }
			set { obj.SetProperty(Property.colorIndex, value); }
		}

		public Common.Drawbot.ColorRGBA GetColor()
		{
			// The lookup is local. For example, colorIndex 2 selects the third entry, the one at
			// the same position as "Aqua" in the name array. An index outside the array throws
			// before any color is built.
			return new Common.Drawbot.ColorRGBA( ResponsiveBreakpoint.BREAKPOINT_COLORS[colorIndex] );
		}

		public Common.Drawbot.ColorRGBA GetBreakpointColor()
		{
			// Built on GetColor, so the same index rules apply.
			Common.Drawbot.ColorRGBA retColor = GetColor();

			// If we don't have an alpha channel, we want to manipulate the alpha channel
			// of our breakpoint color... but if we do have one, its alpha is probably
			// specifiying some degree of transparency and we should not manipulate it.
			if ( System.Math.Abs( retColor.alpha ) < 0.01f )
			{
				// Threshold example: alpha 0.005 counts as missing and becomes 1.0, while 0.5
				// passes through unchanged. Taking Abs also catches tiny negative values.
				retColor.alpha = 1.0F;
			}

			return retColor;
		}

		// STATICS
		public static ResponsiveBreakpoint ConvertReference( ResponsiveBreakpoint bp, site.model.MuseSite site )
		{
			// bp and site must both be non-null, because their obj is read. The result is always
			// wrapped in a new ResponsiveBreakpoint.
			return new ResponsiveBreakpoint( GetClass().obj.CallMethod( Method.convertReference, bp.obj, site.obj ) );
		}

		public static void AddResponsiveClasses( Obj database )
		{
			// A class-level call that passes the database object through untouched.
			GetClass().obj.CallMethod( Method.addResponsiveClasses, database );
		}

		// METHODS
		public bool PrivateDispatchEvent( Obj eventObj )
		{
			// The ActionScript result must be a boxed bool, or the cast throws
			// InvalidCastException.
			return (bool) obj.CallMethod( Method.privateDispatchEvent, eventObj );
		}

		public void DeactivateBreakpoint( bool activatingAnotherBP )
		{
			// The flag is forwarded unchanged to the ActionScript side.
			obj.CallMethod( Method.deactivateBreakpoint, activatingAnotherBP );
		}

		public Obj GetPage()
		{
			// Obj.Wrap builds the result from the raw call result, where other members here use a
			// direct cast.
			return Obj.Wrap(obj.CallMethod( Method.getPage ));
		}

		public void RecursiveDelete()
		{
			obj.CallMethod( Method.recursiveDelete );
		}

        public override string ToString()
        {
			// Delegates to the ActionScript toString, so string output shows that side's text
			// rather than the C# type name.
			return (string) obj.CallMethod( Method.toString );
        }

		public string CalculateLabel()
		{
			return (string) obj.CallMethod( Method.calculateLabel );
		}

		public string CalculateToolTip()
		{
			return (string) obj.CallMethod( Method.calculateToolTip );
		}
    }

    /// <summary>
    /// Stateless static entry points for breakpoint editing. Every method calls GetClass().obj, so
    /// no instance of this class is needed.
    /// </summary>
    public sealed class ResponsiveBreakpointFacade : Wrapper
    {
		public enum Method
		{
			activateBreakpoint,
			addBreakpointToPage,
			calculateMoveBreakpointRangeArray,
			calculateNearestAddBreakpointLocation,
			changeBreakpointPageWidthForDialog,
			findExistingBreakpointForWidth,
			getDisplayValueForBreakpointLocation,
			getDisplayValueForBreakpointPageWidth,
			getDisplayValueForBreakpointMinPageWidth,
			moveBreakpointOnPage,
			setMinPageSize,
			setPaddingForBreakpoint,
			setSquishyPageWidthForBreakpoint,
			setSquishyPageWidth,
			runNormalizerAndBoxModelAfterComposition,
			performDelayedAttributeCopyForNonHiddenBreakpoint,
			getLeftMargin,
			getRightMargin,
			getTopMargin,
			getBottomMargin,
			getNumberColumns,
			getColumnGap,
			getMinHeight,
			getTopPadding,
			getLeftPadding,
			getRightPadding,
			getBottomPadding,
			getCenterHorizontally,
			getStickyFooter,
		};

		public static new Class<ResponsiveBreakpointFacade> GetClass() { return Wrapper.GetClass<ResponsiveBreakpointFacade>(); }

		// STATICS
		// The page's layout value at the breakpoint of the given responsive context.
		public static int getLeftMargin( Obj pagePageItem, Atom context )
		{
			return (int) GetClass().obj.CallMethod( Method.getLeftMargin, pagePageItem, context );
		}

		public static int getRightMargin( Obj pagePageItem, Atom context )
		{
			return (int) GetClass().obj.CallMethod( Method.getRightMargin, pagePageItem, context );
		}

		public static int getTopMargin( Obj pagePageItem, Atom context )
		{
			return (int) GetClass().obj.CallMethod( Method.getTopMargin, pagePageItem, context );
		}

		public static int getBottomMargin( Obj pagePageItem, Atom context )
		{
			return (int) GetClass().obj.CallMethod( Method.getBottomMargin, pagePageItem, context );
		}

		public static int getNumberColumns( Obj pagePageItem, Atom context )
		{
			return (int) GetClass().obj.CallMethod( Method.getNumberColumns, pagePageItem, context );
		}

		public static int getColumnGap( Obj pagePageItem, Atom context )
		{
			return (int) GetClass().obj.CallMethod( Method.getColumnGap, pagePageItem, context );
		}

		public static int getMinHeight( Obj pagePageItem, Atom context )
		{
			return (int) GetClass().obj.CallMethod( Method.getMinHeight, pagePageItem, context );
		}

		public static int getTopPadding( Obj pagePageItem, Atom context )
		{
			return (int) GetClass().obj.CallMethod( Method.getTopPadding, pagePageItem, context );
		}

		public static int getLeftPadding( Obj pagePageItem, Atom context )
		{
			return (int) GetClass().obj.CallMethod( Method.getLeftPadding, pagePageItem, context );
		}

		public static int getRightPadding( Obj pagePageItem, Atom context )
		{
			return (int) GetClass().obj.CallMethod( Method.getRightPadding, pagePageItem, context );
		}

		public static int getBottomPadding( Obj pagePageItem, Atom context )
		{
			return (int) GetClass().obj.CallMethod( Method.getBottomPadding, pagePageItem, context );
		}

		/// <summary>
		/// Returned as an int even though the name reads like a flag. The ActionScript result must
		/// be a boxed int, or the cast throws; getStickyFooter below follows the same rule.
		/// </summary>
		public static int getCenterHorizontally( Obj pagePageItem, Atom context )
		{
			return (int) GetClass().obj.CallMethod( Method.getCenterHorizontally, pagePageItem, context );
		}

		public static int getStickyFooter( Obj pagePageItem, Atom context )
		{
			return (int) GetClass().obj.CallMethod( Method.getStickyFooter, pagePageItem, context );
		}

		public static ResponsiveBreakpoint FindExistingBreakpointForWidth( Obj pagePageItem, int browserWidth, Obj forPagePageItem, bool skipHidden = false )
		{
			// pagePageItem and forPagePageItem are forwarded as separate arguments, and skipHidden
			// defaults to false. The result is wrapped without any null check here.
			return new ResponsiveBreakpoint( GetClass().obj.CallMethod( Method.findExistingBreakpointForWidth, pagePageItem, browserWidth, forPagePageItem, skipHidden ) );
		}

		public static void SetPaddingForBreakpoint( ResponsiveBreakpoint bp, Obj layoutWidget, int top, int left, int bottom, int right )
		{
			// The argument order is top, left, bottom, right, not top, right, bottom, left, and it
			// is forwarded in that same order.
			GetClass().obj.CallMethod( Method.setPaddingForBreakpoint, bp.obj, layoutWidget, top, left, bottom, right );
		}

		public static void SetSquishyPageWidthForBreakpoint( Obj pagePageItem, ResponsiveBreakpoint bp, Obj layoutWidget, bool squishy )
		{
			GetClass().obj.CallMethod( Method.setSquishyPageWidthForBreakpoint, pagePageItem, bp.obj, layoutWidget, squishy );
		}

		public static void SetSquishyPageWidth( Obj pagePageItem, int index, Obj layoutWidget, bool squishy )
		{
			// Addresses the breakpoint by integer index on the page, unlike
			// SetSquishyPageWidthForBreakpoint, which takes the breakpoint object.
			GetClass().obj.CallMethod( Method.setSquishyPageWidth, pagePageItem, index, layoutWidget, squishy );
		}

		public static void ActivateBreakpoint( ResponsiveBreakpoint bp, Obj layoutWidget, ResponsiveBreakpoint oldBPToDeactivate = null )
		{
			// Only oldBPToDeactivate may be null: it is sent as null rather than dereferenced.
			// bp.obj is always read.
			GetClass().obj.CallMethod( Method.activateBreakpoint, bp.obj, layoutWidget, oldBPToDeactivate != null ? oldBPToDeactivate.obj : null );
		}

		public static void MoveBreakpointOnPage( ResponsiveBreakpoint bp, int bpLocation, bool sort )
		{
			GetClass().obj.CallMethod( Method.moveBreakpointOnPage, bp.obj, bpLocation, sort );
		}

		public static void SetMinPageSize( Obj pagePageItem, Obj layoutWidget, int min, bool captureState )
		{
			GetClass().obj.CallMethod( Method.setMinPageSize, pagePageItem, layoutWidget, min, captureState );
		}

		public static Array CalculateMoveBreakpointRangeArray( Obj bp, Obj pagePageItem )
		{
			// Returns the ActionScript array wrapped as an Array; CalculateMoveBreakpointRange
			// unpacks it.
			return new Array( GetClass().obj.CallMethod( Method.calculateMoveBreakpointRangeArray, bp, pagePageItem ) );
		}

		public static void CalculateMoveBreakpointRange( Obj bp, Obj pagePageItem, ref int rangeMin, ref int rangeMax )
		{
			Array rangeArray = ResponsiveBreakpointFacade.CalculateMoveBreakpointRangeArray( bp, pagePageItem );
			if ( rangeArray != null )
			{
				// Element 0 becomes rangeMin and element 1 becomes rangeMax. For example, a
				// returned [400, 900] sets rangeMin to 400 and rangeMax to 900. Both elements must
				// be boxed ints.
				rangeMin = (int) rangeArray[0];
				rangeMax =(int) rangeArray[1];
			}
		}

		public static int CalculateNearestAddBreakpointLocation( Obj pagePageItem, int desiredBPLocation )
		{
			return (int) GetClass().obj.CallMethod( Method.calculateNearestAddBreakpointLocation, pagePageItem, desiredBPLocation );
		}

		public static ResponsiveBreakpoint AddBreakpointToPage( Obj pgToCreateBPOn, int bpLocation, bool squishyPage,
			Obj pgCausingBPCreation = null, string bpType = "regular", bool createBPANodesForPI = true )
		{
			// Defaults are bpType "regular", no causing page, and createBPANodesForPI set to true.
			// All six values are forwarded in declaration order, and the result is wrapped in a
			// new breakpoint.
			return new ResponsiveBreakpoint( GetClass().obj.CallMethod( Method.addBreakpointToPage, pgToCreateBPOn, bpLocation,
				squishyPage, pgCausingBPCreation, bpType, createBPANodesForPI) );
		}

		public static void ChangeBreakpointPageWidthForDialog( ResponsiveBreakpoint bp, Obj layoutWidget, int newLocation )
		{
			GetClass().obj.CallMethod( Method.changeBreakpointPageWidthForDialog, bp.obj, layoutWidget, newLocation );
		}

		public static int GetDisplayValueForBreakpointLocation( ResponsiveBreakpoint bp )
		{
			// This and the two display-value queries below each take one breakpoint, which must be
			// non-null, and return an int.
			return (int) GetClass().obj.CallMethod( Method.getDisplayValueForBreakpointLocation, bp.obj );
		}

		public static int GetDisplayValueForBreakpointPageWidth( ResponsiveBreakpoint bp )
		{
			return (int) GetClass().obj.CallMethod( Method.getDisplayValueForBreakpointPageWidth, bp.obj );
		}

		public static int GetDisplayValueForBreakpointMinPageWidth( ResponsiveBreakpoint bp )
		{
			return (int) GetClass().obj.CallMethod( Method.getDisplayValueForBreakpointMinPageWidth, bp.obj );
		}

		public static void RunNormalizerAndBoxModelAfterComposition( Obj layoutWidget, ResponsiveBreakpoint captureThisBP )
		{
			// captureThisBP must be non-null, because its obj is read.
			GetClass().obj.CallMethod( Method.runNormalizerAndBoxModelAfterComposition, layoutWidget, captureThisBP.obj );
		}

		public static void performDelayedAttributeCopyForNonHiddenBreakpoint(ResponsiveBreakpoint basedOnBp, bool finalCopy, Obj target, ResponsiveBreakpoint newBp, Obj forPage)
		{
			// basedOnBp and newBp are both dereferenced, so neither may be null; target and
			// forPage pass through untouched.
			GetClass().obj.CallMethod( Method.performDelayedAttributeCopyForNonHiddenBreakpoint, basedOnBp.obj, finalCopy, target, newBp.obj, forPage );
		}
	}

	/// <summary>
	/// Class-level gradient color helpers keyed by the same colorIndex that ResponsiveBreakpoint
	/// uses.
	/// </summary>
	public sealed class BreakpointsBar : Wrapper
	{
		private enum Method
		{
			calculateGradientStartColor,
			calculateGradientStopColor,
		};

		public static new Class<BreakpointsBar> GetClass() { return Wrapper.GetClass<BreakpointsBar>(); }

		/// <summary>
		/// The value arrives as a boxed double. C# can only unbox to the exact boxed type, so the
		/// code unboxes to double first and then converts; for example, a boxed 255.0 becomes 255u.
		/// </summary>
		public static uint CalculateGradientStartColor( int colorIndex )
		{
			// Return uint so that as3isms marshal double to uint.
			return (uint) (double) GetClass().obj.CallMethod( Method.calculateGradientStartColor, colorIndex );
		}

		/// <summary>
		/// Uses the same double-then-uint step as CalculateGradientStartColor. Any fractional part
		/// is truncated toward zero by the conversion.
		/// </summary>
		public static uint CalculateGradientStopColor( int colorIndex )
		{
			// Return uint so that as3isms marshal double to uint.
			return (uint) (double) GetClass().obj.CallMethod( Method.calculateGradientStopColor, colorIndex );
		}
	}
}

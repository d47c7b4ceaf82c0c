/*
 * Wrappers for responsive contexts, the objects that carry a browserWidth. ResponsiveContext
 * exposes that width as a property of the wrapped object. Its statics build or derive contexts
 * from breakpoints and pages. Its instance queries resolve widths, percentages and breakpoints
 * relative to this context, and each returned object is wrapped anew. SpecialResponsiveContext
 * caches three shared contexts that it fetches from the ActionScript class on first access.
 */
using Common.Actionscript;

namespace AS.com.adobe.muse.pageitem.responsive
{
    public class ResponsiveContext: Wrapper
    {
		private enum Method
		{
			calculateBrowserWidthForPageAtBreakpoint,
			createContextForPageAtBreakpoint,
			equals,
			canEditContent,
			toString,
			getPageWidthForPageItem,
			getPageWidthAtContainingBPForPageItem,
			getPageWidthForPage,
			getPagePercentWidth,
			getPagePercentWidthForWidth,
			getBreakpointForPageItem,
			getBreakpointForPage,
			getResponsiveContextForTextFormatting,
		};

		private enum Property
		{
			browserWidth,
		};

		public static new Class<ResponsiveContext> GetClass() { return Wrapper.GetClass<ResponsiveContext>(); }

        public ResponsiveContext( Atom toWrap ) : base( toWrap ) { }
        public ResponsiveContext( Obj obj )     : base( obj     ) { }
        /// <summary>
        /// Forwards the width and the caching flag to the Wrapper base constructor.
        /// </summary>
        public ResponsiveContext( int browserWidth, bool allowCaching ) : base( browserWidth, allowCaching ) { }

		public int browserWidth
		{
			get { return (int) obj.GetProperty(Property.browserWidth); }
			set { obj.SetProperty(Property.browserWidth, value); }
		}

		// STATICS
		public static ResponsiveContext GetResponsiveContextForTextFormatting( Obj pageItem, ResponsiveContext activeResponsiveContext )
		{
			// activeResponsiveContext must be non-null, because its obj is read. The result is
			// wrapped in a new context.
			return new ResponsiveContext( GetClass().obj.CallMethod( Method.getResponsiveContextForTextFormatting, pageItem, activeResponsiveContext.obj ) );
		}

		public static int CalculateBrowserWidthForPageAtBreakpoint( ResponsiveBreakpoint bp, Obj pagePageItem = null )
		{
			// pagePageItem defaults to null and is forwarded as null when omitted; bp must be
			// non-null.
			return (int) GetClass().obj.CallMethod( Method.calculateBrowserWidthForPageAtBreakpoint, bp.obj, pagePageItem );
		}

		public static ResponsiveContext CreateContextForPageAtBreakpoint( ResponsiveBreakpoint bp, Obj pagePageItem )
		{
			return new ResponsiveContext( GetClass().obj.CallMethod( Method.createContextForPageAtBreakpoint, bp.obj, pagePageItem ) );
		}

		// METHODS
		public bool ContextEquals( ResponsiveContext other )
		{
			// Equality is decided by the ActionScript equals method, not by C# reference identity,
			// so two separate wrappers are compared by what that method reports.
			return (bool) obj.CallMethod( Method.equals, other.obj );
		}

		public bool CanEditContent( Obj layoutWidget, Obj pagePageItem )
		{
			return (bool) obj.CallMethod( Method.canEditContent, layoutWidget, pagePageItem );
		}

        public override string ToString()
        {
			return (string) obj.CallMethod( Method.toString );
        }

		public int GetPageWidthForPageItem( Obj pageItem )
		{
			return (int) obj.CallMethod( Method.getPageWidthForPageItem, pageItem );
		}

		public int GetPageWidthAtContainingBPForPageItem( Obj pageItem )
		{
			return (int) obj.CallMethod( Method.getPageWidthAtContainingBPForPageItem, pageItem );
		}

		public int GetPageWidthForPage( Obj pagePageItem )
		{
			return (int) obj.CallMethod( Method.getPageWidthForPage, pagePageItem );
		}

		/// <summary>
		/// Percent queries return doubles, unlike the int width queries above, and the result must
		/// be a boxed double.
		/// </summary>
		public double GetPagePercentWidth( Obj pagePageItem )
		{
			return (double) obj.CallMethod( Method.getPagePercentWidth, pagePageItem );
		}

		public double GetPagePercentWidthForWidth( Obj pagePageItem, double pageWidth )
		{
			return (double) obj.CallMethod( Method.getPagePercentWidthForWidth, pagePageItem, pageWidth );
		}

		public ResponsiveBreakpoint GetBreakpointForPageItem( Obj pageItem )
		{
			// Each call builds a new ResponsiveBreakpoint wrapper, so repeated calls do not return
			// the same C# instance.
			return new ResponsiveBreakpoint( obj.CallMethod( Method.getBreakpointForPageItem, pageItem ) );
		}

		public ResponsiveBreakpoint GetBreakpointForPage( Obj pagePageItem )
		{
			return new ResponsiveBreakpoint( obj.CallMethod( Method.getBreakpointForPage, pagePageItem ) );
		}
	}

	public class SpecialResponsiveContext : ResponsiveContext
	{
		/// <summary>
		/// The member names serve as property keys on the ActionScript class when fetching the
		/// shared contexts.
		/// </summary>
		private enum Constants
		{
			UNUSED,
			STATE_TEXT_ATTRS,
			APPLY_TO_ALL_BREAKPOINTS,
		};

		/// <summary>
		/// Lazily filled caches. Each field stays null until its property is first read and is then
		/// reused.
		/// </summary>
		private static SpecialResponsiveContext sUnused;
		private static SpecialResponsiveContext sStateTextAttrs;
		private static SpecialResponsiveContext sApplyToAllBreakpoints;

		public SpecialResponsiveContext( Atom toWrap ) : base( toWrap ) { }
		public SpecialResponsiveContext( Obj obj )     : base( obj     ) { }

		public static new Class<SpecialResponsiveContext> GetClass() { return Wrapper.GetClass<SpecialResponsiveContext>(); }

		public static SpecialResponsiveContext kUnused
		{
			get
			{
				// The cast makes the null test use the equality operator chosen for the Wrapper
				// static type, not one a subclass may define.
				if ( (Wrapper) sUnused == null )
				{
					// Fetched once. Later reads return the cached wrapper, so comparisons against
					// kUnused see the same C# instance.
					sUnused = new SpecialResponsiveContext( GetClass().obj.GetProperty( Constants.UNUSED ) );
				}

				return sUnused;
			}
		}
		public static SpecialResponsiveContext kStateTextAttrs
		{
			get
			{
				if ( (Wrapper) sStateTextAttrs == null )
				{
					// Same lazy fetch-and-cache pattern as kUnused.
					sStateTextAttrs = new SpecialResponsiveContext( GetClass().obj.GetProperty( Constants.STATE_TEXT_ATTRS ) );
				}

				return sStateTextAttrs;
			}
		}
		public static SpecialResponsiveContext kApplyToAllBreakpoints
		{
			get
			{
				if ( (Wrapper) sApplyToAllBreakpoints == null )
				{
					// Same lazy fetch-and-cache pattern as kUnused.
					sApplyToAllBreakpoints = new SpecialResponsiveContext( GetClass().obj.GetProperty( Constants.APPLY_TO_ALL_BREAKPOINTS ) );
				}

				return sApplyToAllBreakpoints;
			}
		}
	}
}

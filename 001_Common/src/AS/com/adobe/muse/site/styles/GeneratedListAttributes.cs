/*
 * Wraps an ActionScript list-attributes object. Marker, spacing, numbering, type and visibility
 * settings are exposed as typed getters and setters that pass straight through to GetProperty and
 * SetProperty, keyed by the private Property enum. The public Attr enum repeats the same ten
 * attribute names as Description text, giving callers an enum value for each name. textLayout
 * appears only in Property and has a getter but no setter.
 */
using Common.Actionscript;

namespace AS.com.adobe.muse.site.styles
{
    /// <summary>
    /// The actual get/set’ers appear to be auto generated
    /// </summary>
    public class GeneratedListAttributes : Wrapper
    {
        /// <summary>
        /// Hides Wrapper.GetClass with new so the returned class object is typed for this wrapper.
        /// </summary>
        public static new Class<GeneratedListAttributes> GetClass()
        {
            return Wrapper.GetClass<GeneratedListAttributes>();
        }

        public GeneratedListAttributes(Atom toWrap) : base(toWrap) { }

        public GeneratedListAttributes(Obj obj) : base(obj) { }

        #region Generated Get/Set

        /// <summary>
        /// Each Description string equals the matching Property member name, for example MARKERSIZE
        /// to "markerSize". Adding an attribute needs an entry here as well as in Property to keep
        /// them in step.
        /// </summary>
        public enum Attr
        {
            [System.ComponentModel.Description("markerColor")]
            MARKERCOLOR,
            [System.ComponentModel.Description("markerFont")]
            MARKERFONT,
            [System.ComponentModel.Description("markerSize")]
            MARKERSIZE,
            [System.ComponentModel.Description("markerBaselineShift")]
            MARKERBASELINESHIFT,
            [System.ComponentModel.Description("gap")]
            GAP,
            [System.ComponentModel.Description("indent")]
            INDENT,
            [System.ComponentModel.Description("bulletMarkerID")]
            BULLETMARKERID,
            [System.ComponentModel.Description("numberingScheme")]
            NUMBERINGSCHEME,
            [System.ComponentModel.Description("type")]
            TYPE,
            [System.ComponentModel.Description("showMarker")]
            SHOWMARKER,
        };

        /// <summary>
        /// Private keys for GetProperty and SetProperty. textLayout is the only member with no Attr
        /// counterpart.
        /// </summary>
        private enum Property
        {
            markerColor,
            markerFont,
            markerSize,
            markerBaselineShift,
            gap,
            indent,
            bulletMarkerID,
            numberingScheme,
            type,
            showMarker,
            textLayout,
        };

        /// <summary>
        /// Read-only. The value is cast to Obj without Obj.Wrap.
        /// </summary>
        public Obj textLayout
        {
            get { return (Obj)this.obj.GetProperty(Property.textLayout); }
        }
        
        #region Get/Set

        public string markerColor
		{
			get { return (string)this.obj.GetProperty(Property.markerColor); }
			set { this.obj.SetProperty(Property.markerColor, value); }
		}

		public string markerFont
		{
			get { return (string)this.obj.GetProperty(Property.markerFont); }
			set { this.obj.SetProperty(Property.markerFont, value); }
		}

		/// <summary>
		/// Kept as a raw Atom, unlike the other numeric settings typed double, so callers convert
		/// it themselves.
		/// </summary>
		public Atom markerSize
		{
			get { return this.obj.GetProperty(Property.markerSize); }
			set { this.obj.SetProperty(Property.markerSize, value); }
		}

		/// <summary>
		/// The getter casts to double, so it assumes the stored value converts to double. This also
		/// holds for gap and indent.
		/// </summary>
		public double markerBaselineShift
		{
			get { return (double)this.obj.GetProperty(Property.markerBaselineShift); }
			set { this.obj.SetProperty(Property.markerBaselineShift, value); }
		}

		public double gap
		{
			get { return (double)this.obj.GetProperty(Property.gap); }
			set { this.obj.SetProperty(Property.gap, value); }
		}

		public double indent
		{
			get { return (double)this.obj.GetProperty(Property.indent); }
			set { this.obj.SetProperty(Property.indent, value); }
		}

		public string bulletMarkerID
		{
			get { return (string)this.obj.GetProperty(Property.bulletMarkerID); }
			set { this.obj.SetProperty(Property.bulletMarkerID, value); }
		}

		/// <summary>
		/// Stored as a string, like bulletMarkerID and type.
		/// </summary>
		public string numberingScheme
		{
			get { return (string)this.obj.GetProperty(Property.numberingScheme); }
			set { this.obj.SetProperty(Property.numberingScheme, value); }
		}

		public string type
		{
			get { return (string)this.obj.GetProperty(Property.type); }
			set { this.obj.SetProperty(Property.type, value); }
		}

		/// <summary>
		/// The only bool setting. The getter casts the stored value to bool.
		/// </summary>
		public bool showMarker
		{
			get { return (bool)this.obj.GetProperty(Property.showMarker); }
			set { this.obj.SetProperty(Property.showMarker, value); }
		}

        #endregion

        #endregion
               
    }
}

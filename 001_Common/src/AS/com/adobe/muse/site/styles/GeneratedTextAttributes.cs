/*
 * Wraps an ActionScript text-attributes object for styles. Style IDs, hyperlink, color, font, HTML
 * tag and link-style settings are exposed as getters and setters over GetProperty and SetProperty,
 * keyed by the private Property enum. The public Attr enum lists 33 attribute names as Description
 * text, and only eleven of them have typed accessors here. Members with the _TLF suffix have
 * neither a Property entry nor an accessor in this class.
 */
using Common.Actionscript;

namespace AS.com.adobe.muse.site.styles
{
    /// <summary>
    /// The actual get/set’ers appear to be auto generated
    /// </summary>
    public class GeneratedTextAttributes : Wrapper
    {
        /// <summary>
        /// Hides Wrapper.GetClass with new so the returned class object is typed for this wrapper.
        /// </summary>
        public static new Class<GeneratedTextAttributes> GetClass()
        {
            return Wrapper.GetClass<GeneratedTextAttributes>();
        }

        public GeneratedTextAttributes(Atom toWrap) : base(toWrap) { }

        public GeneratedTextAttributes(Obj obj) : base(obj) { }

        #region Generated Get/Set

        /// <summary>
        /// The Description text, not the identifier, is the attribute name. For example,
        /// FONTSIZE_TLF carries "fontSize". Keep each Description in step with the name it stands
        /// for.
        /// </summary>
        public enum Attr
        {
            [System.ComponentModel.Description("basedOnStyleID")]
            BASEDONSTYLEID,
            [System.ComponentModel.Description("characterStyleID")]
            CHARACTERSTYLEID,
            [System.ComponentModel.Description("codegen_Title")]
            CODEGEN_TITLE,
            [System.ComponentModel.Description("hyperlinkTarget")]
            HYPERLINKTARGET,
            [System.ComponentModel.Description("hyperlinkAnimation")]
            HYPERLINKANIMATION,
            [System.ComponentModel.Description("museColor")]
            MUSECOLOR,
            [System.ComponentModel.Description("museFont")]
            MUSEFONT,
            [System.ComponentModel.Description("paragraphStyleID")]
            PARAGRAPHSTYLEID,
            [System.ComponentModel.Description("useHTMLTag")]
            USEHTMLTAG,
            [System.ComponentModel.Description("useHTMLSpanTag")]
            USEHTMLSPANTAG,
            /// <summary>
            /// From here, members ending in _TLF name attributes with no accessor or Property key
            /// in this class.
            /// </summary>
            [System.ComponentModel.Description("baselineShift")]
            BASELINESHIFT_TLF,
            [System.ComponentModel.Description("color")]
            COLOR_TLF,
            [System.ComponentModel.Description("backgroundColor")]
            BACKGROUNDCOLOR_TLF,
            [System.ComponentModel.Description("fontFamily")]
            FONTFAMILY_TLF,
            [System.ComponentModel.Description("fontSize")]
            FONTSIZE_TLF,
            [System.ComponentModel.Description("fontStyle")]
            FONTSTYLE_TLF,
            [System.ComponentModel.Description("fontWeight")]
            FONTWEIGHT_TLF,
            [System.ComponentModel.Description("lineHeight")]
            LINEHEIGHT_TLF,
            [System.ComponentModel.Description("paddingBottom")]
            PADDINGBOTTOM_TLF,
            [System.ComponentModel.Description("paddingTop")]
            PADDINGTOP_TLF,
            [System.ComponentModel.Description("paddingLeft")]
            PADDINGLEFT_TLF,
            [System.ComponentModel.Description("paddingRight")]
            PADDINGRIGHT_TLF,
            [System.ComponentModel.Description("textAlign")]
            TEXTALIGN_TLF,
            [System.ComponentModel.Description("textAlignLast")]
            TEXTALIGNLAST_TLF,
            [System.ComponentModel.Description("direction")]
            DIRECTION_TLF,
            [System.ComponentModel.Description("textDecoration")]
            TEXTDECORATION_TLF,
            [System.ComponentModel.Description("textIndent")]
            TEXTINDENT_TLF,
            /// <summary>
            /// Sits among the _TLF members but lacks the suffix, and it is backed by the
            /// textLinkStyle accessor below.
            /// </summary>
            [System.ComponentModel.Description("textLinkStyle")]
            TEXTLINKSTYLE,
            [System.ComponentModel.Description("trackingRight")]
            TRACKINGRIGHT_TLF,
            [System.ComponentModel.Description("typographicCase")]
            TYPOGRAPHICCASE_TLF,
            [System.ComponentModel.Description("ligatureLevel")]
            LIGATURELEVEL_TLF,
            [System.ComponentModel.Description("blockProgression")]
            BLOCKPROGRESSION_TLF,
            [System.ComponentModel.Description("dominantBaseline")]
            DOMINANTBASELINE_TLF,
        };

        /// <summary>
        /// Keys for GetProperty and SetProperty. A typed accessor needs a member here, and listing
        /// a name in Attr alone does not add one.
        /// </summary>
        private enum Property
        {
            basedOnStyleID,
            characterStyleID,
            codegen_Title,
            hyperlinkTarget,
            hyperlinkAnimation,
            museColor,
            museFont,
            paragraphStyleID,
            useHTMLTag,
            useHTMLSpanTag,
            textLinkStyle,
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

        /// <summary>
        /// Typed string, whereas characterStyleID and paragraphStyleID below are raw Atom values,
        /// so callers handle the three style IDs differently.
        /// </summary>
        public string basedOnStyleID
		{
			get { return (string)this.obj.GetProperty(Property.basedOnStyleID); }
			set { this.obj.SetProperty(Property.basedOnStyleID, value); }
		}

		/// <summary>
		/// Left as an Atom, so the setter passes the value through with no conversion.
		/// </summary>
		public Atom characterStyleID
		{
			get { return this.obj.GetProperty(Property.characterStyleID); }
			set { this.obj.SetProperty(Property.characterStyleID, value); }
		}

		/// <summary>
		/// The getter casts the stored value to string, as do the other string-typed accessors
		/// here.
		/// </summary>
		public string codegen_Title
		{
			get { return (string)this.obj.GetProperty(Property.codegen_Title); }
			set { this.obj.SetProperty(Property.codegen_Title, value); }
		}

		public string hyperlinkTarget
		{
			get { return (string)this.obj.GetProperty(Property.hyperlinkTarget); }
			set { this.obj.SetProperty(Property.hyperlinkTarget, value); }
		}

		public string hyperlinkAnimation
		{
			get { return (string)this.obj.GetProperty(Property.hyperlinkAnimation); }
			set { this.obj.SetProperty(Property.hyperlinkAnimation, value); }
		}

		/// <summary>
		/// Kept as a raw Atom rather than cast to a C# type.
		/// </summary>
		public Atom museColor
		{
			get { return this.obj.GetProperty(Property.museColor); }
			set { this.obj.SetProperty(Property.museColor, value); }
		}

		public string museFont
		{
			get { return (string)this.obj.GetProperty(Property.museFont); }
			set { this.obj.SetProperty(Property.museFont, value); }
		}

		/// <summary>
		/// Raw Atom like characterStyleID.
		/// </summary>
		public Atom paragraphStyleID
		{
			get { return this.obj.GetProperty(Property.paragraphStyleID); }
			set { this.obj.SetProperty(Property.paragraphStyleID, value); }
		}

		/// <summary>
		/// Typed string, not bool. The same holds for useHTMLSpanTag.
		/// </summary>
		public string useHTMLTag
		{
			get { return (string)this.obj.GetProperty(Property.useHTMLTag); }
			set { this.obj.SetProperty(Property.useHTMLTag, value); }
		}

		public string useHTMLSpanTag
		{
			get { return (string)this.obj.GetProperty(Property.useHTMLSpanTag); }
			set { this.obj.SetProperty(Property.useHTMLSpanTag, value); }
		}

		/// <summary>
		/// The only accessor whose Attr member sits among the _TLF entries.
		/// </summary>
		public string textLinkStyle
		{
			get { return (string)this.obj.GetProperty(Property.textLinkStyle); }
			set { this.obj.SetProperty(Property.textLinkStyle, value); }
		}

        #endregion

        #endregion
              
    }
}

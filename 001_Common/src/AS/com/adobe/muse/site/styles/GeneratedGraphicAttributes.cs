/*
 * Gives typed access to a set of named graphic style settings that live in a wrapped object.
 * GeneratedGraphicAttributes passes its constructor argument on to Wrapper. After that, each
 * property reads or writes one entry of the inherited obj through GetProperty and SetProperty,
 * keyed by a member of the private Property enum. Getters cast the returned value to bool, double
 * or string, while the five *_Color entries come back as Atom without a cast; setters hand the
 * value over with no checks. The public Attr enum mirrors Property member for member and carries
 * each entry's text name in a Description attribute. The class keeps no state of its own, so every
 * read goes to the wrapped object.
 */
namespace AS.com.adobe.muse.site.styles
{
	using Common;
	using Common.Actionscript;
	/// <summary>
	/// Typed view over a Wrapper. Nothing is cached in this class, so two instances built over the
	/// same underlying object see each other's writes at once. The order in which properties are
	/// set does not matter, because no accessor reads or changes another entry.
	/// </summary>
	public class GeneratedGraphicAttributes : Wrapper
	{
		/// <summary>
		/// Hides the inherited static GetClass with new, so calling it through this type yields a
		/// Class&lt;GeneratedGraphicAttributes&gt; from the generic helper instead of the base
		/// type's result.
		/// </summary>
		public static new Class<GeneratedGraphicAttributes> GetClass()
		{
			return GetClass<GeneratedGraphicAttributes>();
		}
		/// <summary>
		/// Both constructors only forward to Wrapper; the obj used by every accessor below is
		/// whatever the base sets up from this argument.
		/// </summary>
		public GeneratedGraphicAttributes(Atom toWrap) : base(toWrap)
		{
		}
		/// <summary>
		/// Same as the Atom overload but starting from an Obj; no extra fields are set here.
		/// </summary>
		public GeneratedGraphicAttributes(Obj obj) : base(obj)
		{
		}
		/// <summary>
		/// Private keys for the wrapped object's entries, 116 in all, one per accessor below. Each
		/// member's name matches the Description text of the Attr member at the same position. A
		/// new entry therefore needs a member here, an Attr member at the same index with that name
		/// as its Description, and an accessor. Reordering one enum without the other breaks the
		/// matching underlying values.
		/// </summary>
		private enum Property
		{
			animate_Transition,
			background_Color,
			background_GradientColor,
			background_GradientDirection,
			background_GradientDistance,
			background_GradientEnabled,
			background_GradientFocalPoint,
			background_GradientOpacity,
			background_GradientRelativeDistance,
			background_ImageFrame,
			background_Image_Repeat,
			background_ScrollEffect_Enabled,
			background_ScrollEffect_X1Speed,
			background_ScrollEffect_Y1Speed,
			background_ScrollEffect_X2Speed,
			background_ScrollEffect_Y2Speed,
			background_ScrollEffect_X3Speed,
			background_ScrollEffect_Y3Speed,
			background_Image_Alignment,
			background_Opacity,
			basedOnStyleID,
			bevel_Angle,
			bevel_Distance,
			bevel_Enabled,
			bevel_Opacity,
			bevel_Size,
			border_Alignment,
			border_Color,
			border_EndCap,
			border_JointStyle,
			border_MiterLimit,
			border_Opacity,
			border_Width_Bottom,
			border_Width_Left,
			border_Width_Top,
			border_Width_Right,
			box_Popup,
			box_PopupElement,
			box_X_Type,
			box_X_Value,
			box_Y_Type,
			box_Y_Value,
			box_Width_Type,
			box_Width_Value,
			box_Height_Type,
			box_Height_Value,
			codegen_ClassName,
			codegen_ElementID,
			codegen_Alt,
			codegen_Title,
			component_orientation,
			component_X,
			component_Y,
			cornerRadius,
			cornerRadius_TopLeft,
			cornerRadius_TopRight,
			cornerRadius_BotRight,
			cornerRadius_BotLeft,
			effects_ApplyToContent,
			gap_Horizontal,
			gap_Vertical,
			glow_Color,
			glow_Enabled,
			glow_Inner,
			glow_Opacity,
			glow_Size,
			hyperlinkURL,
			hyperlinkTarget,
			hyperlinkAnimation,
			opacity,
			padding_Bottom,
			padding_Left,
			padding_Right,
			padding_Top,
			reflection_Direction,
			reflection_Enabled,
			reflection_Quality,
			reflection_XOffset,
			reflection_YOffset,
			scrollEffect_TopOffset1,
			scrollEffect_TopOffset2,
			scrollEffect_MotionEnabled,
			scrollEffect_MotionX1Speed,
			scrollEffect_MotionY1Speed,
			scrollEffect_MotionX2Speed,
			scrollEffect_MotionY2Speed,
			scrollEffect_MotionX3Speed,
			scrollEffect_MotionY3Speed,
			scrollEffect_OpacityEnabled,
			scrollEffect_OpacityBeforeKey1,
			scrollEffect_OpacityTransBeforeKey1,
			scrollEffect_OpacityAfterKey2,
			scrollEffect_OpacityTransAfterKey2,
			scrollEffect_SlideshowEnabled,
			scrollEffect_SlideshowActionAtKey1,
			scrollEffect_SlideshowActionAtKey2,
			scrollEffect_SlideshowPPS,
			scrollEffect_EdgeEnabled,
			scrollEffect_EdgeActionAtKey1,
			scrollEffect_EdgeActionAtKey2,
			scrollEffect_EdgePPMS,
			shadow_Angle,
			shadow_Color,
			shadow_Distance,
			shadow_Enabled,
			shadow_Opacity,
			shadow_Size,
			text_wrap,
			text_wrap_offset_left,
			text_wrap_offset_right,
			text_wrap_offset_top,
			text_wrap_offset_bottom,
			transition_Enabled,
			transition_Timing,
			transition_Delay,
			transition_Duration
		}
		/// <summary>
		/// Public counterpart of Property for code outside the class. Each member's
		/// DescriptionAttribute holds the exact spelling of the matching Property name. Because the
		/// declaration order also matches, the underlying values agree: BORDER_MITERLIMIT and
		/// border_MiterLimit are both 30, and TRANSITION_DURATION and transition_Duration are both
		/// 115. Nothing in this class reads these descriptions; getting the text back needs
		/// reflection over the field's attributes.
		/// </summary>
		public enum Attr
		{
			/// <summary>
			/// First member, value 0, paired with Property.animate_Transition.
			/// </summary>
			[System.ComponentModel.Description("animate_Transition")]
			ANIMATE_TRANSITION,
			[System.ComponentModel.Description("background_Color")]
			BACKGROUND_COLOR,
			[System.ComponentModel.Description("background_GradientColor")]
			BACKGROUND_GRADIENTCOLOR,
			[System.ComponentModel.Description("background_GradientDirection")]
			BACKGROUND_GRADIENTDIRECTION,
			[System.ComponentModel.Description("background_GradientDistance")]
			BACKGROUND_GRADIENTDISTANCE,
			[System.ComponentModel.Description("background_GradientEnabled")]
			BACKGROUND_GRADIENTENABLED,
			[System.ComponentModel.Description("background_GradientFocalPoint")]
			BACKGROUND_GRADIENTFOCALPOINT,
			[System.ComponentModel.Description("background_GradientOpacity")]
			BACKGROUND_GRADIENTOPACITY,
			[System.ComponentModel.Description("background_GradientRelativeDistance")]
			BACKGROUND_GRADIENTRELATIVEDISTANCE,
			[System.ComponentModel.Description("background_ImageFrame")]
			BACKGROUND_IMAGEFRAME,
			[System.ComponentModel.Description("background_Image_Repeat")]
			BACKGROUND_IMAGE_REPEAT,
			[System.ComponentModel.Description("background_ScrollEffect_Enabled")]
			BACKGROUND_SCROLLEFFECT_ENABLED,
			[System.ComponentModel.Description("background_ScrollEffect_X1Speed")]
			BACKGROUND_SCROLLEFFECT_X1SPEED,
			[System.ComponentModel.Description("background_ScrollEffect_Y1Speed")]
			BACKGROUND_SCROLLEFFECT_Y1SPEED,
			[System.ComponentModel.Description("background_ScrollEffect_X2Speed")]
			BACKGROUND_SCROLLEFFECT_X2SPEED,
			[System.ComponentModel.Description("background_ScrollEffect_Y2Speed")]
			BACKGROUND_SCROLLEFFECT_Y2SPEED,
			[System.ComponentModel.Description("background_ScrollEffect_X3Speed")]
			BACKGROUND_SCROLLEFFECT_X3SPEED,
			[System.ComponentModel.Description("background_ScrollEffect_Y3Speed")]
			BACKGROUND_SCROLLEFFECT_Y3SPEED,
			[System.ComponentModel.Description("background_Image_Alignment")]
			BACKGROUND_IMAGE_ALIGNMENT,
			[System.ComponentModel.Description("background_Opacity")]
			BACKGROUND_OPACITY,
			[System.ComponentModel.Description("basedOnStyleID")]
			BASEDONSTYLEID,
			[System.ComponentModel.Description("bevel_Angle")]
			BEVEL_ANGLE,
			[System.ComponentModel.Description("bevel_Distance")]
			BEVEL_DISTANCE,
			[System.ComponentModel.Description("bevel_Enabled")]
			BEVEL_ENABLED,
			[System.ComponentModel.Description("bevel_Opacity")]
			BEVEL_OPACITY,
			[System.ComponentModel.Description("bevel_Size")]
			BEVEL_SIZE,
			[System.ComponentModel.Description("border_Alignment")]
			BORDER_ALIGNMENT,
			[System.ComponentModel.Description("border_Color")]
			BORDER_COLOR,
			[System.ComponentModel.Description("border_EndCap")]
			BORDER_ENDCAP,
			[System.ComponentModel.Description("border_JointStyle")]
			BORDER_JOINTSTYLE,
			[System.ComponentModel.Description("border_MiterLimit")]
			BORDER_MITERLIMIT,
			[System.ComponentModel.Description("border_Opacity")]
			BORDER_OPACITY,
			[System.ComponentModel.Description("border_Width_Bottom")]
			BORDER_WIDTH_BOTTOM,
			[System.ComponentModel.Description("border_Width_Left")]
			BORDER_WIDTH_LEFT,
			[System.ComponentModel.Description("border_Width_Top")]
			BORDER_WIDTH_TOP,
			[System.ComponentModel.Description("border_Width_Right")]
			BORDER_WIDTH_RIGHT,
			[System.ComponentModel.Description("box_Popup")]
			BOX_POPUP,
			[System.ComponentModel.Description("box_PopupElement")]
			BOX_POPUPELEMENT,
			[System.ComponentModel.Description("box_X_Type")]
			BOX_X_TYPE,
			[System.ComponentModel.Description("box_X_Value")]
			BOX_X_VALUE,
			[System.ComponentModel.Description("box_Y_Type")]
			BOX_Y_TYPE,
			[System.ComponentModel.Description("box_Y_Value")]
			BOX_Y_VALUE,
			[System.ComponentModel.Description("box_Width_Type")]
			BOX_WIDTH_TYPE,
			[System.ComponentModel.Description("box_Width_Value")]
			BOX_WIDTH_VALUE,
			[System.ComponentModel.Description("box_Height_Type")]
			BOX_HEIGHT_TYPE,
			[System.ComponentModel.Description("box_Height_Value")]
			BOX_HEIGHT_VALUE,
			[System.ComponentModel.Description("codegen_ClassName")]
			CODEGEN_CLASSNAME,
			[System.ComponentModel.Description("codegen_ElementID")]
			CODEGEN_ELEMENTID,
			[System.ComponentModel.Description("codegen_Alt")]
			CODEGEN_ALT,
			[System.ComponentModel.Description("codegen_Title")]
			CODEGEN_TITLE,
			[System.ComponentModel.Description("component_orientation")]
			COMPONENT_ORIENTATION,
			[System.ComponentModel.Description("component_X")]
			COMPONENT_X,
			[System.ComponentModel.Description("component_Y")]
			COMPONENT_Y,
			[System.ComponentModel.Description("cornerRadius")]
			CORNERRADIUS,
			[System.ComponentModel.Description("cornerRadius_TopLeft")]
			CORNERRADIUS_TOPLEFT,
			[System.ComponentModel.Description("cornerRadius_TopRight")]
			CORNERRADIUS_TOPRIGHT,
			[System.ComponentModel.Description("cornerRadius_BotRight")]
			CORNERRADIUS_BOTRIGHT,
			[System.ComponentModel.Description("cornerRadius_BotLeft")]
			CORNERRADIUS_BOTLEFT,
			[System.ComponentModel.Description("effects_ApplyToContent")]
			EFFECTS_APPLYTOCONTENT,
			[System.ComponentModel.Description("gap_Horizontal")]
			GAP_HORIZONTAL,
			[System.ComponentModel.Description("gap_Vertical")]
			GAP_VERTICAL,
			[System.ComponentModel.Description("glow_Color")]
			GLOW_COLOR,
			[System.ComponentModel.Description("glow_Enabled")]
			GLOW_ENABLED,
			[System.ComponentModel.Description("glow_Inner")]
			GLOW_INNER,
			[System.ComponentModel.Description("glow_Opacity")]
			GLOW_OPACITY,
			[System.ComponentModel.Description("glow_Size")]
			GLOW_SIZE,
			[System.ComponentModel.Description("hyperlinkURL")]
			HYPERLINKURL,
			[System.ComponentModel.Description("hyperlinkTarget")]
			HYPERLINKTARGET,
			[System.ComponentModel.Description("hyperlinkAnimation")]
			HYPERLINKANIMATION,
			[System.ComponentModel.Description("opacity")]
			OPACITY,
			[System.ComponentModel.Description("padding_Bottom")]
			PADDING_BOTTOM,
			[System.ComponentModel.Description("padding_Left")]
			PADDING_LEFT,
			[System.ComponentModel.Description("padding_Right")]
			PADDING_RIGHT,
			[System.ComponentModel.Description("padding_Top")]
			PADDING_TOP,
			[System.ComponentModel.Description("reflection_Direction")]
			REFLECTION_DIRECTION,
			[System.ComponentModel.Description("reflection_Enabled")]
			REFLECTION_ENABLED,
			[System.ComponentModel.Description("reflection_Quality")]
			REFLECTION_QUALITY,
			[System.ComponentModel.Description("reflection_XOffset")]
			REFLECTION_XOFFSET,
			[System.ComponentModel.Description("reflection_YOffset")]
			REFLECTION_YOFFSET,
			[System.ComponentModel.Description("scrollEffect_TopOffset1")]
			SCROLLEFFECT_TOPOFFSET1,
			[System.ComponentModel.Description("scrollEffect_TopOffset2")]
			SCROLLEFFECT_TOPOFFSET2,
			[System.ComponentModel.Description("scrollEffect_MotionEnabled")]
			SCROLLEFFECT_MOTIONENABLED,
			[System.ComponentModel.Description("scrollEffect_MotionX1Speed")]
			SCROLLEFFECT_MOTIONX1SPEED,
			[System.ComponentModel.Description("scrollEffect_MotionY1Speed")]
			SCROLLEFFECT_MOTIONY1SPEED,
			[System.ComponentModel.Description("scrollEffect_MotionX2Speed")]
			SCROLLEFFECT_MOTIONX2SPEED,
			[System.ComponentModel.Description("scrollEffect_MotionY2Speed")]
			SCROLLEFFECT_MOTIONY2SPEED,
			[System.ComponentModel.Description("scrollEffect_MotionX3Speed")]
			SCROLLEFFECT_MOTIONX3SPEED,
			[System.ComponentModel.Description("scrollEffect_MotionY3Speed")]
			SCROLLEFFECT_MOTIONY3SPEED,
			[System.ComponentModel.Description("scrollEffect_OpacityEnabled")]
			SCROLLEFFECT_OPACITYENABLED,
			[System.ComponentModel.Description("scrollEffect_OpacityBeforeKey1")]
			SCROLLEFFECT_OPACITYBEFOREKEY1,
			[System.ComponentModel.Description("scrollEffect_OpacityTransBeforeKey1")]
			SCROLLEFFECT_OPACITYTRANSBEFOREKEY1,
			[System.ComponentModel.Description("scrollEffect_OpacityAfterKey2")]
			SCROLLEFFECT_OPACITYAFTERKEY2,
			[System.ComponentModel.Description("scrollEffect_OpacityTransAfterKey2")]
			SCROLLEFFECT_OPACITYTRANSAFTERKEY2,
			[System.ComponentModel.Description("scrollEffect_SlideshowEnabled")]
			SCROLLEFFECT_SLIDESHOWENABLED,
			[System.ComponentModel.Description("scrollEffect_SlideshowActionAtKey1")]
			SCROLLEFFECT_SLIDESHOWACTIONATKEY1,
			[System.ComponentModel.Description("scrollEffect_SlideshowActionAtKey2")]
			SCROLLEFFECT_SLIDESHOWACTIONATKEY2,
			[System.ComponentModel.Description("scrollEffect_SlideshowPPS")]
			SCROLLEFFECT_SLIDESHOWPPS,
			[System.ComponentModel.Description("scrollEffect_EdgeEnabled")]
			SCROLLEFFECT_EDGEENABLED,
			[System.ComponentModel.Description("scrollEffect_EdgeActionAtKey1")]
			SCROLLEFFECT_EDGEACTIONATKEY1,
			[System.ComponentModel.Description("scrollEffect_EdgeActionAtKey2")]
			SCROLLEFFECT_EDGEACTIONATKEY2,
			[System.ComponentModel.Description("scrollEffect_EdgePPMS")]
			SCROLLEFFECT_EDGEPPMS,
			[System.ComponentModel.Description("shadow_Angle")]
			SHADOW_ANGLE,
			[System.ComponentModel.Description("shadow_Color")]
			SHADOW_COLOR,
			[System.ComponentModel.Description("shadow_Distance")]
			SHADOW_DISTANCE,
			[System.ComponentModel.Description("shadow_Enabled")]
			SHADOW_ENABLED,
			[System.ComponentModel.Description("shadow_Opacity")]
			SHADOW_OPACITY,
			[System.ComponentModel.Description("shadow_Size")]
			SHADOW_SIZE,
			[System.ComponentModel.Description("text_wrap")]
			TEXT_WRAP,
			[System.ComponentModel.Description("text_wrap_offset_left")]
			TEXT_WRAP_OFFSET_LEFT,
			[System.ComponentModel.Description("text_wrap_offset_right")]
			TEXT_WRAP_OFFSET_RIGHT,
			[System.ComponentModel.Description("text_wrap_offset_top")]
			TEXT_WRAP_OFFSET_TOP,
			[System.ComponentModel.Description("text_wrap_offset_bottom")]
			TEXT_WRAP_OFFSET_BOTTOM,
			[System.ComponentModel.Description("transition_Enabled")]
			TRANSITION_ENABLED,
			[System.ComponentModel.Description("transition_Timing")]
			TRANSITION_TIMING,
			[System.ComponentModel.Description("transition_Delay")]
			TRANSITION_DELAY,
			/// <summary>
			/// Last member, value 115; new members appended here must also be appended to Property.
			/// </summary>
			[System.ComponentModel.Description("transition_Duration")]
			TRANSITION_DURATION
		}
		/// <summary>
		/// Flag entry. Every bool property here follows this shape: the getter converts whatever
		/// GetProperty returns to bool, and the setter stores the value unchanged.
		/// </summary>
		public bool animate_Transition
		{
			get
			{
				// The explicit cast relies on the conversion defined for GetProperty's return
				// type, so an entry holding something other than a boolean is handled by that
				// conversion, not by this class.
				return (bool)obj.GetProperty(Property.animate_Transition);
			}
			set
			{
				// Writes straight through to the wrapped object; there is no change check or
				// notification here.
				obj.SetProperty(Property.animate_Transition, value);
			}
		}
		/// <summary>
		/// Colour entry kept as Atom, so any form the wrapped object stores is passed through
		/// without conversion; the same holds for the other four *_Color properties.
		/// </summary>
		public Atom background_Color
		{
			get
			{
				return obj.GetProperty(Property.background_Color);
			}
			set
			{
				obj.SetProperty(Property.background_Color, value);
			}
		}
		/// <summary>
		/// Second colour of the background gradient, also untyped Atom; it is stored independently
		/// of background_Color and background_GradientEnabled.
		/// </summary>
		public Atom background_GradientColor
		{
			get
			{
				return obj.GetProperty(Property.background_GradientColor);
			}
			set
			{
				obj.SetProperty(Property.background_GradientColor, value);
			}
		}
		/// <summary>
		/// Text-valued setting. String properties cast the result, so an entry holding a non-string
		/// depends on the Atom-to-string conversion; nothing restricts the set of accepted words.
		/// </summary>
		public string background_GradientDirection
		{
			get
			{
				return (string)obj.GetProperty(Property.background_GradientDirection);
			}
			set
			{
				obj.SetProperty(Property.background_GradientDirection, value);
			}
		}
		/// <summary>
		/// Numeric entry read as double. Nothing here limits the range, so negative, zero or NaN
		/// values are stored as given.
		/// </summary>
		public double background_GradientDistance
		{
			get
			{
				return (double)obj.GetProperty(Property.background_GradientDistance);
			}
			set
			{
				obj.SetProperty(Property.background_GradientDistance, value);
			}
		}
		/// <summary>
		/// Turning the gradient on or off here leaves the gradient colour, direction, distance and
		/// opacity entries untouched; they keep their values either way.
		/// </summary>
		public bool background_GradientEnabled
		{
			get
			{
				return (bool)obj.GetProperty(Property.background_GradientEnabled);
			}
			set
			{
				obj.SetProperty(Property.background_GradientEnabled, value);
			}
		}
		/// <summary>
		/// Stored as a plain double like the other gradient numbers; no clamping is applied between
		/// get and set.
		/// </summary>
		public double background_GradientFocalPoint
		{
			get
			{
				return (double)obj.GetProperty(Property.background_GradientFocalPoint);
			}
			set
			{
				obj.SetProperty(Property.background_GradientFocalPoint, value);
			}
		}
		/// <summary>
		/// Separate from background_Opacity; setting one leaves the other as it was.
		/// </summary>
		public double background_GradientOpacity
		{
			get
			{
				return (double)obj.GetProperty(Property.background_GradientOpacity);
			}
			set
			{
				obj.SetProperty(Property.background_GradientOpacity, value);
			}
		}
		/// <summary>
		/// Unlike background_GradientDistance above, this entry is a bool, so it is read and
		/// written through the bool conversion, not the double one.
		/// </summary>
		public bool background_GradientRelativeDistance
		{
			get
			{
				return (bool)obj.GetProperty(Property.background_GradientRelativeDistance);
			}
			set
			{
				obj.SetProperty(Property.background_GradientRelativeDistance, value);
			}
		}
		/// <summary>
		/// String entry; an empty or null value is passed to SetProperty as is.
		/// </summary>
		public string background_ImageFrame
		{
			get
			{
				return (string)obj.GetProperty(Property.background_ImageFrame);
			}
			set
			{
				obj.SetProperty(Property.background_ImageFrame, value);
			}
		}
		/// <summary>
		/// Kept as free text, not an enum, so any string the caller supplies is stored.
		/// </summary>
		public string background_Image_Repeat
		{
			get
			{
				return (string)obj.GetProperty(Property.background_Image_Repeat);
			}
			set
			{
				obj.SetProperty(Property.background_Image_Repeat, value);
			}
		}
		/// <summary>
		/// Master flag for the background scroll settings; the six speed entries below are stored
		/// whether or not it is set.
		/// </summary>
		public bool background_ScrollEffect_Enabled
		{
			get
			{
				return (bool)obj.GetProperty(Property.background_ScrollEffect_Enabled);
			}
			set
			{
				obj.SetProperty(Property.background_ScrollEffect_Enabled, value);
			}
		}
		/// <summary>
		/// First of six background speed doubles (X1, Y1, X2, Y2, X3, Y3); each is read and written
		/// on its own, and setting one never derives or changes another.
		/// </summary>
		public double background_ScrollEffect_X1Speed
		{
			get
			{
				return (double)obj.GetProperty(Property.background_ScrollEffect_X1Speed);
			}
			set
			{
				obj.SetProperty(Property.background_ScrollEffect_X1Speed, value);
			}
		}
		public double background_ScrollEffect_Y1Speed
		{
			get
			{
				return (double)obj.GetProperty(Property.background_ScrollEffect_Y1Speed);
			}
			set
			{
				obj.SetProperty(Property.background_ScrollEffect_Y1Speed, value);
			}
		}
		public double background_ScrollEffect_X2Speed
		{
			get
			{
				return (double)obj.GetProperty(Property.background_ScrollEffect_X2Speed);
			}
			set
			{
				obj.SetProperty(Property.background_ScrollEffect_X2Speed, value);
			}
		}
		public double background_ScrollEffect_Y2Speed
		{
			get
			{
				return (double)obj.GetProperty(Property.background_ScrollEffect_Y2Speed);
			}
			set
			{
				obj.SetProperty(Property.background_ScrollEffect_Y2Speed, value);
			}
		}
		/// <summary>
		/// Third X speed; like the others, it has no default applied in this class, so reading it
		/// returns whatever the wrapped object holds.
		/// </summary>
		public double background_ScrollEffect_X3Speed
		{
			get
			{
				return (double)obj.GetProperty(Property.background_ScrollEffect_X3Speed);
			}
			set
			{
				obj.SetProperty(Property.background_ScrollEffect_X3Speed, value);
			}
		}
		public double background_ScrollEffect_Y3Speed
		{
			get
			{
				return (double)obj.GetProperty(Property.background_ScrollEffect_Y3Speed);
			}
			set
			{
				obj.SetProperty(Property.background_ScrollEffect_Y3Speed, value);
			}
		}
		/// <summary>
		/// Declared after the scroll entries, at index 18 in both enums, so its position in the
		/// lists differs from the other background_Image entry at index 10.
		/// </summary>
		public string background_Image_Alignment
		{
			get
			{
				return (string)obj.GetProperty(Property.background_Image_Alignment);
			}
			set
			{
				obj.SetProperty(Property.background_Image_Alignment, value);
			}
		}
		/// <summary>
		/// Background-only opacity, distinct from the overall opacity entry further down.
		/// </summary>
		public double background_Opacity
		{
			get
			{
				return (double)obj.GetProperty(Property.background_Opacity);
			}
			set
			{
				obj.SetProperty(Property.background_Opacity, value);
			}
		}
		/// <summary>
		/// Identifier text stored as a string; this class does not look up or check the style it
		/// names.
		/// </summary>
		public string basedOnStyleID
		{
			get
			{
				return (string)obj.GetProperty(Property.basedOnStyleID);
			}
			set
			{
				obj.SetProperty(Property.basedOnStyleID, value);
			}
		}
		/// <summary>
		/// The bevel group (angle, distance, enabled, opacity, size) is five independent entries;
		/// disabling bevel_Enabled does not clear the numbers.
		/// </summary>
		public double bevel_Angle
		{
			get
			{
				return (double)obj.GetProperty(Property.bevel_Angle);
			}
			set
			{
				obj.SetProperty(Property.bevel_Angle, value);
			}
		}
		public double bevel_Distance
		{
			get
			{
				return (double)obj.GetProperty(Property.bevel_Distance);
			}
			set
			{
				obj.SetProperty(Property.bevel_Distance, value);
			}
		}
		/// <summary>
		/// Flag for the bevel group, read through the bool conversion like every other *_Enabled
		/// entry.
		/// </summary>
		public bool bevel_Enabled
		{
			get
			{
				return (bool)obj.GetProperty(Property.bevel_Enabled);
			}
			set
			{
				obj.SetProperty(Property.bevel_Enabled, value);
			}
		}
		public double bevel_Opacity
		{
			get
			{
				return (double)obj.GetProperty(Property.bevel_Opacity);
			}
			set
			{
				obj.SetProperty(Property.bevel_Opacity, value);
			}
		}
		public double bevel_Size
		{
			get
			{
				return (double)obj.GetProperty(Property.bevel_Size);
			}
			set
			{
				obj.SetProperty(Property.bevel_Size, value);
			}
		}
		/// <summary>
		/// Border settings are split across alignment, colour, end cap, joint style, miter limit,
		/// opacity and four per-side widths, each stored separately.
		/// </summary>
		public string border_Alignment
		{
			get
			{
				return (string)obj.GetProperty(Property.border_Alignment);
			}
			set
			{
				obj.SetProperty(Property.border_Alignment, value);
			}
		}
		/// <summary>
		/// Border colour as Atom, untyped like the other colour entries.
		/// </summary>
		public Atom border_Color
		{
			get
			{
				return obj.GetProperty(Property.border_Color);
			}
			set
			{
				obj.SetProperty(Property.border_Color, value);
			}
		}
		/// <summary>
		/// Free-text entry; valid words are not enforced here.
		/// </summary>
		public string border_EndCap
		{
			get
			{
				return (string)obj.GetProperty(Property.border_EndCap);
			}
			set
			{
				obj.SetProperty(Property.border_EndCap, value);
			}
		}
		public string border_JointStyle
		{
			get
			{
				return (string)obj.GetProperty(Property.border_JointStyle);
			}
			set
			{
				obj.SetProperty(Property.border_JointStyle, value);
			}
		}
		/// <summary>
		/// Stored as a double with no lower bound; a value of 0 is kept as 0.
		/// </summary>
		public double border_MiterLimit
		{
			get
			{
				return (double)obj.GetProperty(Property.border_MiterLimit);
			}
			set
			{
				obj.SetProperty(Property.border_MiterLimit, value);
			}
		}
		public double border_Opacity
		{
			get
			{
				return (double)obj.GetProperty(Property.border_Opacity);
			}
			set
			{
				obj.SetProperty(Property.border_Opacity, value);
			}
		}
		/// <summary>
		/// Four per-side widths: bottom, left, top, right. The enum order is bottom, left, top,
		/// right, so a loop over sides by enum value gets that order, not top-right-bottom-left.
		/// </summary>
		public double border_Width_Bottom
		{
			get
			{
				return (double)obj.GetProperty(Property.border_Width_Bottom);
			}
			set
			{
				obj.SetProperty(Property.border_Width_Bottom, value);
			}
		}
		public double border_Width_Left
		{
			get
			{
				return (double)obj.GetProperty(Property.border_Width_Left);
			}
			set
			{
				obj.SetProperty(Property.border_Width_Left, value);
			}
		}
		public double border_Width_Top
		{
			get
			{
				return (double)obj.GetProperty(Property.border_Width_Top);
			}
			set
			{
				obj.SetProperty(Property.border_Width_Top, value);
			}
		}
		public double border_Width_Right
		{
			get
			{
				return (double)obj.GetProperty(Property.border_Width_Right);
			}
			set
			{
				obj.SetProperty(Property.border_Width_Right, value);
			}
		}
		/// <summary>
		/// Two popup flags stored independently; setting box_Popup does not touch box_PopupElement.
		/// </summary>
		public bool box_Popup
		{
			get
			{
				return (bool)obj.GetProperty(Property.box_Popup);
			}
			set
			{
				obj.SetProperty(Property.box_Popup, value);
			}
		}
		public bool box_PopupElement
		{
			get
			{
				return (bool)obj.GetProperty(Property.box_PopupElement);
			}
			set
			{
				obj.SetProperty(Property.box_PopupElement, value);
			}
		}
		/// <summary>
		/// Box position and size come in Type/Value pairs: a string kind and a double amount for
		/// each of X, Y, Width and Height. The two halves are separate entries, so changing one
		/// does not update the other, and a caller changing the kind must set the amount too if it
		/// should change.
		/// </summary>
		public string box_X_Type
		{
			get
			{
				return (string)obj.GetProperty(Property.box_X_Type);
			}
			set
			{
				obj.SetProperty(Property.box_X_Type, value);
			}
		}
		/// <summary>
		/// Numeric half of the X pair; how it is read depends on box_X_Type, which this class does
		/// not consult.
		/// </summary>
		public double box_X_Value
		{
			get
			{
				return (double)obj.GetProperty(Property.box_X_Value);
			}
			set
			{
				obj.SetProperty(Property.box_X_Value, value);
			}
		}
		public string box_Y_Type
		{
			get
			{
				return (string)obj.GetProperty(Property.box_Y_Type);
			}
			set
			{
				obj.SetProperty(Property.box_Y_Type, value);
			}
		}
		public double box_Y_Value
		{
			get
			{
				return (double)obj.GetProperty(Property.box_Y_Value);
			}
			set
			{
				obj.SetProperty(Property.box_Y_Value, value);
			}
		}
		/// <summary>
		/// Width kind as text; paired with box_Width_Value below.
		/// </summary>
		public string box_Width_Type
		{
			get
			{
				return (string)obj.GetProperty(Property.box_Width_Type);
			}
			set
			{
				obj.SetProperty(Property.box_Width_Type, value);
			}
		}
		public double box_Width_Value
		{
			get
			{
				return (double)obj.GetProperty(Property.box_Width_Value);
			}
			set
			{
				obj.SetProperty(Property.box_Width_Value, value);
			}
		}
		public string box_Height_Type
		{
			get
			{
				return (string)obj.GetProperty(Property.box_Height_Type);
			}
			set
			{
				obj.SetProperty(Property.box_Height_Type, value);
			}
		}
		public double box_Height_Value
		{
			get
			{
				return (double)obj.GetProperty(Property.box_Height_Value);
			}
			set
			{
				obj.SetProperty(Property.box_Height_Value, value);
			}
		}
		/// <summary>
		/// Four string entries used as text values; none is escaped or checked for emptiness here.
		/// </summary>
		public string codegen_ClassName
		{
			get
			{
				return (string)obj.GetProperty(Property.codegen_ClassName);
			}
			set
			{
				obj.SetProperty(Property.codegen_ClassName, value);
			}
		}
		public string codegen_ElementID
		{
			get
			{
				return (string)obj.GetProperty(Property.codegen_ElementID);
			}
			set
			{
				obj.SetProperty(Property.codegen_ElementID, value);
			}
		}
		public string codegen_Alt
		{
			get
			{
				return (string)obj.GetProperty(Property.codegen_Alt);
			}
			set
			{
				obj.SetProperty(Property.codegen_Alt, value);
			}
		}
		public string codegen_Title
		{
			get
			{
				return (string)obj.GetProperty(Property.codegen_Title);
			}
			set
			{
				obj.SetProperty(Property.codegen_Title, value);
			}
		}
		/// <summary>
		/// Orientation is text, while component_X and component_Y below are doubles.
		/// </summary>
		public string component_orientation
		{
			get
			{
				return (string)obj.GetProperty(Property.component_orientation);
			}
			set
			{
				obj.SetProperty(Property.component_orientation, value);
			}
		}
		public double component_X
		{
			get
			{
				return (double)obj.GetProperty(Property.component_X);
			}
			set
			{
				obj.SetProperty(Property.component_X, value);
			}
		}
		public double component_Y
		{
			get
			{
				return (double)obj.GetProperty(Property.component_Y);
			}
			set
			{
				obj.SetProperty(Property.component_Y, value);
			}
		}
		/// <summary>
		/// Single overall radius stored beside four per-corner radii. Setting it leaves the corner
		/// entries unchanged, and setting a corner leaves it unchanged; no accessor keeps them in
		/// step.
		/// </summary>
		public double cornerRadius
		{
			get
			{
				return (double)obj.GetProperty(Property.cornerRadius);
			}
			set
			{
				obj.SetProperty(Property.cornerRadius, value);
			}
		}
		/// <summary>
		/// Per-corner radii use the order TopLeft, TopRight, BotRight, BotLeft in both enums, going
		/// clockwise from the top left.
		/// </summary>
		public double cornerRadius_TopLeft
		{
			get
			{
				return (double)obj.GetProperty(Property.cornerRadius_TopLeft);
			}
			set
			{
				obj.SetProperty(Property.cornerRadius_TopLeft, value);
			}
		}
		public double cornerRadius_TopRight
		{
			get
			{
				return (double)obj.GetProperty(Property.cornerRadius_TopRight);
			}
			set
			{
				obj.SetProperty(Property.cornerRadius_TopRight, value);
			}
		}
		public double cornerRadius_BotRight
		{
			get
			{
				return (double)obj.GetProperty(Property.cornerRadius_BotRight);
			}
			set
			{
				obj.SetProperty(Property.cornerRadius_BotRight, value);
			}
		}
		public double cornerRadius_BotLeft
		{
			get
			{
				return (double)obj.GetProperty(Property.cornerRadius_BotLeft);
			}
			set
			{
				obj.SetProperty(Property.cornerRadius_BotLeft, value);
			}
		}
		/// <summary>
		/// Plain flag; the effects it relates to keep their own enabled flags, which this entry
		/// does not change.
		/// </summary>
		public bool effects_ApplyToContent
		{
			get
			{
				return (bool)obj.GetProperty(Property.effects_ApplyToContent);
			}
			set
			{
				obj.SetProperty(Property.effects_ApplyToContent, value);
			}
		}
		/// <summary>
		/// Horizontal and vertical gaps are two independent doubles.
		/// </summary>
		public double gap_Horizontal
		{
			get
			{
				return (double)obj.GetProperty(Property.gap_Horizontal);
			}
			set
			{
				obj.SetProperty(Property.gap_Horizontal, value);
			}
		}
		public double gap_Vertical
		{
			get
			{
				return (double)obj.GetProperty(Property.gap_Vertical);
			}
			set
			{
				obj.SetProperty(Property.gap_Vertical, value);
			}
		}
		/// <summary>
		/// Glow colour as Atom; the glow group also has enabled, inner, opacity and size entries.
		/// </summary>
		public Atom glow_Color
		{
			get
			{
				return obj.GetProperty(Property.glow_Color);
			}
			set
			{
				obj.SetProperty(Property.glow_Color, value);
			}
		}
		/// <summary>
		/// glow_Enabled and glow_Inner are separate bools, so an inner glow setting is kept even
		/// while glow is disabled.
		/// </summary>
		public bool glow_Enabled
		{
			get
			{
				return (bool)obj.GetProperty(Property.glow_Enabled);
			}
			set
			{
				obj.SetProperty(Property.glow_Enabled, value);
			}
		}
		public bool glow_Inner
		{
			get
			{
				return (bool)obj.GetProperty(Property.glow_Inner);
			}
			set
			{
				obj.SetProperty(Property.glow_Inner, value);
			}
		}
		public double glow_Opacity
		{
			get
			{
				return (double)obj.GetProperty(Property.glow_Opacity);
			}
			set
			{
				obj.SetProperty(Property.glow_Opacity, value);
			}
		}
		public double glow_Size
		{
			get
			{
				return (double)obj.GetProperty(Property.glow_Size);
			}
			set
			{
				obj.SetProperty(Property.glow_Size, value);
			}
		}
		/// <summary>
		/// Three string entries for link address, target and animation. The address text is stored
		/// exactly as given, with no parsing or checking.
		/// </summary>
		public string hyperlinkURL
		{
			get
			{
				return (string)obj.GetProperty(Property.hyperlinkURL);
			}
			set
			{
				obj.SetProperty(Property.hyperlinkURL, value);
			}
		}
		public string hyperlinkTarget
		{
			get
			{
				return (string)obj.GetProperty(Property.hyperlinkTarget);
			}
			set
			{
				obj.SetProperty(Property.hyperlinkTarget, value);
			}
		}
		public string hyperlinkAnimation
		{
			get
			{
				return (string)obj.GetProperty(Property.hyperlinkAnimation);
			}
			set
			{
				obj.SetProperty(Property.hyperlinkAnimation, value);
			}
		}
		/// <summary>
		/// Overall opacity; separate from the background, border, bevel, glow, gradient and shadow
		/// opacities.
		/// </summary>
		public double opacity
		{
			get
			{
				return (double)obj.GetProperty(Property.opacity);
			}
			set
			{
				obj.SetProperty(Property.opacity, value);
			}
		}
		/// <summary>
		/// Padding entries are in the order Bottom, Left, Right, Top, which differs from the border
		/// width order (Bottom, Left, Top, Right).
		/// </summary>
		public double padding_Bottom
		{
			get
			{
				return (double)obj.GetProperty(Property.padding_Bottom);
			}
			set
			{
				obj.SetProperty(Property.padding_Bottom, value);
			}
		}
		public double padding_Left
		{
			get
			{
				return (double)obj.GetProperty(Property.padding_Left);
			}
			set
			{
				obj.SetProperty(Property.padding_Left, value);
			}
		}
		public double padding_Right
		{
			get
			{
				return (double)obj.GetProperty(Property.padding_Right);
			}
			set
			{
				obj.SetProperty(Property.padding_Right, value);
			}
		}
		public double padding_Top
		{
			get
			{
				return (double)obj.GetProperty(Property.padding_Top);
			}
			set
			{
				obj.SetProperty(Property.padding_Top, value);
			}
		}
		/// <summary>
		/// Reflection settings: direction and quality are strings, the enabled flag is bool, and
		/// the offsets are doubles.
		/// </summary>
		public string reflection_Direction
		{
			get
			{
				return (string)obj.GetProperty(Property.reflection_Direction);
			}
			set
			{
				obj.SetProperty(Property.reflection_Direction, value);
			}
		}
		public bool reflection_Enabled
		{
			get
			{
				return (bool)obj.GetProperty(Property.reflection_Enabled);
			}
			set
			{
				obj.SetProperty(Property.reflection_Enabled, value);
			}
		}
		public string reflection_Quality
		{
			get
			{
				return (string)obj.GetProperty(Property.reflection_Quality);
			}
			set
			{
				obj.SetProperty(Property.reflection_Quality, value);
			}
		}
		/// <summary>
		/// X and Y offsets are separate doubles, read and written independently.
		/// </summary>
		public double reflection_XOffset
		{
			get
			{
				return (double)obj.GetProperty(Property.reflection_XOffset);
			}
			set
			{
				obj.SetProperty(Property.reflection_XOffset, value);
			}
		}
		public double reflection_YOffset
		{
			get
			{
				return (double)obj.GetProperty(Property.reflection_YOffset);
			}
			set
			{
				obj.SetProperty(Property.reflection_YOffset, value);
			}
		}
		/// <summary>
		/// Two offset doubles; nothing here checks that TopOffset1 is below or above TopOffset2.
		/// </summary>
		public double scrollEffect_TopOffset1
		{
			get
			{
				return (double)obj.GetProperty(Property.scrollEffect_TopOffset1);
			}
			set
			{
				obj.SetProperty(Property.scrollEffect_TopOffset1, value);
			}
		}
		public double scrollEffect_TopOffset2
		{
			get
			{
				return (double)obj.GetProperty(Property.scrollEffect_TopOffset2);
			}
			set
			{
				obj.SetProperty(Property.scrollEffect_TopOffset2, value);
			}
		}
		/// <summary>
		/// Flag for the motion group; the six motion speeds follow the same X1, Y1, X2, Y2, X3, Y3
		/// order as the background scroll speeds.
		/// </summary>
		public bool scrollEffect_MotionEnabled
		{
			get
			{
				return (bool)obj.GetProperty(Property.scrollEffect_MotionEnabled);
			}
			set
			{
				obj.SetProperty(Property.scrollEffect_MotionEnabled, value);
			}
		}
		/// <summary>
		/// Each motion speed is its own double entry, so setting all six needs six SetProperty
		/// calls.
		/// </summary>
		public double scrollEffect_MotionX1Speed
		{
			get
			{
				return (double)obj.GetProperty(Property.scrollEffect_MotionX1Speed);
			}
			set
			{
				obj.SetProperty(Property.scrollEffect_MotionX1Speed, value);
			}
		}
		public double scrollEffect_MotionY1Speed
		{
			get
			{
				return (double)obj.GetProperty(Property.scrollEffect_MotionY1Speed);
			}
			set
			{
				obj.SetProperty(Property.scrollEffect_MotionY1Speed, value);
			}
		}
		public double scrollEffect_MotionX2Speed
		{
			get
			{
				return (double)obj.GetProperty(Property.scrollEffect_MotionX2Speed);
			}
			set
			{
				obj.SetProperty(Property.scrollEffect_MotionX2Speed, value);
			}
		}
		public double scrollEffect_MotionY2Speed
		{
			get
			{
				return (double)obj.GetProperty(Property.scrollEffect_MotionY2Speed);
			}
			set
			{
				obj.SetProperty(Property.scrollEffect_MotionY2Speed, value);
			}
		}
		public double scrollEffect_MotionX3Speed
		{
			get
			{
				return (double)obj.GetProperty(Property.scrollEffect_MotionX3Speed);
			}
			set
			{
				obj.SetProperty(Property.scrollEffect_MotionX3Speed, value);
			}
		}
		public double scrollEffect_MotionY3Speed
		{
			get
			{
				return (double)obj.GetProperty(Property.scrollEffect_MotionY3Speed);
			}
			set
			{
				obj.SetProperty(Property.scrollEffect_MotionY3Speed, value);
			}
		}
		/// <summary>
		/// The opacity scroll group has a flag plus four doubles, the before-Key1 and after-Key2
		/// values and their transition amounts.
		/// </summary>
		public bool scrollEffect_OpacityEnabled
		{
			get
			{
				return (bool)obj.GetProperty(Property.scrollEffect_OpacityEnabled);
			}
			set
			{
				obj.SetProperty(Property.scrollEffect_OpacityEnabled, value);
			}
		}
		/// <summary>
		/// Opacity before the first key, stored without clamping to any range.
		/// </summary>
		public double scrollEffect_OpacityBeforeKey1
		{
			get
			{
				return (double)obj.GetProperty(Property.scrollEffect_OpacityBeforeKey1);
			}
			set
			{
				obj.SetProperty(Property.scrollEffect_OpacityBeforeKey1, value);
			}
		}
		public double scrollEffect_OpacityTransBeforeKey1
		{
			get
			{
				return (double)obj.GetProperty(Property.scrollEffect_OpacityTransBeforeKey1);
			}
			set
			{
				obj.SetProperty(Property.scrollEffect_OpacityTransBeforeKey1, value);
			}
		}
		public double scrollEffect_OpacityAfterKey2
		{
			get
			{
				return (double)obj.GetProperty(Property.scrollEffect_OpacityAfterKey2);
			}
			set
			{
				obj.SetProperty(Property.scrollEffect_OpacityAfterKey2, value);
			}
		}
		public double scrollEffect_OpacityTransAfterKey2
		{
			get
			{
				return (double)obj.GetProperty(Property.scrollEffect_OpacityTransAfterKey2);
			}
			set
			{
				obj.SetProperty(Property.scrollEffect_OpacityTransAfterKey2, value);
			}
		}
		/// <summary>
		/// The slideshow group has a flag, two string actions, one per key, and a double rate.
		/// </summary>
		public bool scrollEffect_SlideshowEnabled
		{
			get
			{
				return (bool)obj.GetProperty(Property.scrollEffect_SlideshowEnabled);
			}
			set
			{
				obj.SetProperty(Property.scrollEffect_SlideshowEnabled, value);
			}
		}
		public string scrollEffect_SlideshowActionAtKey1
		{
			get
			{
				return (string)obj.GetProperty(Property.scrollEffect_SlideshowActionAtKey1);
			}
			set
			{
				obj.SetProperty(Property.scrollEffect_SlideshowActionAtKey1, value);
			}
		}
		public string scrollEffect_SlideshowActionAtKey2
		{
			get
			{
				return (string)obj.GetProperty(Property.scrollEffect_SlideshowActionAtKey2);
			}
			set
			{
				obj.SetProperty(Property.scrollEffect_SlideshowActionAtKey2, value);
			}
		}
		/// <summary>
		/// Rate as a double; 0 and negative values are stored as given.
		/// </summary>
		public double scrollEffect_SlideshowPPS
		{
			get
			{
				return (double)obj.GetProperty(Property.scrollEffect_SlideshowPPS);
			}
			set
			{
				obj.SetProperty(Property.scrollEffect_SlideshowPPS, value);
			}
		}
		/// <summary>
		/// The edge group mirrors the slideshow group: a flag, two string actions and a double
		/// rate.
		/// </summary>
		public bool scrollEffect_EdgeEnabled
		{
			get
			{
				return (bool)obj.GetProperty(Property.scrollEffect_EdgeEnabled);
			}
			set
			{
				obj.SetProperty(Property.scrollEffect_EdgeEnabled, value);
			}
		}
		public string scrollEffect_EdgeActionAtKey1
		{
			get
			{
				return (string)obj.GetProperty(Property.scrollEffect_EdgeActionAtKey1);
			}
			set
			{
				obj.SetProperty(Property.scrollEffect_EdgeActionAtKey1, value);
			}
		}
		public string scrollEffect_EdgeActionAtKey2
		{
			get
			{
				return (string)obj.GetProperty(Property.scrollEffect_EdgeActionAtKey2);
			}
			set
			{
				obj.SetProperty(Property.scrollEffect_EdgeActionAtKey2, value);
			}
		}
		/// <summary>
		/// Numeric rate for the edge group, kept apart from scrollEffect_SlideshowPPS.
		/// </summary>
		public double scrollEffect_EdgePPMS
		{
			get
			{
				return (double)obj.GetProperty(Property.scrollEffect_EdgePPMS);
			}
			set
			{
				obj.SetProperty(Property.scrollEffect_EdgePPMS, value);
			}
		}
		/// <summary>
		/// Shadow group: angle, distance, opacity and size are doubles, the colour is an Atom, and
		/// the flag is a bool.
		/// </summary>
		public double shadow_Angle
		{
			get
			{
				return (double)obj.GetProperty(Property.shadow_Angle);
			}
			set
			{
				obj.SetProperty(Property.shadow_Angle, value);
			}
		}
		/// <summary>
		/// Shadow colour, returned without conversion like the other Atom entries.
		/// </summary>
		public Atom shadow_Color
		{
			get
			{
				return obj.GetProperty(Property.shadow_Color);
			}
			set
			{
				obj.SetProperty(Property.shadow_Color, value);
			}
		}
		public double shadow_Distance
		{
			get
			{
				return (double)obj.GetProperty(Property.shadow_Distance);
			}
			set
			{
				obj.SetProperty(Property.shadow_Distance, value);
			}
		}
		/// <summary>
		/// Disabling the shadow keeps its angle, colour, distance, opacity and size as stored.
		/// </summary>
		public bool shadow_Enabled
		{
			get
			{
				return (bool)obj.GetProperty(Property.shadow_Enabled);
			}
			set
			{
				obj.SetProperty(Property.shadow_Enabled, value);
			}
		}
		public double shadow_Opacity
		{
			get
			{
				return (double)obj.GetProperty(Property.shadow_Opacity);
			}
			set
			{
				obj.SetProperty(Property.shadow_Opacity, value);
			}
		}
		public double shadow_Size
		{
			get
			{
				return (double)obj.GetProperty(Property.shadow_Size);
			}
			set
			{
				obj.SetProperty(Property.shadow_Size, value);
			}
		}
		/// <summary>
		/// Text-valued wrap mode, followed by four double offsets, one per side.
		/// </summary>
		public string text_wrap
		{
			get
			{
				return (string)obj.GetProperty(Property.text_wrap);
			}
			set
			{
				obj.SetProperty(Property.text_wrap, value);
			}
		}
		/// <summary>
		/// The wrap offsets are in the order left, right, top, bottom, unlike the padding and
		/// border orders above.
		/// </summary>
		public double text_wrap_offset_left
		{
			get
			{
				return (double)obj.GetProperty(Property.text_wrap_offset_left);
			}
			set
			{
				obj.SetProperty(Property.text_wrap_offset_left, value);
			}
		}
		public double text_wrap_offset_right
		{
			get
			{
				return (double)obj.GetProperty(Property.text_wrap_offset_right);
			}
			set
			{
				obj.SetProperty(Property.text_wrap_offset_right, value);
			}
		}
		public double text_wrap_offset_top
		{
			get
			{
				return (double)obj.GetProperty(Property.text_wrap_offset_top);
			}
			set
			{
				obj.SetProperty(Property.text_wrap_offset_top, value);
			}
		}
		public double text_wrap_offset_bottom
		{
			get
			{
				return (double)obj.GetProperty(Property.text_wrap_offset_bottom);
			}
			set
			{
				obj.SetProperty(Property.text_wrap_offset_bottom, value);
			}
		}
		/// <summary>
		/// Transition group: an enabled flag, a string timing name, and two doubles for delay and
		/// duration.
		/// </summary>
		public bool transition_Enabled
		{
			get
			{
				return (bool)obj.GetProperty(Property.transition_Enabled);
			}
			set
			{
				obj.SetProperty(Property.transition_Enabled, value);
			}
		}
		/// <summary>
		/// Timing name stored as free text; the set of accepted names is not checked here.
		/// </summary>
		public string transition_Timing
		{
			get
			{
				return (string)obj.GetProperty(Property.transition_Timing);
			}
			set
			{
				obj.SetProperty(Property.transition_Timing, value);
			}
		}
		/// <summary>
		/// Delay as a double with no range limit; setting it does not change transition_Duration.
		/// </summary>
		public double transition_Delay
		{
			get
			{
				return (double)obj.GetProperty(Property.transition_Delay);
			}
			set
			{
				obj.SetProperty(Property.transition_Delay, value);
			}
		}
		/// <summary>
		/// Last accessor, matching Property.transition_Duration and Attr.TRANSITION_DURATION at
		/// index 115 in both enums.
		/// </summary>
		public double transition_Duration
		{
			get
			{
				return (double)obj.GetProperty(Property.transition_Duration);
			}
			set
			{
				obj.SetProperty(Property.transition_Duration, value);
			}
		}
	}
}

/*
 * Holds a color as four float channels, normally in 0..1, and converts it to and from a packed
 * 0xAARRGGBB integer and hue/saturation/lightness. Theme colors are fetched from the host
 * executable through cdecl native calls, keyed either by a ThemeColor ordinal or by a name. A
 * failed lookup returns fully transparent black instead of throwing. Hue, saturation and lightness
 * are recomputed from the RGB fields on every read. Each HSL setter first reads the other two
 * components, then rewrites RGB through SetHSL and leaves alpha alone. The blending helpers are
 * static and always build new values.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;

namespace Common.Drawbot
{
	/// <summary>
	/// A mutable value type whose four fields are both the managed state and the memory image that
	/// native code fills. Copies are independent, so a property setter changes only the instance it
	/// is called on.
	/// </summary>
	public struct ColorRGBA
	{
		/// <summary>
		/// Members are numbered from zero in declaration order, and that number is what the theme
		/// lookup sends to the host. Inserting, removing or reordering a member therefore changes
		/// which host color every later member reads.
		/// </summary>
		public enum ThemeColor
		{
			kRadioButtonBevelCircleFill,
			kRadioButtonOuterCircleFill,
			kRadioButtonInnerCircleGradientStart,
			kRadioButtonInnerCircleGradientEnd,
			kRadioButtonInnerCircleRolloverGradientStart,
			kRadioButtonInnerCircleRolloverGradientEnd,
			kRadioButtonInnerCircleDownGradientStart,
			kRadioButtonInnerCircleDownGradientEnd,
			kRadioButtonFocusCircleFill,
			kRadioButtonMiddleDotFill,
			kRadioButtonMiddleDotCrescentFill,
			kRadioButtonInnerShadowCircleFill,
			kRadioButtonTextColor,
			kRadioButtonTextDisabledColor,
			kButtonOuterBevelStartGradient,
			kButtonOuterBevelEndGradient,
			kButtonDisableOuterBevelStartGradient,
			kButtonDisableOuterBevelEndGradient,
			kButtonFocusStroke,
			kButtonDefaultStroke,
			kButtonNormalUpOutlineFill,
			kButtonNormalDownOutlineFill,		
			kButtonRolloverUpOutlineFill,		
			kButtonRolloverDownOutlineFill,		
			kButtonDisableDownOutlineFill,		
			kButtonBevelInnerFillStartGradient,	
			kButtonBevelInnerFillEndGradient,	
			kButtonRolloverBevelInnerFillStartGradient,	
			kButtonRolloverBevelInnerFillEndGradient,	
			kButtonNormalUpInnerFillStartGradient,	
			kButtonNormalUpInnerFillEndGradient,	
			kButtonNormalDownInnerFillStartGradient,	
			kButtonNormalDownInnerFillEndGradient,		
			kButtonRolloverUpInnerFillStartGradient,	
			kButtonRolloverUpInnerFillEndGradient,		
			kButtonRolloverDownInnerFillStartGradient,	
			kButtonRolloverDownInnerFillEndGradient,	
			kButtonDisableUpInnerFillStartGradient,		
			kButtonDisableUpInnerFillEndGradient,		
			kButtonDisableDownInnerFillStartGradient,	
			kButtonDisableDownInnerFillEndGradient,		
			kButtonNormalDownTopShadowFill,		
			kButtonNormalDownBottomGlowFill,	
			kButtonRolloverDownTopShadowFill,	
			kButtonRolloverDownBottomGlowFill,	
			kButtonDisableDownTopShadowFill,	
			kButtonDisableDownBottomGlowFill,	
			kButtonDisableUpOutlineFill,		
			kButtonDisableInnerStroke,			
			kButtonNormalUpTextColor,			
			kButtonNormalDownTextColor,			
			kButtonRolloverUpTextColor,			
			kButtonRolloverDownTextColor,		
			kButtonDisableUpTextColor,			
			kButtonDisableDownTextColor,		
			kButtonNormalShadowTextColor,
			kButtonDisableShadowTextColor,
			kPopupSplitterNormal,				
			kPopupSplitterRollover,				
			kPopupSplitterDown,					
			kPopupSplitterDisabled,				
			kPopupSplitterBevelNormal,			
			kPopupSplitterBevelRollover,		
			kPopupSplitterBevelDown,			
			kPopupSplitterBevelDisabled,		
			kPopupArrowNormalStart,				
			kPopupArrowRolloverStart,			
			kPopupArrowDownStart,				
			kPopupArrowDisabledStart,			
			kPopupArrowNormalEnd,				
			kPopupArrowRolloverEnd,				
			kPopupArrowDownEnd,					
			kPopupArrowDisabledEnd,				
			kPopupArrowBevelNormal,				
			kPopupArrowBevelRollover,			
			kPopupArrowBevelDown,				
			kPopupArrowBevelDisabled,			
			kCheckboxInnerFillNormalStart,		
			kCheckboxInnerFillNormalEnd,		
			kCheckboxInnerLineNormalStart,		
			kCheckboxInnerLineNormalEnd,		
			kCheckboxDarkOutlineNormalStart,	
			kCheckboxDarkOutlineNormalEnd,		
			kCheckboxOuterBevelNormalStart,		
			kCheckboxOuterBevelNormalEnd,		
			kCheckboxInnerFillRolloverStart,	
			kCheckboxInnerFillRolloverEnd,		
			kCheckboxInnerLineRolloverStart,	
			kCheckboxInnerLineRolloverEnd,		
			kCheckboxDarkOutlineRolloverStart,	
			kCheckboxDarkOutlineRolloverEnd,	
			kCheckboxOuterBevelRolloverStart,	
			kCheckboxOuterBevelRolloverEnd,		
			kCheckboxInnerFillDownStart,		
			kCheckboxInnerFillDownEnd,			
			kCheckboxInnerLineDownStart,		
			kCheckboxInnerLineDownEnd,			
			kCheckboxDarkOutlineDownStart,		
			kCheckboxDarkOutlineDownEnd,		
			kCheckboxOuterBevelDownStart,		
			kCheckboxOuterBevelDownEnd,			
			kCheckboxInnerFillDisabledStart,	
			kCheckboxInnerFillDisabledEnd,		
			kCheckboxInnerLineDisabledStart,	
			kCheckboxInnerLineDisabledEnd,		
			kCheckboxDarkOutlineDisabledStart,	
			kCheckboxDarkOutlineDisabledEnd,	
			kCheckboxOuterBevelDisabledStart,	
			kCheckboxOuterBevelDisabledEnd,		
			kCheckboxMixedMarkStart,			
			kCheckboxMixedMarkEnd,				
			kCheckboxMixedMarkDisabledStart,	
			kCheckboxMixedMarkDisabledEnd,		
			kCheckboxCheckMarkStart,			
			kCheckboxCheckMarkEnd,				
			kCheckboxCheckMarkDisabledStart,	
			kCheckboxCheckMarkDisabledEnd,		
			kCheckboxMixedMarkBevelNormal,		
			kCheckboxMixedMarkBevelRollover,	
			kCheckboxMixedMarkBevelDown,		
			kCheckboxMixedMarkBevelDisabled,	
			kCheckboxCheckMarkBevelNormal,		
			kCheckboxCheckMarkBevelRollover,	
			kCheckboxCheckMarkBevelDown,		
			kCheckboxCheckMarkBevelDisabled,	
			kSBInnerFillNormal,					
			kSBInnerFillDisabled,				
			kSBTopShadow,						
			kSBBottomHighlight,					
			kSBLeftShadow,						
			kSBRightHighlight,					
			kSBDarkOutlineNormal,				
			kSBDarkOutlineDisabled,				
			kSBButtonInnerFillRolloverStart,	
			kSBButtonInnerFillRolloverEnd,		
			kSBButtonInnerFillDownStart,		
			kSBButtonInnerFillDownEnd,			
			kSBButtonInnerBevelRolloverStart,	
			kSBButtonInnerBevelRolloverEnd,		
			kSBButtonInnerBevelDownStart,		
			kSBButtonInnerBevelDownEnd,			
			kSBButtonOuterBevelRollover,		
			kSBButtonOuterBevelDown,			
			kSBThumbInnerFillNormal,			
			kSBThumbInnerFillRollover,			
			kSBThumbInnerFillDown,				
			kSBThumbInnerBevelNormalStart,		
			kSBThumbInnerBevelNormalEnd,		
			kSBThumbInnerBevelRolloverStart,	
			kSBThumbInnerBevelRolloverEnd,		
			kSBThumbInnerBevelDownStart,		
			kSBThumbInnerBevelDownEnd,			
			kSBThumbOuterBevelNormal,			
			kSBThumbOuterBevelRollover,			
			kSBThumbOuterBevelDown,				
			kSBArrowColorNormalStart,			
			kSBArrowColorNormalEnd,				
			kSBArrowColorDisabledStart,			
			kSBArrowColorDisabledEnd,			
			kSBArrowGlowColorNormal,			
			kSBArrowGlowColorDisabled,			
			kFocusAdornmentColor,				
			kSliderWindowOutlineStartGradient,	
			kSliderWindowOutlineEndGradient,	
			kSliderWindowDisableOutlineStroke,	
			kSliderWindowOuterFillStartGradient,
			kSliderWindowOuterFillEndGradient,	
			kSliderWindowDisableOuterFillStartGradient,
			kSliderWindowDisableOuterFillEndGradient,
			kSliderWindowBodyFill,				
			kSliderWindowDisableBodyFill,		
			kSliderWindowOuterShadowFill,		
			kSliderWindowInnerShadowFill,		
			kSliderBarBevelOuterLineStartGradient,
			kSliderBarBevelOuterLineEndGradient,
			kSliderBarDisableBevelOuterLineStartGradient,
			kSliderBarDisableBevelOuterLineEndGradient,
			kSliderBarOutlineFill,				
			kSliderBarDisableOutlineFill,		
			kSliderBarInnerFill,				
			kSliderBarDisableInnerFill,			
			kSliderBarInnerShadow,				
			kSliderBarDisableInnerShadow,		
			kDividerLineStroke,					
			kDividerLineBevelStroke,			
			kSliderThumbKnobStartGradient,		
			kSliderThumbKnobEndGradient,		
			kSliderThumbDisableKnobStartGradient,
			kSliderThumbDisableKnobEndGradient,	
			kSliderThumbInnerKnobStartGradient,	
			kSliderThumbInnerKnobEndGradient,	
			kSliderThumbDisableInnerKnobStartGradient,
			kSliderThumbDisableInnerKnobEndGradient,
			kSliderThumbDownInnerKnobStartGradient,
			kSliderThumbDownInnerKnobEndGradient,
			kSliderThumbRolloverInnerKnobStartGradient,
			kSliderThumbRolloverInnerKnobEndGradient,
			kSliderThumbKnobHighlight,			
			kSliderThumbDisableKnobHighlight,	
			kSliderThumbDownKnobHighlight,		
			kSliderThumbRolloverKnobHighlight,	
			kSliderThumbKnobOuterShadow,		
			kSliderThumbDisableKnobOuterShadow,	
			kSliderThumbDownKnobOuterShadow,	
			kSliderThumbRolloverKnobOuterShadow,
			kSliderThumbKnobInnerShadow,		
			kSliderThumbDisableKnobInnerShadow,	
			kSliderThumbFocusFill,
			kOutlineBoxStroke,
			kOutlineBoxShadowStroke,
			kTextEditOutlineBevelNormalStart,
			kTextEditOutlineBevelNormalEnd,
			kTextEditOutlineNormal,
			kTextEditTextFieldOutlineNormalStart,
			kTextEditTextFieldOutlineNormalEnd,
			kTextEditOutlineBevelDisabledStart,
			kTextEditOutlineBevelDisabledEnd,
			kTextEditOutlineDisabled,
			kTextEditTextFieldOutlineDisabledStart,
			kTextEditTextFieldOutlineDisabledEnd,
			kHotTextNormalText,
			kHotTextRolloverText,
			kHotTextDisableText,
			kHotTextFocusText,
			kHotTextNormalTextUnderline,
			kHotTextRolloverTextUnderline,
			kHotTextDisableTextUnderline,
			kHotTextFocusTextUnderline,
			kHotTextFocusFill,
			kHotTextLabelDisableText,
			kHotTextLabelRolloverText,
			kHotTextLabelNormalText,
			kListBoxOutline,
			kListBoxContentNormal,
			kListBoxContentSelected,
			kListBoxContentHighlighted,
			kListBoxContentDivider,
			kListBoxDragInsert,
			kListBoxDragBorderHighlightFill,
			kListBoxDragBorderHighlightShadow,
			kListBoxItemBevel,
			kListBoxItemTextNormal,
			kListBoxItemTextSelected,
			kListBoxItemTextHighlighted,
			kMultiTreeControlFrameDragFeedback,
			kMultiTreeControlFrameInnerGlow,
			kMultiTreeControlChildRowFill,
			kMultiTreeHeaderOutlineGradientStart, 
			kMultiTreeHeaderOutlineGradientEnd,	
			kMultiTreeHeaderFillGradientStart,	
			kMultiTreeHeaderFillGradientEnd,	
			kMultiTreeHeaderSeparatorLine,		
			kMultiTreeHeaderSeparatorLineBevel,
			kMultiTreeHeaderText,				
			kMultiTreeHeaderTextShadow,			
			kMultiTreeColumnDragFill,			
			kMultiTreeColumnDragStroke,
			kLevelMeterOutlineGradientStart,
			kLevelMeterOutlineGradientEnd,
			kLevelMeterBackgroundFill,
			kLevelMeterShadow,
			kLevelMeterHighlight,
			kLevelMeterNormalGradientStart,
			kLevelMeterNormalGradientEnd,
			kLevelMeterWarningGradientStart,
			kLevelMeterWarningGradientEnd,
			kLevelMeterCautionFill,
			kFocus,
			kProgressBarOuterLineEmbossGradientStart,
			kProgressBarOuterLineEmbossGradientEnd,
			kProgressBarOuterLine,
			kProgressBarBottomGlow,	
			kProgressBarTopInnerShadow1,
			kProgressBarTopInnerShadow2,
			kProgressBarEmptyFill,
			kProgressBarProgressFillGradientStart,
			kProgressBarProgressFillGradientEnd,			
			kTabBackground,

			kTextEditNormalBackground,
			kTextEditDisableBackground,
			kTextEditNormalText,
			kTextEditDisableText,
			kStaticTextNormalText,
			kStaticTextDisableText,
			kTabNormalStroke,
			kTabNormalStartGradient,
			kTabNormalEndGradient,
			kTabDeactiveStroke,
			kTabDeactiveStartGradient,
			kTabDeactiveEndGradient,
			kTabFocusedStroke,
			kTabWellStartGradient,
			kTabWellEndGradient,
			kAppBackground,
			kNonFrontmostTextAlpha,
			kToolBarWellStartGradient,
			kToolBarWellEndGradient, 
			kToolBarContentStartGradient,
			kToolBarContentEndGradient,
			kGroupBox1TopStroke,
			kGroupBox1BottomStroke,
			kGroupBox2CaptionFill,
			kGroupBox2ContentFill,
			kTextOnDarkBackground,
			kTabContent,
			kTextRegular,
			kDisabledImageAlpha,
			kStaticTextNormalTextShadow,
			kStaticTextDisableTextShadow,
			kButtonDisableDefaultStroke,
			kKnobOuterFillStart,
			kKnobOuterFillEnd,
			kKnobInnerFillStart,
			kKnobInnerFillEnd,
			kKnobInnerFillRolloverStart,
			kKnobInnerFillRolloverEnd,
			kKnobOuterGlowStart,
			kKnobOuterGlowEnd,
			kKnobOuterEdgeStroke,
			kKnobUnknownDashStroke,
			kKnobNeedleStroke,
			kKnobNailheadStroke,
			kMultiColumnTreeBackground,
			kMultiColumnTreeFocusFrame,
			kMultiColumnTreeFrame,
			kMultiColumnTreeItemText,
			kMultiColumnTreeMarqueeFill,
			kMultiColumnTreeMarqueeStroke,
			kMultiColumnTreeColumnLine,
			kMultiColumnTreeRowLine,
			kMultiColumnTreeRowBevel,
			kMultiColumnTreeSelectedRowFill,
			kMultiColumnTreeSelectedCellStroke,
			kMultiColumnTreeHeaderRowBottomDivider,
			kMultiColumnTreeHeaderRowColumnSeparator,
			kMultiColumnTreeDragOverRowFill,
			kMultiColumnTreeDragBetweenRowLine,
			kTextEditOutlineError,
			kDisclosureTriangleFocusFillNoRolloverAlpha,
			kSliderThumbWhiteFill,
			kSliderThumbBlackFill,

			kButtonNormalSelectedInnerFillStartGradient,
			kButtonNormalSelectedInnerFillEndGradient,
			kButtonRolloverSelectedInnerFillStartGradient,
			kButtonRolloverSelectedInnerFillEndGradient,
			kButtonDownSelectedInnerFillStartGradient,
			kButtonDownSelectedInnerFillEndGradient,
			kButtonDisableSelectedInnerFillStartGradient,		
			kButtonDisableSelectedInnerFillEndGradient,		
			kButtonSelectedBevelInnerFillStartGradient,	
			kButtonSelectedBevelInnerFillEndGradient,	
			kButtonRolloverSelectedBevelInnerFillStartGradient,
			kButtonRolloverSelectedBevelInnerFillEndGradient,	
			kButtonSelectedBottomGlowFill,	
			kButtonSelectedTopShadowFill,	
			kButtonDisableSelectedInnerStroke,		
			kButtonSelectedOutlineFill,
			kButtonDisableSelectedOutlineFill,
			kButtonSelectedOuterBevelStartGradient,
			kButtonSelectedOuterBevelEndGradient,
			kButtonDisableSelectedOuterBevelStartGradient,
			kButtonDisableSelectedOuterBevelEndGradient,
			kButtonSelectedText,
			kButtonDownSelectedText,
			kButtonDisableSelectedText,

			kModeSwitcherDropIndicatorFeedback,

			kPopupFlyoutMenuItemBackground,
			kPopupFlyoutMenuItemHighlight,
			kPopupFlyoutMenuBorder,

			kPinSelectorPinOutline,
			kPinSelectorPinFill,
			kPinSelectorSelectedPinFill,
			kPinSelectorDisabledPinOutline,
			kPinSelectorDisabledPinFill,
			kPinSelectorDisabledSelectedPinFill,

			kBrushShapePreviewOutline,
			kBrushShapePreviewBackground,
			kBrushShapePreviewFill,
			kBrushShapePreviewVariationFill,

			kStarRatingBorder,
			kStarRatingGradientStart,
			kStarRatingGradientEnd,
			kStarRatingUnselectedGradientStart,
			kStarRatingUnselectedGradientEnd,

			kToolDragFeedback,
			
			kDisclosureTriangleNormalEnabled,
			kDisclosureTrianglePressedEnabled,
			linkBlue,
			kThumbnailBorder,
			kColorSite,
			kSelection,
			kSiteMapThumbnailBackground,
			LinkButtonBorderGrey,
			LinkButtonBackgroundGradientDarkerBottom,
			LinkButtonBackgroundGradientLighterBottom,
			LinkButtonBackgroundGradientBottom,
			LinkButtonBackgroundGradientDarkerTop,
			LinkButtonBackgroundGradientLighterTop,
			LinkButtonBackgroundGradientTop,
			LinkButtonStroke,
			LinkButtonSymbol,
			kDialogTextLightGray,
			kDialogTextGray,
			/// <summary>
			/// Its value equals the number of members above it. It is still a member, though, so
			/// Enum.GetValues returns it along with the real colors.
			/// </summary>
			kCount
		}

		/// <summary>
		/// Nothing here clamps the channels. Because a struct defaults to sequential layout, this
		/// exact order (red, green, blue, alpha) is the layout the native out parameters fill, so
		/// the fields must not be reordered or added to.
		/// </summary>
		public float red;
		public float green;
		public float blue;
		public float alpha;

		/// <summary>
		/// The bool return is marshalled as a single byte. The public wrapper treats false as
		/// failure and discards the out value.
		/// </summary>
		[DllImport( "Muse.exe", EntryPoint = "GetDVAThemeColor", CallingConvention = CallingConvention.Cdecl )]
		[return: MarshalAs( UnmanagedType.U1 )]
		private static extern bool GetThemeColor( ThemeColor colorID, out ColorRGBA color );

		/// <summary>
		/// Same contract as the ordinal lookup, but keyed by a name passed as a null-terminated
		/// ANSI string.
		/// </summary>
		[DllImport( "Muse.exe", EntryPoint = "GetOWLThemeColor", CallingConvention = CallingConvention.Cdecl )]
		[return: MarshalAs( UnmanagedType.U1 )]
		private static extern bool GetOWLColor( [MarshalAs(UnmanagedType.LPStr)]string colorName, out ColorRGBA color );

		/// <summary>
		/// Every call crosses into native code; nothing on this side caches the brightness.
		/// </summary>
		[DllImport( "Muse.exe", EntryPoint = "GetBrightness", CallingConvention = CallingConvention.Cdecl )]
		public static extern double GetThemeBrightness();

		/// <summary>
		/// ColorRGBA values obtained earlier are plain copies, so changing the brightness does not
		/// update them; they must be fetched again.
		/// </summary>
		[DllImport( "Muse.exe", EntryPoint = "SetBrightness", CallingConvention = CallingConvention.Cdecl )]
		public static extern void SetThemeBrightness( float brightness );

		/// <summary>
		/// Puts one value in all three channels, and alpha defaults to opaque. The predefined
		/// colors bind to this constructor through the named arguments gray and alpha.
		/// </summary>
		public ColorRGBA( float gray, float alpha = 1.0f )
		{
			red = green = blue = gray;
			this.alpha = alpha;
		}

		public ColorRGBA( float red, float green, float blue, float alpha = 1.0f )
		{
			this.red = red;
			this.green = green;
			this.blue = blue;
			this.alpha = alpha;
		}

		/// <summary>
		/// Takes one byte per channel and divides it by 255. For example, 0x80FF0000 gives alpha
		/// 128/255 ≈ 0.502, red 1, green 0 and blue 0.
		/// </summary>
		public ColorRGBA( uint argb )
		{
			alpha = (float) (argb >> 24) / 255.0f;
			red = (float) ((argb >> 16) & 0xFF) / 255.0f;
			green = (float) ((argb >> 8) & 0xFF) / 255.0f;
			blue = (float) (argb & 0xFF) / 255.0f;
		}

		/// <summary>
		/// Rounds each channel times 255 to the nearest integer. The &amp; 0xFF stops a channel
		/// above 1 from spilling into the neighbouring byte. For 0x80FF0000, 0.502 × 255 rounds
		/// back to 128, so the integer constructor and this cast round-trip.
		/// </summary>
		public static explicit operator uint( ColorRGBA c )
		{
			return 
				( ((uint) Math.Round( c.alpha * 255 ) & 0xFFU) << 24 ) +
				( ((uint) Math.Round( c.red * 255 ) & 0xFFU) << 16 ) +
				( ((uint) Math.Round( c.green * 255 ) & 0xFFU) << 8 ) +
				( ((uint) Math.Round( c.blue * 255 ) & 0xFFU) );
		}

		/// <summary>
		/// Gives degrees in 0..&lt;360 based on which channel is largest. Gray colors report 0.
		/// </summary>
		public float hue
		{
			get 
			{
				float h = 0;
				float max = Math.Max( red, Math.Max( green, blue ) );
				float min = Math.Min( red, Math.Min( green, blue ) );
				// Equal max and min means zero chroma, so the formulas below would divide by zero;
				// 0 is returned instead.
				if ( max == min )
				{
					return h;
				}
				if ( max == red )
				{
					// With red largest, (1, 0.5, 0) gives 60 × 0.5 = 30. If blue is above green
					// the ratio is negative, and C# % keeps the sign, so (1, 0, 0.5) gives −30
					// here.
					h = 60f * (((green - blue) / (max - min)) % 6f);
				}
				else if ( max == green )
				{
					h = 60f * (((blue - red) / (max - min)) + 2f);
				}
				else if ( max == blue )
				{
					h = 60f * (((red - green) / (max - min)) + 4f);
				}
				// Wraps the negative red-sector result into range, so −30 becomes 330.
				if ( h < 0f ) h += 360f;
				return h;
			}
			// Saturation and lightness are read before RGB is rebuilt. On a gray color the
			// saturation is 0, so changing the hue has no visible effect.
			set
			{
				SetHSL( value, saturation, lightness );
			}
		}

		public float lightness
		{
			get
			{
				float max = Math.Max( red, Math.Max( green, blue ) );
				float min = Math.Min( red, Math.Min( green, blue ) );
				// The midpoint of the extreme channels; for example, (1, 0.5, 0) gives 0.5.
				return (max + min) / 2.0f;
			}
			// Setting 0 or 1 gives black or white. After that, the previous hue and saturation can
			// no longer be read back.
			set
			{
				SetHSL( hue, saturation, value );
			}
		}

		public float saturation
		{
			get
			{
				float s = 0;
				float max = Math.Max( red, Math.Max( green, blue ) );
				float min = Math.Min( red, Math.Min( green, blue ) );
				// Gray colors skip the formula and report 0. Otherwise chroma is divided by 1 −
				// |2L − 1|; for (1, 0.5, 0), chroma 1 and L 0.5 give 1.
				if ( max > min )
				{
					s = (max - min) / (1.0f - Math.Abs( (2.0f * lightness) - 1.0f ));
				}
				return s;
			}
			// On a gray color the hue read here is 0, so raising the saturation tints the color
			// toward red; for example, gray 0.5 at saturation 1 becomes (1, 0, 0).
			set
			{
				SetHSL( hue, value, lightness );
			}
		}

		/// <summary>
		/// Adds 180 degrees to the hue, so hue 30 gives 210. The result is always opaque, because
		/// SetHSL writes only RGB onto a new color whose alpha is 1.
		/// </summary>
		public ColorRGBA complement
		{
			get
			{
				var c = new ColorRGBA( 0f, 1f );
				c.SetHSL( (float) ((hue + 180f) % 360f), saturation, lightness );
				return c;
			}
		}

		public override bool Equals( object obj )
		{
			// Compares floats exactly, so 128/255 from a packed integer and a literal 0.5 compare
			// unequal.
			return obj is ColorRGBA && this == (ColorRGBA) obj;
		}

		public override int GetHashCode()
		{
			// XOR ignores which channel a value sits in, so swapping red and green gives the same
			// hash.
			return red.GetHashCode() ^ green.GetHashCode() ^ blue.GetHashCode() ^ alpha.GetHashCode();
		}

		public static bool operator==( ColorRGBA x, ColorRGBA y )
		{
			return x.red == y.red && x.green == y.green && x.blue == y.blue && x.alpha == y.alpha;
		}

		public static bool operator!=( ColorRGBA x, ColorRGBA y )
		{
			return !(x == y);
		}

		/// <summary>
		/// Places foreground over background using straight, not premultiplied, alpha. Red at alpha
		/// 0.5 over opaque white gives aB 0.5, a total of 1, and (1, 0.5, 0.5, 1).
		/// </summary>
		public static ColorRGBA Compose( ColorRGBA foreground, ColorRGBA background )
		{
			float aF = foreground.alpha;
			// The background contributes only the coverage that the foreground leaves uncovered.
			float aB = background.alpha * (1.0f - foreground.alpha);
			float aT = aF + aB;
			if ( aT == 0f )
			{
				return kTransparent;
			}
			// Dividing by the total alpha turns the weighted sum back into a straight color. An
			// opaque foreground makes aB 0, so the foreground is returned unchanged.
			float rT = ((background.red * aB) + (foreground.red * aF)) / aT;
			float gT = ((background.green * aB) + (foreground.green * aF)) / aT;
			float bT = ((background.blue * aB) + (foreground.blue * aF)) / aT;
			return new ColorRGBA( rT, gT, bT, aT );
		}

		/// <summary>
		/// A per-channel mean that includes alpha; black and white give 0.5 gray.
		/// </summary>
		public static ColorRGBA AverageOf( ColorRGBA c1, ColorRGBA c2 )
		{
			float r = (c1.red + c2.red) / 2.0f;
			float g = (c1.green + c2.green) / 2.0f;
			float b = (c1.blue + c2.blue) / 2.0f;
			float a = (c1.alpha + c2.alpha) / 2.0f;
			
			return new ColorRGBA( r, g, b, a );
		}

		/// <summary>
		/// A root-mean-square that leans toward the brighter input: black and white give √0.5 ≈
		/// 0.707 rather than 0.5.
		/// </summary>
		public static ColorRGBA RMSAverageOf( ColorRGBA c1, ColorRGBA c2 )
		{
			float r = (float) Math.Sqrt( (c1.red * c1.red + c2.red * c2.red) / 2.0f );
			float g = (float) Math.Sqrt( (c1.green * c1.green + c2.green * c2.green) / 2.0f );
			float b = (float) Math.Sqrt( (c1.blue * c1.blue + c2.blue * c2.blue) / 2.0f );
			float a = (float) Math.Sqrt( (c1.alpha * c1.alpha + c2.alpha * c2.alpha) / 2.0f );
			
			return new ColorRGBA( r, g, b, a );
		}

		/// <summary>
		/// Averages saturation and lightness arithmetically and hue as a direction on the color
		/// wheel. A gray input counts as hue 0. The result is opaque whatever the inputs' alpha.
		/// </summary>
		public static ColorRGBA HSLAverageOf( ColorRGBA c1, ColorRGBA c2 )
		{
			var c = new ColorRGBA( 0f, 1f );
			// Average in circle space
			double x1 = (c1.hue / 180f) * Math.PI;
			double x2 = (c2.hue / 180f) * Math.PI;
			// Taking Atan2 of the mean sine and cosine picks the shorter arc. Hues 350 and 10 have
			// opposite sines and equal cosines, so the result is 0 rather than 180.
			double hue = Math.Atan2( (Math.Sin( x1 ) + Math.Sin( x2 )) / 2.0, (Math.Cos( x1 ) + Math.Cos( x2 )) / 2.0 ) * 180.0 / Math.PI; //ArcTan(a/2, b/2)   returns value from -180 to +180
			// Atan2 returns −180..180, so negative angles are shifted into 0..360.
			if ( hue < 0 ) hue += 360.0;
			c.SetHSL( (float) hue, 
				(c1.saturation + c2.saturation) / 2.0f, 
				(c1.lightness + c2.lightness) / 2.0f );
			return c;
		}

		public override string ToString()
		{
			// Prints in RRGGBBAA order, with alpha last unlike the packed integer. Channels are
			// truncated, so 0.5 prints as 7F while the uint cast gives 0x80.
			return string.Format( "ColorRGBA #{0:X2}{1:X2}{2:X2}{3:X2}", (int) ( 255f * red ), (int) ( 255f * green ), (int) ( 255f * blue ), (int) ( 255f * alpha ) );
		}

		/// <summary>
		/// Chroma c, the middle component x and an offset m are placed into channels according to
		/// the 60-degree sector of h. Only RGB is written. For h 30, s 1 and l 0.5: c is 1, x is
		/// 0.5, m is 0, giving (1, 0.5, 0).
		/// </summary>
		private void SetHSL( float h, float s, float l )
		{
			// Chroma peaks at l 0.5 and falls to 0 at l 0 or 1, which is why those lightnesses
			// give black or white whatever the hue and saturation.
			float c = (1f - Math.Abs( (2f * l) - 1f ) ) * s;
			// x rises and falls within each sector. At h 30, (30/60) % 2 is 0.5, so x is c × 0.5.
			float x = c * (1f - Math.Abs( (((h / 60f) % 2f) - 1f) ));
			// m lifts every channel so that the midpoint of max and min equals l.
			float m = l - (c / 2f);
			// Sectors are tested in ascending order with early returns, so each later test needs
			// only its upper bound.
			if ( h >= 0f && h < 60f )
			{
				red = c + m;
				green = x + m;
				blue = 0f + m;
				return;
			}
			if ( h < 120f )
			{
				red = x + m;
				green = c + m;
				blue = 0f + m;
				return;
			}
			if ( h < 180f )
			{
				red = 0f + m;
				green = c + m;
				blue = x + m;
				return;
			}
			if ( h < 240f )
			{
				red = 0f + m;
				green = x + m;
				blue = c + m;
				return;
			}
			if ( h < 300f )
			{
				red = x + m;
				green = 0f + m;
				blue = c + m;
				return;
			}
			// Covers h from 300 upward, including exactly 360. There x is 0, giving (c+m, m, m),
			// the same as hue 0.
			red = c + m;
			green = 0f + m;
			blue = x + m;
		}

		/// <summary>
		/// Never reports failure: when the host returns false, the result is transparent black.
		/// </summary>
		public static ColorRGBA GetThemeColor( ThemeColor color )
		{
			ColorRGBA themeColor;
			if ( !GetThemeColor( color, out themeColor ) )
			{
				themeColor = kTransparent;
			}
			return themeColor;
		}

		/// <summary>
		/// Lets a ThemeColor stand wherever a ColorRGBA is expected. Each such use makes a new
		/// native call, so code that needs the color repeatedly should keep the converted value.
		/// </summary>
		public static implicit operator ColorRGBA( ThemeColor color )
		{
			return GetThemeColor( color );
		}

		/// <summary>
		/// Uses the same fallback, so a name the host rejects yields exactly the kTransparent
		/// value.
		/// </summary>
		public static ColorRGBA GetOWLColor( string owlColorName )
		{
			ColorRGBA c;
			if ( !GetOWLColor( owlColorName, out c ) )
			{
				c = kTransparent;
			}
			return c;
		}

		/// <summary>
		/// Makes one native lookup per member and writes #RRGGBB to the trace listeners. Alpha is
		/// omitted, and channels are truncated as in ToString.
		/// </summary>
		public static void DumpThemeColors()
		{
			foreach ( ThemeColor color in Enum.GetValues( typeof(ThemeColor) ).Cast<ThemeColor>() )
			{
				var c = ColorRGBA.GetThemeColor( color );
				Trace.WriteLine( string.Format( "{0} is #{1:X2}{2:X2}{3:X2}", color, (int) ( 255f * c.red ), (int) ( 255f * c.green ), (int) ( 255f * c.blue ) ) );
			}
		}

		/// Some predefined colors
		
		public static ColorRGBA kTransparent	{ get { return new ColorRGBA( gray: 0, alpha: 0 ); } }
		
		/// <summary>
		/// Each property read builds a new value. kTransparent above is what failed theme lookups
		/// return. These grays use the gray constructor, so they are opaque.
		/// </summary>
		public static ColorRGBA kGray			{ get { return new ColorRGBA( gray: 0.5f   ); } }
		public static ColorRGBA kWhite			{ get { return new ColorRGBA( gray: 1.0f   ); } }
		public static ColorRGBA kBlack			{ get { return new ColorRGBA( gray: 0.0f   ); } }

		/// <summary>
		/// Primary and secondary colors, fully opaque, with every channel exactly 0 or 1.
		/// </summary>
		public static ColorRGBA kRed			{ get { return new ColorRGBA( red: 1, green: 0, blue: 0, alpha: 1 ); } }
		public static ColorRGBA kYellow			{ get { return new ColorRGBA( red: 1, green: 1, blue: 0, alpha: 1 ); } }
		public static ColorRGBA kGreen			{ get { return new ColorRGBA( red: 0, green: 1, blue: 0, alpha: 1 ); } }
		public static ColorRGBA kCyan			{ get { return new ColorRGBA( red: 0, green: 1, blue: 1, alpha: 1 ); } }
		public static ColorRGBA kBlue			{ get { return new ColorRGBA( red: 0, green: 0, blue: 1, alpha: 1 ); } }
		public static ColorRGBA kMagenta		{ get { return new ColorRGBA( red: 1, green: 0, blue: 1, alpha: 1 ); } }
	}
}

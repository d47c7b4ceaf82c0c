/*
 * Records a failure or warning as a numeric status plus optional extra text, extra code and extra
 * detail text. Both constructors copy their fields and then call CommonConstruct. For the error
 * type, CommonConstruct logs a "DataError" event through MuseHeadlightsManager and writes a trace
 * line. Later, text() turns the object into a user-facing message: it prefers the supplied extra
 * text and otherwise translates the status. The constants define the status codes and the two type
 * values.
 */
using System;
using AS.com.adobe.common.utils;
using AS.com.adobe.muse.framework;
using AS.com.adobe.muse.framework.headlights;

namespace MuseCore
{
	public class DataError
	{
		/// <summary>
		/// Appended to the status in logs and in messages, but only when it is non-zero.
		/// </summary>
		private int additionalErrorCode;
		/// <summary>
		/// Used as the logged details when present; when it is null or empty, a short call stack is
		/// logged instead.
		/// </summary>
		private string additionalErrorText;

		/// <summary>
		/// The defaults make a plain error of type DATAERROR_ERROR, so every construction that uses
		/// them is logged and traced.
		/// </summary>
		public DataError( int status, LocalizableString extraText = null, int type = DATAERROR_ERROR, String additionalErrorText = null, int additionalErrorCode = 0 )
		{
			this.status = status;
			this.extraText = extraText;
			this.type = type;
			this.additionalErrorCode = additionalErrorCode;
			this.additionalErrorText = additionalErrorText;
			CommonConstruct();
		}

		/// <summary>
		/// Copies every field from the site-data error, then goes through the same logging path as
		/// the other constructor.
		/// </summary>
		public DataError( AS.com.adobe.muse.site.data.DataError error )
		{
			this.status = error.status;
			this.extraText = error.extraText;
			this.type = error.type;
			this.additionalErrorCode = error.additionalErrorCode;
			this.additionalErrorText = error.additionalErrorText;
			CommonConstruct();
		}

		private void CommonConstruct()
		{
			// Warnings (DATAERROR_WARNING) and any other type skip both logging and tracing.
			if( type == DATAERROR_ERROR )
			{
				var statusString = status.ToString();

				// Example: status 91005 with extra code 12 gives "91005/12"; with code 0 the
				// string stays "91005".
				if( additionalErrorCode != 0 )
				{
					statusString += "/" + additionalErrorCode.ToString();
				}

				string debugDetails = additionalErrorText;
				if( debugDetails == null || debugDetails.Length == 0 )
				{
					// log call stack
					int count = 0;
					// The captured frames begin at CommonConstruct and the DataError constructor,
					// so those frames count toward the limit. Each frame's method is appended,
					// joined by " + ".
					var frames = new System.Diagnostics.StackTrace().GetFrames();
					foreach( var frame in frames )
					{
						if( !string.IsNullOrEmpty( debugDetails ))
						{
						 	debugDetails += " + ";
						}
						debugDetails += frame.GetMethod();
						count++;
						// Stops after eight frames so the logged detail string stays short.
						if( count >= 8 )
						{
							break;
						}
					}
				}

				MuseHeadlightsManager.instance.LogEvent( "DataError", debugDetails, statusString, "" );

				// The same status string and details also go to the trace, under the "DataError"
				// category.
				System.Diagnostics.Trace.Write( "DataError: " + statusString + " at " + debugDetails, "DataError" );
			}
		}

		public int status { get; private set; }

		public int type { get; private set; }

		public LocalizableString extraText { get; private set; }

		/// <summary>
		/// Returns extraText when it is non-null and non-empty. Otherwise, for any status other
		/// than OK, it translates the key "DataErrors::x" plus the status (for example
		/// "DataErrors::x91024") and appends a non-zero extra code as " (12)". It returns null when
		/// the status is OK and there is no extra text, so callers must handle null.
		/// </summary>
		public LocalizableString text()
		{
			if( ( extraText != null ) && ( !extraText.isEmpty ) )
			{
				return extraText;
			}

			if ( status != OK ) 
			{
				string message = LocalizeUtils.Translate( "DataErrors::x" + status );
				
				if( additionalErrorCode != 0 )
				{
					message += " (" + additionalErrorCode + ")";
				}

				return new LocalizableString( message, false );
			}

			return null;
		}

		/// <summary>
		/// Uses the default error type, so a cancel is logged and traced like any other error;
		/// suspend behaves the same way.
		/// </summary>
		public static DataError cancel()
		{
			return new DataError( STATUS_MUSE_USER_CANCELLED );
		}

		public static DataError suspend()
		{
			return new DataError( STATUS_MUSE_USER_SUSPENDED );
		}

		/// <summary>
		/// OK is the only status for which text() produces no translated message.
		/// </summary>
		public const int OK = 200;
		public const int STATUS_MUSE_GENERICERROR = 91000;
		public const int STATUS_MUSE_USER_CANCELLED = 91001;
		public const int STATUS_MUSE_CANNOTHAPPEN = 91003;
		public const int STATUS_MUSE_FILE_LOAD_ERROR = 91004;
		public const int STATUS_UPLOAD_FAILED = 91005;
		public const int STATUS_NOT_WRITEABLE = 91006;
		public const int STATUS_MUSE_USER_SUSPENDED = 91007;
		public const int STATUS_IOERROR = 91008;
		public const int STATUS_MUSE_RASTERIZE_TOO_BIG= 91009;
		public const int STATUS_MUSE_MISSING_FONT = 91010;
		public const int STATUS_MUSE_HYPERLINK_IN_RASTERIZED_TEXT = 91011;
		public const int STATUS_MUSE_ANCHOR_IN_RASTERIZED_TEXT = 91012;
		public const int STATUS_MUSE_RASTERIZE_TOO_SMALL= 91013;
		public const int STATUS_MUSE_MISSING_FILE_DATA = 91014;
		public const int STATUS_UNSUPPORTED_WEB_FONT = 91015;
		public const int STATUS_CONNECT_FAILED = 91016;
		public const int STATUS_LOGIN_FAILED = 91017;
		public const int STATUS_DELETE_FILE_FAILED = 91018;
		public const int STATUS_CREATE_FOLDER_FAILED = 91019;
		public const int STATUS_DELETE_FOLDER_FAILED = 91020;
		public const int STATUS_CHECK_FOLDER_FAILED = 91021;
		public const int STATUS_FOLDER_NOT_FOUND = 91022;
		public const int STATUS_FILE_NOT_FOUND = 91023;
		public const int STATUS_DOWNLOAD_FAILED = 91024;
		public const int STATUS_MUSE_RASTERIZING_FONT_NOT_ALLOWED_TEXTFRAME = 91025;
		public const int STATUS_MUSE_RASTERIZING_NOT_ALLOWED_TEXTFRAME = 91026;
		public const int STATUS_EXPORTING_BC_ONLY_FEATURE = 91027;
		public const int STATUS_FILE_TOO_BIG_TO_UPLOAD = 91028;
		public const int STATUS_PAGE_FILE_NAME_INVALID = 91029;
		public const int STATUS_CREATE_SITE_FAILED = 91030;
		public const int NULL_SITE_TOKEN = 91031;
		public const int STATUS_FILE_TOO_BIG_TO_UPLOAD_MEMORY_ERROR = 91032;
		public const int FTP_UPLOAD_FORM_PHP_WARNING = 91033;
		public const int HTML_WIDGET_OPTION_WARNING = 91034;
		public const int HIDPI_BUTTON_NOT_SUPPORTED_WARNING = 91035;
		public const int RECAPTCHA_INVALID_PUBLIC_KEY_WARNING = 91036;
		public const int RECAPTCHA_INVALID_PRIVATE_KEY_WARNING = 91037;
		public const int RECAPTCHA_USELESS_PUBLIC_KEY_WARNING = 91038;
		public const int RECAPTCHA_USELESS_PRIVATE_KEY_WARNING = 91039;
		public const int FTP_UPLOAD_CONTENTCOLLECTION_PHP_WARNING = 91040;
		public const int FTP_UPLOAD_CONTENTCOLLECTION_HTACCESS_WARNING = 91041;
		public const int STATUS_FILE_NAME_INVALID = 91042;
		public const int TOO_MANY_AUTOLIGHTBOX_WIDGETS_WARNING = 91043;
		public const int NON_VISIBLE_AUTOLIGHTBOX_WIDGET_WARNING = 91044;
		public const int WEB_FONT_CODEGEN_FAILED = 91045;
		public const int WEB_FONT_TOO_MANY_DOMAINS = 91046;
		public const int RESPONSIVE_RASTERIZED_TEXT = 91047;
		public const int RESPONSIVE_SCROLL_EFFECT = 91048;
		public const int FAILED_TO_ENABLE_CACHING = 91049;
		public const int RECAPTCHA2_NOT_SUPPORTED_ERROR = 91050;
		public const int RECAPTCHA2_INVALID_PUBLIC_KEY_WARNING = 91051;
		public const int RECAPTCHA2_INVALID_PRIVATE_KEY_WARNING = 91052;
		public const int RECAPTCHA2_USELESS_PUBLIC_KEY_WARNING = 91053;
		public const int RECAPTCHA2_USELESS_PRIVATE_KEY_WARNING = 91054;
		public const int SMALLER_BREAKPOINT_UNREACHABLE_WARNING = 91055;
		public const int MIXED_BREAKPOINT_UNREACHABLE_WARNING = 91056;
		public const int LARGER_BREAKPOINT_UNREACHABLE_WARNING = 91057;

		/// <summary>
		/// The type values are negative, so they cannot collide with the positive status codes
		/// above.
		/// </summary>
		public const int DATAERROR_ERROR = -1;
		public const int DATAERROR_WARNING = -2;
	}
}

/*
 * Shows modal message boxes by calling a function exported from the host executable. The call
 * passes a title, a message, the set of buttons, the default button and an icon, and returns the
 * flags of the button the user chose. The wrappers below cover notes, warnings, errors, OK/Cancel
 * questions and save prompts. Each StrIDS overload looks up both strings with LocStrings.Get and
 * forwards them to its string overload.
 */
using System;
using System.Runtime.InteropServices;

namespace Common.UI
{
	public static class Alert
	{
		[Flags]
		public enum ResultButtons
		{
			kOk				= 0x01,
			kCancel			= 0x02,
			kYes			= 0x04,
			kNo				= 0x08,
			/// <summary>
			/// kSave and kDontSave reuse the kYes and kNo bits, combined with kUseSaveLabels.
			/// HasFlag(kSave) therefore needs both 0x04 and 0x10: a Save result of 0x14 passes,
			/// while a Don't Save result of 0x18 fails because 0x04 is missing.
			/// </summary>
			kSave			= 0x04 | 0x10,
			kDontSave		= 0x08 | 0x10,
			kUseSaveLabels	= 0x10,
			kRetry			= 0x20,

			kOkCancel		= kOk	| kCancel,
			kYesNo			= kYes	| kNo,
			kYesNoCancel	= kYes	| kNo	| kCancel,
			kSaveDontSaveCancel = kSave	| kDontSave	| kCancel,
			kRetryCancel		= kRetry | kCancel
		}

		public enum Icon
		{
			kNone,
			kStop,
			kWarn,
			kCreativeCloudSync,
			kNote,
		}

		[DllImport("Muse.exe", EntryPoint="DotNetAlert", CallingConvention=CallingConvention.Cdecl)]
		extern public static ResultButtons Message([MarshalAs(UnmanagedType.LPWStr)] string title,
		                                        	[MarshalAs(UnmanagedType.LPWStr)] string message,
		                                       		ResultButtons buttonSet,
		                                       		ResultButtons defaultButton,
		                                             Icon icon);

		public static void Note(string title, string message)
		{
			Message(title, message, ResultButtons.kOk, ResultButtons.kOk, Icon.kNote);
		}

		public static void Note(StrIDS title, StrIDS message)
		{
			Note(LocStrings.Get(title), LocStrings.Get(message));
		}

		public static bool NoteOkCancel(string title, string message)
		{
			ResultButtons result = Message(title, message, ResultButtons.kOkCancel, ResultButtons.kOk, Icon.kNote);

			// Only a result that carries the kOk bit counts as accepted, so Cancel returns false.
			return result.HasFlag(ResultButtons.kOk);
		}

		public static bool NoteOkCancel(StrIDS title, StrIDS message)
		{
			return NoteOkCancel(LocStrings.Get(title), LocStrings.Get(message));
		}

		public static void Warn(string title, string message)
		{
			Message(title, message, ResultButtons.kOk, ResultButtons.kOk, Icon.kWarn);
		}

		public static void Warn(StrIDS title, StrIDS message)
		{
			Warn(LocStrings.Get(title), LocStrings.Get(message));
		}

		public static void Error(string title, string message)
		{
			Message(title, message, ResultButtons.kOk, ResultButtons.kOk, Icon.kStop);
		}

		public static void Error(StrIDS title, StrIDS message)
		{
			Error(LocStrings.Get(title), LocStrings.Get(message));
		}

		public static bool ConfirmSave(ref bool doSave, string title, string message)
		{
			ResultButtons response = Message(title, message, ResultButtons.kSaveDontSaveCancel, ResultButtons.kSave, Icon.kNote);

			// doSave is true only when the response has both kSave bits. Don't Save (0x18)
			// therefore sets it to false.
			doSave = response.HasFlag(ResultButtons.kSave);

			// The result is false only when the response includes kCancel. Save and Don't Save
			// both return true and differ only in doSave.
			return !response.HasFlag(ResultButtons.kCancel);
		}

		public static bool ConfirmSave(ref bool doSave, StrIDS title, StrIDS message)
		{
			return ConfirmSave(ref doSave, LocStrings.Get(title), LocStrings.Get(message));
		}

	}
}

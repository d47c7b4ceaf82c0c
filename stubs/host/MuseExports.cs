/*
 * Part of the stand-in for the absent native host: the program's own exports ("Muse.exe") that the
 * parts' start needs: the player handle, trace and log, system paths, platform, and the localised string
 * table. The native string table is absent: a string answers its StrIDS member's name (or the text set for it in the
 * preference store Strings, whose defaults strings.json gives) and substitutions.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace MuseHost
{
	public static class MuseExports
	{
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)] delegate IntPtr PointerHandler();
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)] delegate int IntHandler();
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)] delegate void VoidHandler();
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)] delegate void TextHandler(IntPtr text);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)] delegate void TextTextHandler(IntPtr a, IntPtr b);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)] delegate int PathHandler(int pathID, IntPtr buffer, int capacity);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)] delegate int FilePathHandler(int pathID, IntPtr file, byte mustExist, IntPtr buffer, int capacity);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)] delegate int BufferHandler(IntPtr buffer, int capacity);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)] delegate int StringHandler(int id, IntPtr buffer, int size);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)] delegate int UnitHandler(double value, int decimals, int unit, IntPtr buffer, int capacity);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)] delegate int TextOutHandler(IntPtr buffer);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)] delegate int TokenHandler(IntPtr token, IntPtr userGUID);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)] delegate int FetchHandler(int forceRetrieve);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)] [return: MarshalAs(UnmanagedType.I4)] delegate int CheckHandler(IntPtr token, IntPtr userGUID);

		// The sign-in service (IMS) stand-in answers from the "IMS" preference store: adobeID, userGUID, token.
		static string Ims(string key) { return Prefs.Get("IMS", key) as string ?? ""; }
		const int kImsSuccess = 0, kImsNoAccount = 1001;

		public static string RunDirectory;
		public static TextWriter Log = TextWriter.Null;
		public static bool EchoTrace;
		public static int Platform = 1;
		// The program reported its start complete.
		public static bool Ready;
		static readonly List<KeyValuePair<string, string>> sSubstitutions = new List<KeyValuePair<string, string>>();

		public static void Trace(string category, string message)
		{
			var line = string.IsNullOrEmpty(category) ? message.TrimEnd('\n') : "[" + category + "] " + message.TrimEnd('\n');
			lock (Log) { Log.WriteLine(line); Log.Flush(); }
			if (EchoTrace) Console.Error.WriteLine(line);
		}

		// The folder of a Common.Native.PathID member under the run directory.
		public static string PathFor(int pathID)
		{
			var name = PathIDName(pathID);
			var dir = Path.Combine(RunDirectory, name.StartsWith("k") ? name.Substring(1) : name);
			Directory.CreateDirectory(dir);
			return dir + Path.DirectorySeparatorChar;
		}

		static string PathIDName(int pathID)
		{
			var type = Type.GetType("Common.Native+PathID, Common");
			return type != null ? Enum.GetName(type, pathID) ?? "Path" + pathID : "Path" + pathID;
		}

		public static string StringFor(int id)
		{
			var type = Type.GetType("Common.StrIDS, Common");
			var name = (type != null ? Enum.GetName(type, id) : null) ?? "IDS#" + id;
			// A text given for the string in the preference store Strings (or among its defaults) stands in for the table's;
			// a substitution goes in at its {name}, the others are shown after the text.
			var text = Prefs.Get("Strings", name) as string ?? (string)sStringDefaults.Value[name] ?? name;
			var rest = sSubstitutions.Where(s => !text.Contains("{" + s.Key + "}")).ToList();
			foreach (var s in sSubstitutions) text = text.Replace("{" + s.Key + "}", s.Value);
			return rest.Count == 0 ? text : text + " [" + string.Join(", ", rest.Select(s => s.Key + "=" + s.Value)) + "]";
		}

		static readonly Lazy<Newtonsoft.Json.Linq.JObject> sStringDefaults = new Lazy<Newtonsoft.Json.Linq.JObject>(() =>
			Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(Path.Combine(Path.GetDirectoryName(typeof(MuseExports).Assembly.Location), "strings.json"))));

		static readonly string[] kUnits = { "", "pt", "in", "mm", "cm", "p", "%", "°", "Q", "", "px", "H", "s" };

		public static void Install()
		{
			Native.Export("GetPlayer", new PointerHandler(() => Engine.Player.Handle));
			Native.Export("StartupComplete", new VoidHandler(() => { Ready = true; Console.WriteLine("[ready]"); }));
			Native.Export("DotNetTrace", new TextHandler(m => Trace(null, Native.Utf8(m))));
			Native.Export("DotNetLog", new TextTextHandler((c, m) => Trace(Native.Utf8(c), Native.Utf8(m))));
			Native.Export("DotNetAssertionFailedMessage", new TextHandler(m => Trace("ASSERT", Native.Utf8(m))));
			Native.Export("MuseSysGetPath", new PathHandler((id, buffer, capacity) => Native.WriteUtf16(PathFor(id), buffer, capacity)));
			Native.Export("MuseSysGetFilePath", new FilePathHandler((id, file, mustExist, buffer, capacity) =>
			{
				var path = Path.Combine(PathFor(id), Native.Utf8(file) ?? "");
				return Native.WriteUtf16(mustExist != 0 && !File.Exists(path) && !Directory.Exists(path) ? "" : path, buffer, capacity);
			}));
			Native.Export("MuseSysGetPlatform", new IntHandler(() => Platform));
			Native.Export("MuseSysGetPathSeperator", new BufferHandler((buffer, capacity) => Native.WriteUtf16(Path.DirectorySeparatorChar.ToString(), buffer, capacity)));
			// Substitutions apply to the string that is read next (its size query and its fill).
			Native.Export("MuseStringGetTranslatedString", new StringHandler((id, buffer, size) =>
			{
				var n = Native.WriteUtf8(StringFor(id), buffer, size);
				if (buffer != IntPtr.Zero) sSubstitutions.Clear();
				return n;
			}));
			Native.Export("MuseStringAddSubstitution", new TextTextHandler((key, value) => sSubstitutions.Add(new KeyValuePair<string, string>(Native.Utf8(key), Native.Utf8(value)))));
			Native.Export("MuseStringClearSubstitutions", new VoidHandler(() => sSubstitutions.Clear()));
			Native.Export("MuseAMTGetAdobeID", new TextOutHandler(buffer => { Native.WriteUtf16(Ims("adobeID"), buffer, 256); return Ims("adobeID").Length > 0 ? 1 : 0; }));
			Native.Export("MuseAMTGetUserGUID", new TextOutHandler(buffer => { Native.WriteUtf16(Ims("userGUID"), buffer, 256); return Ims("userGUID").Length > 0 ? 1 : 0; }));
			Native.Export("GetIMSTokenSync", new TokenHandler((token, guid) =>
			{
				if (Ims("token").Length == 0) return kImsNoAccount;
				Native.WriteUtf16(Ims("token"), token, 2048);
				Native.WriteUtf16(Ims("userGUID"), guid, 256);
				return kImsSuccess;
			}));
			// The token arrives later, through MuseCore's imsTokenFetched callback.
			Native.Export("GetIMSToken", new FetchHandler(force =>
			{
				Engine.Later.Run(() =>
				{
					var fetched = Bridge.Callback("MuseCore", "imsTokenFetched");
					if (fetched != null) fetched.DynamicInvoke(Ims("token").Length > 0 ? kImsSuccess : kImsNoAccount, Ims("token"), Ims("userGUID"));
				});
				return 0;
			}));
			Native.Export("CheckIMSToken", new CheckHandler((token, guid) => Native.Utf8(token) == Ims("token") && Ims("token").Length > 0 ? 1 : 0));
			Native.Export("MuseGetLocale", new BufferHandler((buffer, size) => Native.WriteUtf8("en_US", buffer, size)));
			Native.Export("MuseStringGetUnitString", new UnitHandler((value, decimals, unit, buffer, capacity) =>
			{
				var text = Math.Round(value, Math.Max(0, decimals)).ToString("0." + new string('#', Math.Max(0, decimals)), CultureInfo.InvariantCulture)
					+ (unit >= 0 && unit < kUnits.Length ? kUnits[unit] : "");
				return Native.WriteUtf16(text, buffer, capacity);
			}));
		}
	}
}

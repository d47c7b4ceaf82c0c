/*
 * Part of the stand-in for the absent native widget toolkit: Drawbot images. An image file (PNG, JPEG) is
 * decoded to pixels with Mono's System.Drawing; a pixel provider is asked for its pixels when its image is
 * drawn. What each image holds is recorded with the drawing.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;

namespace MuseHost
{
	public static partial class Toolkit
	{
		const int k32ARGB_Straight = 4, k32BGRA_Straight = 6;

		static void InstallImages()
		{
			On("DotNetImageFile.setImageDataCallback", (o, a) =>
			{
				using (var bitmap = new Bitmap(new MemoryStream((byte[])a[2])))
				{
					var bits = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
					var bgra = new byte[bitmap.Width * bitmap.Height * 4];
					for (int y = 0; y < bitmap.Height; y++) Marshal.Copy(bits.Scan0 + y * bits.Stride, bgra, y * bitmap.Width * 4, bitmap.Width * 4);
					bitmap.UnlockBits(bits);
					o.values["Width"] = bitmap.Width;
					o.values["Height"] = bitmap.Height;
					o.values["Pixels"] = bgra;
				}
				return null;
			});
			On("DotNetImageFile.getWidthCallback", (o, a) => Get<int>(o, "Width"));
			On("DotNetImageFile.getHeightCallback", (o, a) => Get<int>(o, "Height"));
			// Two calls: without a buffer it answers the byte count, then it fills the buffer in the layout asked for.
			On("DotNetImageFile.getPixelsCallback", (o, a) =>
			{
				var bgra = Get<byte[]>(o, "Pixels");
				var buffer = (byte[])a[2];
				if (bgra == null) return 0;
				if (buffer == null) return bgra.Length;
				var layout = Convert.ToInt32(a[1]);
				for (int i = 0; i + 3 < Math.Min(bgra.Length, buffer.Length); i += 4)
				{
					if (layout == k32ARGB_Straight) { buffer[i] = bgra[i + 3]; buffer[i + 1] = bgra[i + 2]; buffer[i + 2] = bgra[i + 1]; buffer[i + 3] = bgra[i]; }
					else if (layout == k32BGRA_Straight) Array.Copy(bgra, i, buffer, i, 4);
				}
				return Math.Min(bgra.Length, buffer.Length);
			});
			On("DotNetImageFile.drawCallback", (o, a) => { Record("  " + Get<int>(o, "Width") + "x" + Get<int>(o, "Height") + " pixels, first " + Pixel(Get<byte[]>(o, "Pixels"), 0)); return null; });

			// Pixels handed over by the caller (a page thumbnail): kept as BGRA.
			On("DotNetImageData.setImageDataCallback", (o, a) =>
			{
				var data = (byte[])a[5];
				var bgra = new byte[data.Length];
				var argb = Convert.ToInt32(a[4]) == k32ARGB_Straight;
				for (int i = 0; i + 3 < data.Length; i += 4)
					if (argb) { bgra[i] = data[i + 3]; bgra[i + 1] = data[i + 2]; bgra[i + 2] = data[i + 1]; bgra[i + 3] = data[i]; }
					else Array.Copy(data, i, bgra, i, 4);
				o.values["Width"] = a[1];
				o.values["Height"] = a[2];
				o.values["Pixels"] = bgra;
				return null;
			});
			On("DotNetImageData.drawCallback", (o, a) => { Record("  " + Get<int>(o, "Width") + "x" + Get<int>(o, "Height") + " pixels, first " + Pixel(Get<byte[]>(o, "Pixels"), 0)); return null; });
			On("DotNetImage.setImageTypeCallback", (o, a) =>
			{
				o.values["Provider"] = (long)Bridge.Callback("Muse", "createProxiedManagedObject").DynamicInvoke((string)a[1], (string)a[2]);
				return null;
			});
			// The provider fills the drawn area with pixels (BGRA, as the screen wants them).
			On("DotNetImage.drawCallback", (o, a) =>
			{
				var rect = a[2];
				int w = (int)(float)rect.GetType().GetField("w").GetValue(rect), h = (int)(float)rect.GetType().GetField("h").GetValue(rect);
				var buffer = Marshal.AllocHGlobal(Math.Max(w * h * 4, 4));
				try
				{
					Bridge.CallManaged(Managed(Get<long>(o, "Provider")), "ConvertCallback", rect, rect, Enum.ToObject(FindType("Common.Drawbot.PixelLayout"), k32BGRA_Straight), buffer);
					var bgra = new byte[w * h * 4];
					Marshal.Copy(buffer, bgra, 0, bgra.Length);
					Record("  " + w + "x" + h + " pixels, first " + Pixel(bgra, 0) + ", last " + Pixel(bgra, bgra.Length - 4));
				}
				finally { Marshal.FreeHGlobal(buffer); }
				return null;
			});
		}

		static void Record(string line) { if (sRecording != null) sRecording.Add(line); }

		static string Pixel(byte[] bgra, int at)
		{
			return bgra == null || at < 0 || at + 3 >= bgra.Length ? "none" : string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", bgra[at + 3], bgra[at + 2], bgra[at + 1], bgra[at]);
		}
	}
}

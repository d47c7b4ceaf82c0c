/*
 * Builds a test scene for the drawing layer. The scene holds grids of rectangles with varied
 * corner radii, strokes and gradients; star paths used as fills and clips; single-line, aligned
 * and wrapped text; a generated spectrum image and an optional image file. The constructor
 * assembles the scene once under mDisplayObject. Each Draw call paints a gradient background over
 * the given bounds, fits the root rectangle to those bounds and draws the tree. Spectrum supplies
 * the generated image's pixels on request, converting an HSB sweep into bytes in the layout the
 * caller asks for, and Shutdown disposes the scene before the base shutdown.
 */
namespace Common.Drawbot.Test
{
	using Common.Geometry;
	using Common.Utils;
	using System;
	using System.Diagnostics;
	using System.IO;

	/// <summary>
	/// Pixel source for a hue/saturation/brightness chart. Hue runs left to right across the full
	/// circle, saturation rises over the top half and brightness falls over the bottom half.
	/// </summary>
	public class Spectrum : Image.PixelProvider
	{
		public override void ProvidePixels(RectF32 bounds, RectF32 invalRegion, PixelLayout pixelLayout, System.IntPtr pixels)
		{
			// Four bytes per pixel unless one of the two 24-bit layouts is requested; the same
			// count sizes the buffer and the final copy.
			int bytesPerPixel = 4;

			if(pixelLayout == PixelLayout.k24BGR || pixelLayout == PixelLayout.k24RGB)
				bytesPerPixel = 3;

			// Only the invalidated region's size is used, and the chart is drawn as if that region
			// were the whole image; bounds plays no part in the result.
			int width = (int) invalRegion.width;
			int height = (int) invalRegion.height;

			byte[] data = new byte[bytesPerPixel * width * height];

			// Running write offset into data. Rows are packed with no padding between them, so
			// each pixel advances it by exactly bytesPerPixel.
			int o = 0;

			for(int y = 0; y < height; y++)
			{
				// Example with height 100: y 25 gives yRatio 0.25, saturation 0.5 and brightness
				// 1, while y 75 gives saturation 1 and brightness 0.5. The top row has saturation
				// 0 and is white; y 99 gives brightness 0.02, so full black is reached only in the
				// limit.
				float yRatio = (float)y / (float)(height);
				float sat = 1f * Math.Min(2f * yRatio, 1f);
				float value = 1f - 2f * Math.Max(yRatio - 0.5f, 0.0f);

				for(int x = 0; x < width; x++)
				{
					// xRatio stays below 1, so hue spans 0 up to, but never reaching, 360.
					float xRatio = (float) x / (float) (width);

					float r=0f, g=0f, b=0f;
					HSB2RGB(xRatio * 360, sat, value, ref r, ref g, ref b);

					// Channel order follows the requested layout. Both ARGB forms put opaque alpha
					// first and both BGRA forms put it last, while the two plain 32-bit forms
					// write a 0 fourth byte. Straight and premultiplied variants are written alike
					// because alpha is always 255 here.
					switch(pixelLayout)
					{
						case PixelLayout.k24RGB:
						data[o++] = (byte)(255f * r);
						data[o++] = (byte)(255f * g);
						data[o++] = (byte)(255f * b);
						break;

						case PixelLayout.k24BGR:
						data[o++] = (byte)(255f * b);
						data[o++] = (byte)(255f * g);
						data[o++] = (byte)(255f * r);
						break;

						case PixelLayout.k32RGB:
						data[o++] = (byte)(255f * r);
						data[o++] = (byte)(255f * g);
						data[o++] = (byte)(255f * b);
						data[o++] = 0;
						break;

						case PixelLayout.k32BGR:
						data[o++] = (byte)(255f * b);
						data[o++] = (byte)(255f * g);
						data[o++] = (byte)(255f * r);
						data[o++] = 0;
						break;

						case PixelLayout.k32ARGB_Straight:
						case PixelLayout.k32ARGB_Premul:
							data[o++] = (byte) (255);
							data[o++] = (byte)(255f * r);
							data[o++] = (byte)(255f * g);
							data[o++] = (byte)(255f * b);
						break;

						case PixelLayout.k32BGRA_Straight:
						case PixelLayout.k32BGRA_Premul:
							data[o++] = (byte)(255f * b);
							data[o++] = (byte)(255f * g);
							data[o++] = (byte)(255f * r);
							data[o++] = (byte)(255);
						break;
					}
				}
			}

			// Copies the whole packed buffer into the caller's pixel memory, which must hold at
			// least width × height × bytesPerPixel bytes.
			System.Runtime.InteropServices.Marshal.Copy(data, 0, pixels, bytesPerPixel * width * height);
		}

		/// <summary>
		/// Six-sector HSB-to-RGB conversion: h is in degrees, s and v are in 0..1, and the results
		/// are in 0..1. Example h 90, s 1, v 1: h becomes 1.5, so the sector is 1 and f is 0.5.
		/// That gives p 0 and q 0.5, so r is 0.5, g is 1 and b is 0.
		/// </summary>
		static private void HSB2RGB(float h, float s, float v, ref float r, ref float g, ref float b)
		{
			// Zero saturation yields a gray of brightness v whatever the hue.
			if(s == 0)
			{
				r = v;
				g = v;
				b = v;
			}
			else
			{
				// 360 is folded to 0 so the sector index stays within 0..5.
				if(h == 360)
					h = 0;

				h /= 60.0f;
				int i = (int)h;
				float f = h - i;
				float p = v * (1.0f - s);
				float q = v * (1.0f - (s * f));
				float t = v * (1.0f - (s * (1.0f - f)));

				switch(i)
				{
					case 0:
						r = v;
						g = t;
						b = p;
					break;
           
					case 1:
						r = q;
						g = v;
						b = p;
					break;

					case 2:
						r = p;
						g = v;
						b = t;
					break;

					case 3:
						r = p;
						g = q;
						b = v;
					break;

					case 4:
						r = t;
						g = p;
						b = v;
					break;

					case 5:
						r = v;
						g = p;
						b = q;
					break;
				}
			}
		}
	}

	/// <summary>
	/// Drawbot that displays the test scene; the tree is built once and redrawn on each Draw call.
	/// </summary>
	public class TestDrawbot : Drawbot
	{
		/// <summary>
		/// Root of the scene and a Rectangle; Draw casts it back to resize it, so it must stay one.
		/// </summary>
		private DisplayObject mDisplayObject;
		/// <summary>
		/// Long body text shared by the wrapped text areas and the star-clipped text in the path
		/// test.
		/// </summary>
		private string mLongText = "Lorem ipsum dolor sit amet, consectetur adipiscing elit. Nullam elementum ipsum rutrum, varius urna quis, tristique lorem. Nullam tempus malesuada pellentesque. Vestibulum consequat ipsum sit amet lacinia consectetur. Donec placerat ullamcorper erat, nec cursus augue suscipit rhoncus. Nullam volutpat non justo dictum pulvinar. Nunc et lacinia nunc, non imperdiet neque. Ut nec justo eros.";

		public TestDrawbot()
		{
			Rectangle r = new Rectangle(0, 0, 100f, 100f, 10f);
			r.fill = new Fill(new ColorRGBA(1f, 0.9f));
			r.x = 10.5f;
			r.y = 10.5f;

			mDisplayObject = r;

			// Child positions are relative to the root: rectangle grid at the left, path tests at
			// x 675, text below at y 520, images at x 1100.
			DisplayObject rects = BuildRectTestContainer(8);
			mDisplayObject.AddChild(rects);
			rects.x = 10;
			rects.y = 10;

			DisplayObject paths = BuildPathTestContainer();
			mDisplayObject.AddChild(paths);
			paths.x = 675;
			paths.y = 10;

			DisplayObject texts = BuildTextTestContainer();
			mDisplayObject.AddChild(texts);
			texts.x = 10;
			texts.y = 520f;

			// Image whose pixels come from Spectrum, shown in a 250 × 100 box.
			var img0 = Image.Create<Spectrum>();
			mDisplayObject.AddChild(img0);
			img0.width = 250f;
			img0.height = 100f;
			img0.x = 1100f;
			img0.y = 10f;

			try
			{
				// Image read from the user's documents folder. If the file is missing, only a
				// trace line is written and the rest of the scene still shows.
				var img1 = new Image(Native.GetPath(Native.PathID.kUserDoc, "Ducky.png", false));
				mDisplayObject.AddChild(img1);
				img1.width = 250f;
				img1.height = 250f;
				img1.x = 1100f;
				img1.y = 120f;
			}
			catch(FileNotFoundException e)
			{
				Trace.WriteLine("Could not find image file " + e.FileName);
			}

		}

		/// <summary>
		/// Disposes the scene tree before the base class shuts down.
		/// </summary>
		public override void Shutdown()
		{
			mDisplayObject.Dispose();

			base.Shutdown();
		}

		/// <summary>
		/// Each call paints a fresh gradient background, fits the root to the bounds and draws the
		/// tree; it always reports true.
		/// </summary>
		public override bool Draw(RectF32 bounds, UIMatrixF32 localToGlobalMatrix)
		{
			Trace.WriteLine("Got a call to draw with bounds " + bounds + " and matrix " + localToGlobalMatrix);

			// draw the background
			using(Rectangle background = new Rectangle(bounds, 0))
			{
				// Ten stops alternating gray and black at evenly spaced positions i/9 (0, 0.111 …
				// 1).
				ColorRGBA[] colors = new ColorRGBA[10];
				float[] ramp = new float[10];

				for(int i = 0; i < 10; ++i)
				{
					colors[i] = (i % 2 == 0) ? ColorRGBA.kGray : ColorRGBA.kBlack;
					ramp[i] = (float)(i / 9.0f);
				}

				ramp[9] = 1.0f; // fencepost fix

				// The gradient runs from the top-left corner to the bottom-left corner, so the
				// bands vary only vertically.
				LinearShader shader = new LinearShader(bounds.topLeft, bounds.bottomLeft, colors, ramp);

				background.fill = new Fill(shader);
				// The background rectangle is temporary; the using block disposes it right after
				// this draw.
				background.Draw(drawbot);
			}

			((Rectangle)mDisplayObject).width = bounds.width - 20;
			((Rectangle)mDisplayObject).height = bounds.height - 20;

			// The root's width and height were just set to the bounds minus 20, so with its 10.5
			// offset it leaves about a 10-unit margin on each side.
			mDisplayObject.Draw(drawbot);

			return true;
		}

		/// <summary>
		/// Builds the text samples: a large title, four truncation cases, three alignments around a
		/// drawn axis and four wrapped text areas, one per font face.
		/// </summary>
		private DisplayObject BuildTextTestContainer()
		{
			DisplayObject textContainer = new DisplayObject();

			// basic single-line text; declare a 72-point font and let it measure a string
			TextLine title = new TextLine("The quick brown fox jumps over a lazy dog", new Font("Comic Sans MS", "Regular", 72));
			textContainer.AddChild(title);
			title.x = 10;
			title.y = 10;

			// basic single-line text, truncation test
			TextTruncation[] truncations = new TextTruncation[]{TextTruncation.kEnd, TextTruncation.kEndEllipsis, TextTruncation.kPathEllipsis, TextTruncation.kNone};
			// These arrays are parallel to truncations, so entry i pairs a truncation mode, a face
			// and a string; they must keep the same length.
			string[] faces = new string[]{"Regular", "Italic", "Bold", "Bold Italic"};
			string[] strings = new string[]{"A line of text that is too long and should be truncated", "Ellipsis-truncated line of text that is too long", "/This/path/is/too/long/and/should/have/an/ellipsis", "Text that is too long but that should not be truncated at all"};

			ColorRGBA tColor = new ColorRGBA(1f, 1f);
			System.Random rand = new System.Random();

			float width = 250f;
			for(int i = 0; i < truncations.Length; ++i)
			{
				// Random color forced to full saturation with lightness capped at 0.25, which
				// keeps the text dark. The same tColor is reused for every line.
				tColor.red = (float)rand.NextDouble();
				tColor.green = (float)rand.NextDouble();
				tColor.blue = (float)rand.NextDouble();
				tColor.saturation = 1;
				tColor.lightness = Math.Min(tColor.lightness, 0.25f);

				Font font = new Font("Arial", faces[i], 20);
				TextLine textLine = new TextLine(strings[i], font, tColor);
				textContainer.AddChild(textLine);
				textLine.truncation = truncations[i];
				// Each line is limited to 250 units and the lines sit 255 apart, at x 10, 265, 520
				// and 775.
				textLine.truncationLimit = width;
				textLine.y = 60f;
				textLine.x = 10f + (i * (width + 5f));
			}

			// text alignments, testing each option against a common vertical axis
			TextAlignment[] alignments = new TextAlignment[] { TextAlignment.kLeft, TextAlignment.kCenter, TextAlignment.kRight };
			string[] alignmentStrings = new string[] { "Left aligned", "Centered", "Right aligned" };
			// Vertical line at x 200 from y 65 to 145, marking the shared anchor on which each
			// aligned line is placed.
			Graphic alignmentAxis = new Graphic();
			textContainer.AddChild(alignmentAxis);
			alignmentAxis.MoveTo(new PointF32(200f, 65f));
			alignmentAxis.LineTo(new PointF32(200f, 145f));
			alignmentAxis.stroke = new Stroke(ColorRGBA.kBlack, 1);
			for(int i = 0; i < alignments.Length; ++i)
			{
				TextLine textLine = new TextLine(alignmentStrings[i], new Font("Courier New", "Regular", 20));
				textContainer.AddChild(textLine);
				textLine.alignment = alignments[i];
				textLine.x = 200f;
				// Lines at y 85, 105 and 125 are all anchored at x 200, so left, centered and
				// right alignment show against the same axis.
				textLine.y = 85f + (i * 20f);
			}

			// basic multi-line text; declare a font and let it measure a long set of text, constraining at a fixed width
			for(int i = 0; i < faces.Length; ++i)
			{
				tColor.red = (float)rand.NextDouble();
				tColor.green = (float)rand.NextDouble();
				tColor.blue = (float)rand.NextDouble();
				tColor.saturation = 1;
				tColor.lightness = Math.Min(tColor.lightness, 0.25f);

				float bodyWidth = 300;
				float bodyHeight = 150;
				float spacing = 5;

				Font font = new Font("Georgia", faces[i], 12);
				RectF32 bounds = new RectF32(0, 0, bodyWidth, bodyHeight);

				// Each area wraps the long text inside a 300 × 150 box; the areas sit 305 apart,
				// at x 10, 315, 620 and 925.
				TextArea body = new TextArea(mLongText, bounds, font, tColor);
				textContainer.AddChild(body);
				body.x = 10 + (i * (bodyWidth + spacing));
				body.y = 150;
			}

			return textContainer;
		}

		/// <summary>
		/// Builds the path tests: a gradient-filled star, an outlined red star with even-odd fill,
		/// a rotated rectangle grid clipped to a star, and rotated text clipped to a star.
		/// </summary>
		private DisplayObject BuildPathTestContainer()
		{
			DisplayObject container = new DisplayObject();

			// Five pentagram points in drawing order, so the closed path crosses itself and the
			// winding and even-odd rules treat its center differently.
			PointF32[] starPoints = new PointF32[]
				{
					new PointF32(0.81f, 0.0f),
					new PointF32(1.32f, 1.53f),
					new PointF32(0.0f, 0.59f),
					new PointF32(1.62f, 0.59f),
					new PointF32(0.3f, 1.53f),
				};
				UIMatrixF32 starMatrix = new UIMatrixF32(100, 100, 0, 0);

			global::Common.Drawbot.Path starPath = global::Common.Drawbot.Path.FromPoints(starPoints.Map(element =>
			{
				return starMatrix.Transform(element);
			}));
			starPath.fillType = PathFillType.kWinding;
			
			Graphic starGraphic = new Graphic();
			container.AddChild(starGraphic);
			starGraphic.path = starPath;
			// Vertical gradient from dark blue at y 0 to black at y 153.
			starGraphic.fill = new Fill(new PointF32(0f, 0f), new PointF32(0f, 153f), new ColorRGBA(0f, 0f, 0.5f, 1f), ColorRGBA.kBlack);
			starGraphic.x = 200f;

			starPath.fillType = PathFillType.kEvenOdd;

			Graphic starGraphic2 = new Graphic();
			container.AddChild(starGraphic2);
			starGraphic2.path = starPath;
			starGraphic2.stroke = new Stroke(ColorRGBA.kBlack, 1f);
			starGraphic2.fill = new Fill(ColorRGBA.kRed);
			
			DisplayObject rectContainer = BuildRectTestContainer(8);
			container.AddChild(rectContainer);
			// The clip gets a path of its own rather than reusing starPath, whose fill type was
			// changed to even-odd above.
			global::Common.Drawbot.Path starPath2 = global::Common.Drawbot.Path.FromPoints(starPoints.Map(element =>
			{
				return starMatrix.Transform(element);
			}));
			starPath2.fillType = PathFillType.kWinding;
			rectContainer.clip = starPath2;

			// Rotation of 20 degrees about (81, 81) for the clipped grid, which is also placed at
			// (200, 200).
			MatrixF32 matrix = new MatrixF32(true);
			matrix.Rotate(20, 81, 81);
			rectContainer.transform = matrix;
			rectContainer.x = 200f;
			rectContainer.y = 200f;

			float bodyWidth = 300;
			float bodyHeight = 150;

			Font font = new Font("Georgia", "Bold", 20);
			RectF32 bounds = new RectF32(0, 0, bodyWidth, bodyHeight);

			TextArea body = new TextArea(mLongText, bounds, font);
			container.AddChild(body);
			global::Common.Drawbot.Path starPath3 = global::Common.Drawbot.Path.FromPoints(starPoints.Map(element =>
			{
				return starMatrix.Transform(element);
			}));
			starPath3.fillType = PathFillType.kWinding;
			body.clip = starPath3;

			// The text gets its own star clip and a 15-degree rotation in the other direction
			// about the same point.
			matrix = new MatrixF32(true);
			matrix.Rotate(-15, 81, 81);
			body.transform = matrix;
			body.y = 200f;
			
			return container;
		}
	
		/// <summary>
		/// Lays out 64 rounded rectangles, four passes over the 16 radius sets, in rows of
		/// numRectsInRow on a white, gridded backdrop. The passes test solid fills, stroked and
		/// dashed outlines, linear gradients and radial gradients.
		/// </summary>
		private DisplayObject BuildRectTestContainer(int numRectsInRow)
		{
			float pad = 5;
			float edgePad = 10;
			float rectWidth = 75;
			float rectHeight = 50;
			
			// Ceiling of 64 / numRectsInRow: 8 gives 8 rows, and 7 gives 9 + 1 = 10 rows.
			int numRectsInCol = 64 / numRectsInRow + ((64 % numRectsInRow) > 0 ? 1 : 0);
			
			// With 8 per row, width is 8 × 80 + 20 − 5 = 655 and height is 8 × 55 + 15 = 455.
			float width = numRectsInRow * (rectWidth + pad) + (2 * edgePad) - pad;
			float height = numRectsInCol * (rectHeight + pad) + (2 * edgePad) - pad;
			
			Rectangle container = new Rectangle(0, 0, width, height, 0);
			container.stroke = new Stroke(new ColorRGBA(0.25f, 1), 1);
			container.fill = new Fill(ColorRGBA.kWhite);

			Graphic grid = new Graphic();
			container.AddChild(grid);

			// Grid lines every 25 units, half a rectangle's height, in both directions.
			for(float y = 0; y < height; y += rectHeight/2)
			{
				grid.MoveTo(new PointF32(0, y));
				grid.LineTo(new PointF32(width, y));
			}

			for(float x = 0; x < width; x += rectHeight/2)
			{
				grid.MoveTo(new PointF32(x, 0));
				grid.LineTo(new PointF32(x, height));
			}

			grid.stroke = new Stroke(new ColorRGBA(0.25f, 1), 1);

			RectF32 rectBounds = new RectF32(0, 0, rectWidth, rectHeight);
			
			// Sixteen radius sets, given as top-left, top-right, then the two values assigned to
			// bottom-left and bottom-right. They are: none, 5, half height, full height, each
			// single corner, corner pairs, and two graded sets.
			float[,] radii = new float[,] {{0, 0, 0, 0}, {5, 5, 5, 5}, {rectHeight/2, rectHeight/2, rectHeight/2, rectHeight/2}, {rectHeight, rectHeight, rectHeight, rectHeight}, {pad*2, 0, 0, 0}, {0, pad*2, 0, 0}, {0, 0, pad*2, 0}, {0, 0, 0, pad*2}, {pad*5, pad*5, 0, 0}, {0, 0, pad*5, pad*5}, {pad*5, 0, pad*5, 0}, {0, pad*5, 0, pad*5}, {pad*5, 0, 0, pad*5}, {0, pad*5, pad*5, 0}, {pad, pad*2, pad*3, pad*4}, {pad*2, pad*4, pad*6, pad*8}};
			
			System.Random rand = new System.Random();
			
			// x_ and y_ carry across all four passes, so each pass continues where the previous
			// one stopped; with 8 per row, each pass fills two rows.
			float x_ = edgePad, y_ = edgePad;
			
			ColorRGBA color = new ColorRGBA(1, 1);
			
			for(int i = 0; i < radii.GetLength(0); ++i)
			{
				// Color changes every four rectangles within a pass.
				if(i % 4 == 0)
				{
					color.red = (float)rand.NextDouble();
					color.green = (float)rand.NextDouble();
					color.blue = (float)rand.NextDouble();
					color.saturation = 1;
					color.lightness = Math.Min(color.lightness, 0.5f);
				}
				
				Rectangle rect;
				container.AddChild(rect = new Rectangle(rectBounds, 0));
				rect.x = x_;
				rect.y = y_;
				rect.topLeftRadius = radii[i, 0];
				rect.topRightRadius = radii[i, 1];
				rect.bottomLeftRadius = radii[i, 2];
				rect.bottomRightRadius = radii[i, 3];
				rect.fill = new Fill(color);
				
				x_ += rectWidth + pad;
				// Wraps when another rectangle plus edge padding would pass the width. With width
				// 655, after the seventh rectangle x_ is 570 and 570 + 85 is exactly 655, so the
				// eighth still fits. After the eighth, x_ is 650 and 650 + 85 exceeds 655, so the
				// row ends.
				if(x_ + rectWidth + edgePad > width)
				{
					x_ = edgePad;
					y_ += rectHeight + pad;
				}
			}
			
			for(int i = 0; i < radii.GetLength(0); ++i)
			{
				if(i % 4 == 0)
				{
					color.red = (float)rand.NextDouble();
					color.green = (float)rand.NextDouble();
					color.blue = (float)rand.NextDouble();
					color.saturation = 1;
					color.lightness = Math.Min(color.lightness, 0.5f);
				}
				
				Rectangle rect;
				container.AddChild(rect = new Rectangle(rectBounds, 0));
				rect.x = x_;
				rect.y = y_;
				rect.topLeftRadius = radii[i, 0];
				rect.topRightRadius = radii[i, 1];
				rect.bottomLeftRadius = radii[i, 2];
				rect.bottomRightRadius = radii[i, 3];
				// Stroke widths cycle 1, 3, 5 with i. Even i get dashes: a long-dash pattern when
				// i is a multiple of 4, a dotted one otherwise.
				rect.stroke = new Stroke(color, 1 + (2 * (i % 3)));
				
				if(i % 2 == 0)
				{
					if(i % 4 == 0)
						rect.stroke.dashPattern = new float[]{5, 1, 1, 1};
					else
						rect.stroke.dashPattern = new float[]{1, 1};
				}
				
				x_ += rectWidth + pad;
				if(x_ + rectWidth + edgePad > width)
				{
					x_ = edgePad;
					y_ += rectHeight + pad;
				}
			}
			
			for(int i = 0; i < radii.GetLength(0); ++i)
			{
				if(i % 4 == 0)
				{
					color.red = (float)rand.NextDouble();
					color.green = (float)rand.NextDouble();
					color.blue = (float)rand.NextDouble();
					color.saturation = 1;
					color.lightness = Math.Min(color.lightness, 0.5f);
				}
				
				Rectangle rect;
				container.AddChild(rect = new Rectangle(rectBounds, 0));
				rect.x = x_;
				rect.y = y_;
				rect.topLeftRadius = radii[i, 0];
				rect.topRightRadius = radii[i, 1];
				rect.bottomLeftRadius = radii[i, 2];
				rect.bottomRightRadius = radii[i, 3];
				
				PointF32 cStart = new PointF32(), cEnd = new PointF32();
				// Second color: transparent when i is a multiple of 3, otherwise black for even i
				// and white for odd i. So i 4 gives black and i 5 gives white.
				ColorRGBA backColor = (i % 3 == 0) ? ColorRGBA.kTransparent : ((i % 2 == 0) ? ColorRGBA.kBlack : ColorRGBA.kWhite);
				
				// Gradient direction by i % 8: left to right, right to left, top to bottom, bottom
				// to top, top-left to bottom-right, its reverse, top-right to bottom-left, and
				// bottom-left to top-right.
				switch(i % 8)
				{
					case 0:
						cEnd.x = rectWidth;
						break;
					
					case 1:
						cStart.x = rectWidth;
						break;
					
					case 2:
						cEnd.y = rectHeight;
						break;
					
					case 3:
						cStart.y = rectHeight;
						break;
					
					case 4:
						cEnd.x = rectWidth;
						cEnd.y = rectHeight;
						break;
					
					case 5:
						cStart.x = rectWidth;
						cStart.y = rectHeight;
						break;
					
					case 6:
						cStart.x = rectWidth;
						cEnd.y = rectHeight;
						break;
					
					case 7:
						cEnd.x = rectWidth;
						cStart.y = rectHeight;
						break;
				}
				
				rect.fill = new Fill(cStart, cEnd, color, backColor);

				x_ += rectWidth + pad;
				if(x_ + rectWidth + edgePad > width)
				{
					x_ = edgePad;
					y_ += rectHeight + pad;
				}
			}
			
			for(int i = 0; i < radii.GetLength(0); ++i)
			{
				if(i % 4 == 0)
				{
					color.red = (float)rand.NextDouble();
					color.green = (float)rand.NextDouble();
					color.blue = (float)rand.NextDouble();
					color.saturation = 1;
					color.lightness = Math.Min(color.lightness, 0.5f);
				}
				
				Rectangle rect;
				container.AddChild(rect = new Rectangle(rectBounds, 0));
				rect.x = x_;
				rect.y = y_;
				rect.topLeftRadius = radii[i, 0];
				rect.topRightRadius = radii[i, 1];
				rect.bottomLeftRadius = radii[i, 2];
				rect.bottomRightRadius = radii[i, 3];
				
				ColorRGBA backColor = (i % 3 == 0) ? ColorRGBA.kTransparent : ((i % 2 == 0) ? ColorRGBA.kBlack : ColorRGBA.kWhite);
				
				// Radial fill centered on the rectangle, blending color into backColor, outlined
				// in the complement of color.
				rect.fill = new Fill(new RadialShader(new PointF32(rectWidth/2.0f, rectHeight/2.0f), new PointF32(), color, backColor));
				rect.stroke = new Stroke(color.complement, 1);
				x_ += rectWidth + pad;
				if(x_ + rectWidth + edgePad > width)
				{
					x_ = edgePad;
					y_ += rectHeight + pad;
				}
			}
			
			return container;
		}
	}
}

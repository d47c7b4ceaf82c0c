using System;
using System.Collections.Generic;
using System.Text;
using Common.Geometry;
using Common.UI;
using MuseHost;
using Xunit;

namespace Tests
{
	// Drag and drop between widgets, and scroll views, as the widget-toolkit stand-in runs them, driven by typed commands.
	public class DragDropTests
	{
		class Bin : DropTargetContainerView
		{
			public readonly List<string> heard = new List<string>();

			protected override bool HandleDragEnter(PointF32 inPt, ReceiveData inRecData, out DropAction outDropEffect)
			{
				string page;
				inRecData.GetAsString(DataTypes.TransferType.Muse_PagePageItem, out page);
				heard.Add("enter " + page);
				outDropEffect = DropAction.kMove;
				return true;
			}

			protected override bool HandleDrop(PointF32 inPt, ReceiveData inRecData, out DropAction outDropEffect)
			{
				byte[] pdf;
				inRecData.GetAsBytes(DataTypes.TransferType.PDF, out pdf);
				heard.Add("drop " + Encoding.ASCII.GetString(pdf));
				outDropEffect = DropAction.kMove;
				return true;
			}
		}

		static string Handle(Widget w) { return "#" + w.nativeWidget.ToInt64().ToString("x"); }

		[Fact]
		public void DragIsDroppedOnATargetThatReadsItOrCancelled()
		{
			var result = Program.Run(() =>
			{
				using (var bin = new Bin())
				using (var source = new ContainerView())
				{
					var send = source.BeginDrag();
					send.AddString(DataTypes.TransferType.Muse_PagePageItem, "Home");
					send.AddPromise(DataTypes.TransferType.PDF, () => Encoding.ASCII.GetBytes("%PDF"));
					Host.Enqueue("drag " + Handle(bin));
					var dropped = send.DoDragAndDrop(DropAction.kCopy | DropAction.kMove);
					Host.Enqueue("drag cancel");
					var cancelled = source.BeginDrag().DoDragAndDrop();
					return dropped + " " + cancelled + " " + string.Join(",", bin.heard);
				}
			});
			Assert.Equal("kMove kNone enter Home,drop %PDF", result);
		}

		[Fact]
		public void ScrollingByThePersonIsHeardAndMovesTheViewedRect()
		{
			var result = Program.Run(() =>
			{
				using (var view = new ScrollView { bounds = new RectF32(0, 0, 100, 50) })
				{
					var heard = new List<string>();
					view.changed += (sender, x, y) => heard.Add(x + "," + y);
					view.contentRect = new RectF32(0, 0, 300, 80);
					Commands.Run("scroll " + Handle(view) + " 20 100");
					return string.Join(" ", heard) + " " + view.viewedContentRect.l + "," + view.viewedContentRect.t;
				}
			});
			Assert.Equal("20,30 20,30", result);
		}
	}
}

/*
 * Handles drags over a sitemap node: enter and over both read a dragged page from the received
 * data, pick a gesture with DetermineDrop from the point and the Option/Alt key, report
 * activeDropAction and refresh feedback, while leave resets the gesture to kNone and clears
 * feedback. The public Forward methods let other code route drags here, replacing the caller's
 * point with the bottom-right corner of the node layout.
 */
using Common.UI;
using Common.Geometry;

namespace MuseUI.Canvas
{
	/// <summary>
	/// SiteMapNode supports sitemap-related drag and drop support.
	/// </summary>
	internal partial class SiteMapNode : DropTargetContainerView
	{
		#region drag / drop

		protected override bool HandleDragEnter (PointF32 inPt, ReceiveData inRecData,
			out DropAction outDropEffect)
		{
			bool isHandled = false;
			// When the data holds no page, the effect stays 0 and false is returned, so the drag
			// goes unhandled.
			outDropEffect = 0;

			var curDrag = GetReceivedPage (inRecData);
			if (curDrag != null) {
				activeDragGesture = DetermineDrop (inPt, ModKey.AreModKeysDown (ModKey.Keys.OPTION_ALT), curDrag);
				outDropEffect = activeDropAction;
				SetDragFeedback ();
				isHandled = true;
			}
			
			return isHandled;
		}

		public bool ForwardDragOver (PointF32 inPt, ReceiveData inRecData,
			out DropAction outDropEffect)
		{
			// inPt is ignored, so DetermineDrop always sees the node's bottom-right corner.
			return HandleDragOver (currentNodeLayout.bounds.bottomRight, inRecData, out outDropEffect);
		}

		protected override bool HandleDragOver (PointF32 inPt, ReceiveData inRecData,
			out DropAction outDropEffect)
		{
			bool isHandled = false;
			outDropEffect = 0;

			var curDrag = GetReceivedPage (inRecData);
			if (curDrag != null) {
				activeDragGesture = DetermineDrop (inPt, ModKey.AreModKeysDown (ModKey.Keys.OPTION_ALT), curDrag);
				outDropEffect = activeDropAction;
				SetDragFeedback ();
				isHandled = true;
			}
			
			return isHandled;
		}
		
		public void ForwardDragLeave (ReceiveData inRecData)
		{
			HandleDragLeave (inRecData);
		}

		protected override void HandleDragLeave (ReceiveData inRecData)
		{
			activeDragGesture = PageGesture.kNone;
			ClearDragFeedback ();
		}

		public bool ForwardDrop (PointF32 inPt, ReceiveData inRecData,
			out DropAction outDropEffect)
		{
			return HandleDrop (currentNodeLayout.bounds.bottomRight, inRecData, out outDropEffect);
		}

		#endregion
	}
}

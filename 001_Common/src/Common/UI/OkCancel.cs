/*
 * Creates OK and Cancel text buttons in a dialog and registers the shown ones as the dialog's OK
 * and cancel buttons. It places them as a group in the bottom-right corner. Cancel sits on the
 * left on Windows, and OK sits on the left on other platforms. Changing showOk or showCancel
 * updates the dialog registration and visibility, then recomputes the layout.
 */
using Common.Geometry;

namespace Common.UI
{
	public class OkCancel
	{
		const float kWidth = 95;
		const float kHeight = 21;
		const float kGap = 7;

		private RectF32 mBounds;
		private bool mShowOk;
		private bool mShowCancel;
		private Dialog mParentDialog;

		public ButtonBase okButton { get; private set; }
		public ButtonBase cancelButton { get; private set; }
		
		public RectF32 bounds {
			get {
				return mBounds;
			}
			set {
				ButtonBase leftButton  = (Native.platform == Native.Platform.kWindows) ? cancelButton : okButton;
				ButtonBase rightButton = (Native.platform == Native.Platform.kWindows) ? okButton     : cancelButton;
				bool showLeft  = (Native.platform == Native.Platform.kWindows) ? mShowCancel : mShowOk;
				bool showRight = (Native.platform == Native.Platform.kWindows) ? mShowOk     : mShowCancel;

				mBounds = value;
				// Each button is capped at kWidth. For the 197-wide group that RecalculateBounds
				// makes for two buttons, min(95, 98.5 - 7) gives 91.5, so the right button starts
				// at left + 98.5.
				float width = System.Math.Min(kWidth, mBounds.width / 2 - kGap);
				if (showLeft && showRight) {
					leftButton.bounds  = new RectF32(mBounds.left, mBounds.top, width, mBounds.height);
					rightButton.bounds = new RectF32(mBounds.left + width + kGap, mBounds.top, width, mBounds.height);
				} else if(showLeft) {
					// When only one button is shown, it gets the group bounds inset by kGap. A
					// group 102 wide leaves 95.
					leftButton.bounds = mBounds.Inset(0, 0, kGap, 0);
				} else {
					rightButton.bounds = mBounds.Inset(0, 0, kGap, 0);
				}
			}
		}

		public bool showOk {
			get {
				return mShowOk;
			}
			set {
				// Setting the same value does nothing, which avoids needless re-layout.
				if (value != mShowOk) {
					mShowOk = value;

					if (mShowOk) {
						mParentDialog.okButton = okButton;
						okButton.visible = true;
					} else {
						mParentDialog.okButton = null;
						okButton.visible = false;
					}

					RecalculateBounds();
				}
			}
		}

		public bool showCancel {
			get {
				return mShowCancel;
			}
			set {
				if (value != mShowCancel) {
					mShowCancel = value;

					if (mShowCancel) {
						mParentDialog.cancelButton = cancelButton;
						cancelButton.visible = true;
					} else {
						mParentDialog.cancelButton = null;
						cancelButton.visible = false;
					}

					RecalculateBounds();
				}
			}
		}

		private void RecalculateBounds()
		{
			RectF32 localBounds = mParentDialog.bounds;
			localBounds = localBounds.Offset(-mParentDialog.bounds.topLeft);

			// The count is 1 whenever fewer than two buttons are shown.
			int buttonCount = (mShowOk && mShowCancel) ? 2 : 1;

			// rightEdge is the group's left x, clamped to at least kGap from the top-left. For a
			// 400x300 dialog with two buttons, x = max(7, 400 - 204) = 196 and y = max(7, 300 -
			// 28) = 272.
			float rightEdge = System.Math.Max(localBounds.left + kGap, localBounds.right - buttonCount * (kWidth + kGap));

			float bottomEdge = System.Math.Max(localBounds.top + kGap, localBounds.bottom - kHeight - kGap);

			bounds = new RectF32(rightEdge, bottomEdge,
								 buttonCount * kWidth + kGap, kHeight);
		}

		public OkCancel(Dialog dialog,
						bool showOk = true,
						bool showCancel = true, 
						StrIDS okLabel = StrIDS.IDS__Dialogs__OK,
						StrIDS cancelLabel = StrIDS.IDS__Dialogs__Cancel)
		{
			mShowOk = showOk;
			mShowCancel = showCancel;
			mParentDialog = dialog;

			{
				var button = new TextButton();
				button.text = LocStrings.Get(okLabel);
				okButton = button;
			}

			// Both buttons are always added as children. The flags only control visibility and
			// whether each button is registered with the dialog.
			dialog.AddChild(okButton);

			if (showOk) {
				dialog.okButton = okButton;
			}

			{
				var button = new TextButton();
				button.text = LocStrings.Get(cancelLabel);
				cancelButton = button;
			}

			dialog.AddChild(cancelButton);

			if (showCancel) {
				dialog.cancelButton = cancelButton;
			}

			RecalculateBounds();
			// Binding every edge to kFar keeps the button group at the bottom-right as the dialog
			// resizes.
			okButton.leftBinding   = okButton.topBinding    = okButton.rightBinding  = okButton.bottomBinding    = Widget.LayoutBindingEdge.kFar;
			cancelButton.leftBinding = cancelButton.topBinding = cancelButton.rightBinding = cancelButton.bottomBinding = Widget.LayoutBindingEdge.kFar;

			okButton.visible = showOk;
			cancelButton.visible = showCancel;
		}
	}
}

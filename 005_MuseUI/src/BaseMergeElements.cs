namespace MuseUI {
    using MuseCore.merge;
    using System.Collections.Generic;

    /// <summary>
    /// Adapts one merge operation for display; its caption, info and link text are read from the
    /// operation on first use and then cached in the string fields.
    /// </summary>
    public sealed class MergeChange : ChangeMergeInfoBase, IChangeMergeInfo, IBreakpointListInfo {
        private IIBEMergeOperation mOp;
        private string mCaption;
        private string mLinkText;
        private string mInfo;

        /// <summary>
        /// isError is stored through the private setter of hasError and never changes afterwards.
        /// </summary>
        public MergeChange(IIBEMergeOperation op, bool isError) {
            this.mOp = op;
            this.hasError = isError;
        }

        /// <summary>
        /// Type checks run in order and the first match wins: a text operation opens a modal diff
        /// of original against current content, and the using block disposes the dialog; link and
        /// text-link operations preview their URL. Any other operation type does nothing.
        /// </summary>
        protected override void DoHandleLinkClicked() {
            IBETextOperation textOp = this.mOp as IBETextOperation;
            if (textOp != null) {
                using (IBEMergeDiffDialog dialog = new IBEMergeDiffDialog()) {
                    dialog.ShowDiff(textOp.originalContent, textOp.currentContent);
                    dialog.RunModal();
                    return;
                }
            }
            IBELinkOperation linkOp = this.mOp as IBELinkOperation;
            if (linkOp != null) {
                AS.com.adobe.muse.pageitem.text.ICE.ICEUtils.previewLink(linkOp.linkUrl);
                return;
            }
            IBETextLinkOperation textLinkOp = this.mOp as IBETextLinkOperation;
            if (textLinkOp != null) {
                AS.com.adobe.muse.pageitem.text.ICE.ICEUtils.previewLink(textLinkOp.linkURL);
            }
        }

        /// <summary>
        /// Left empty, so a breakpoint width passed here has no effect on this change.
        /// </summary>
        protected override void DoSetBreakpoint(int breakpointWidth) {
        }

        public string description {
            get {
                // Caches the operation's label on first read; if the label is null, it is fetched
                // again on each read.
                return (this.mCaption ?? (this.mCaption = this.mOp.label));
            }
        }

        public bool hasError { get; private set; }

        public IEnumerable<IBreakpointMergeInfo> breakpoints {
            get {
                // Returns null rather than an empty sequence, so callers must check before
                // enumerating.
                return null;
            }
        }

        public int GetBreakpoint() {
            return 0;
        }

        public string info {
            get {
                return (this.mInfo ?? (this.mInfo = this.mOp.info));
            }
        }

        public string linkText {
            get {
                return (this.mLinkText ?? (this.mLinkText = this.mOp.linkText));
            }
        }
    }

    /// <summary>
    /// Adapts a merge error item for display and hands dismissal to the controller given at
    /// construction.
    /// </summary>
    public class MergeChangeError : MergeChangeErrorBase, IPageItemErrorInfo, IMergeItemInfo, IMergeChangeError, IFieldItemErrorInfo {
        private IBEMergeErrorItem mErrorItem;
        private string mCaption;
        private string mMessage;
        private IIBEMergeUIController mController;

        public MergeChangeError(IBEMergeErrorItem errorItem, IIBEMergeUIController controller) {
            this.mErrorItem = errorItem;
            this.mController = controller;
        }

        protected override void DoDismiss() {
            // Dismissal is passed to the controller with the wrapped item; this class records no
            // dismissed state itself.
            this.mController.Dismiss(this.mErrorItem);
        }

        public string caption {
            get {
                // The label is read through the item's IIBEBaseMergeObj interface and cached like
                // the other strings.
                return (this.mCaption ?? (this.mCaption = (mErrorItem as IIBEBaseMergeObj).label));
            }
        }

        public IEnumerable<IChangeMergeInfo> changes {
            get {
                return null;
            }
        }

        public string iconID {
            get {
                return "SP_Alert_Sm_N";
            }
        }

        public float iconSize {
            get {
                return 0x10;
            }
        }

        public string message {
            get {
                // Cached on first read; a null message is fetched again each time.
                return (this.mMessage ?? (this.mMessage = mErrorItem.message));
            }
        }
    }
}

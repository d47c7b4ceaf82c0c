/*
 * Event handlers for one site-map node, plus the idle-queue tasks and abstract layout base that
 * the node uses. Label hover handlers share the mouseOverLabels flag. The add and delete buttons
 * pass the Option/Alt modifier state on to CreateSiblingPage, CreateChildPage or DeletePage. A
 * child's size change re-lays out this node and then raises this node's own desiredSizeChanged.
 * SwitchPageTask and PageActionTask run deferred page work from an IdleTaskQueue, and
 * SwitchPageTask clears the node's mSuspendToolTips once the page switch is done.
 */
using AS.com.adobe.muse.framework;
using AS.com.adobe.muse.pageitem.page;
using AS.com.adobe.muse.site;
using Common;
using Common.Actionscript;
using Common.Geometry;
using Common.UI;
using MuseCore.Framework;
using MuseCore.Framework.Queue;
using MuseCore.Site;
using System;

namespace MuseUI.Canvas
{
    internal partial class SiteMapNode : DropTargetContainerView
    {
        /// <summary>
        /// The rename runs only when the page is not deleted and the text differs from the current
        /// title. If validation fails, the editor text is put back to the stored title and an alert
        /// is raised with the validation result, so rejected text never stays in the field.
        /// </summary>
        private void PageNameEditChanged(HotTextEdit sender, string text)
        {
            if (!mPagePageItem.deleted && text != mPagePageItem.title)
            {
                PageFacade.Validation validation;
                // The validation result is kept in a variable because the failure branch passes it
                // to the alert.
                if ((validation = PageFacade.ValidatePageName(text, mPagePageItem)) == PageFacade.Validation.kSuccess)
                {
                    // The using block closes the user action right after the single title
                    // assignment, so the rename is recorded under the rename-page command string.
                    using (MuseCore.Site.Site.Wrap((Obj)mPagePageItem.museSite).BeginUserAction(StrIDS.IDS__SitePlan__Commands__RenamePage, false))
                        mPagePageItem.title = text;
                }
                else
                {
                    mPageNameEdit.text = mPagePageItem.title;
                    PageFacade.InvalidatePageNameAlert(mPagePageItem, validation);
                }
            }
        }

        /// <summary>
        /// The name editor and the master label both set the same mouseOverLabels flag on move and
        /// clear it on exit, so the node sees both labels as one hover area.
        /// </summary>
        private bool PageNameEditMouseMoved(Widget sender, int x, int y)
        {
            mouseOverLabels = true;
            return false;
        }

        private bool PageNameEditMouseExit(Widget sender)
        {
            mouseOverLabels = false;
            return false;
        }

        private bool MasterLabelMouseMoved(Widget sender, int x, int y)
        {
            mouseOverLabels = true;
            return false;
        }

        private bool MasterLabelMouseExit(Widget sender)
        {
            mouseOverLabels = false;
            return false;
        }

        private void AddPageBeforeClicked(ButtonBase sender, ModKey.Keys modKeys)
        {
            // The second argument is true for "before" and false in AddPageAfterClicked; the first
            // argument is whether Option/Alt was held.
            CreateSiblingPage(modKeys.HasFlag(ModKey.Keys.OPTION_ALT), true);
        }

        private void AddPageAfterClicked(ButtonBase sender, ModKey.Keys modKeys)
        {
            CreateSiblingPage(modKeys.HasFlag(ModKey.Keys.OPTION_ALT), false);
        }

        private void AddChildPageClicked(ButtonBase sender, ModKey.Keys modKeys)
        {
            CreateChildPage(modKeys.HasFlag(ModKey.Keys.OPTION_ALT));
        }

        private void DeletePageClicked(ButtonBase sender, ModKey.Keys modKeys)
        {
            DeletePage(modKeys.HasFlag(ModKey.Keys.OPTION_ALT));
        }

        private void DiscloseHierarchyClicked(ButtonBase sender)
        {
            // A marked disclosure button means expanded, so collapsed is set to the opposite of
            // the button's marked state.
            collapsed = !sender.marked;
        }

        private void ChildDesiredSizeChanged(SiteMapNode n, float w, float h)
        {
            // Children are laid out again before this node reports its own size, so the width and
            // height sent up reflect the new child size; this way one change passes up through
            // every ancestor node.
            LayoutChildren();
            desiredSizeChanged(this, desiredWidth, desiredHeight);
        }

        private bool NodeMouseExit(Widget sender, int x, int y)
        {
            // When the pointer leaves the node, its hover buttons are hidden.
            showButtons = false;
            return false;
        }

        /// <summary>Switches to the specified page after idle time has passed.</summary>
        private class SwitchPageTask : IdleTaskQueue.ITask
        {
            private SiteMapNode mNode;

            public SwitchPageTask(SiteMapNode node)
            {
                mNode = node;
            }

            public int priority
            {
                get
                {
                    // Both task types use the same fixed priority of 100.
                    return 100;
                }
            }

            public void Release()
            {
            }

            public void Start(Action completeCallback)
            {
                // The page is made active before completeCallback runs, and the tooltip suspension
                // is released only after that.
                AS.com.adobe.muse.framework.ActiveContext.activePage = mNode.mPagePageItem;
                completeCallback();
                if ((object)mNode.mSuspendToolTips != null)
                {
                    mNode.mSuspendToolTips.Dispose();
                    // The field is set to null after Dispose, so a later task or path that checks
                    // it does not dispose the same object twice.
                    mNode.mSuspendToolTips = null;
                }
            }

            public void Cancel()
            {
            }

            public bool Equals(IdleTaskQueue.ITask other)
            {
                // Two switch tasks are equal when they target the same node, even if they are
                // different task instances.
                if (other is SiteMapNode.SwitchPageTask)
                    return mNode.Equals(((SiteMapNode.SwitchPageTask)other).mNode);
                else
                    return false;
            }

            public override string ToString()
            {
                return string.Format("SwitchPageTask for {0}", (object)mNode);
            }
        }

        private class PageActionTask : IdleTaskQueue.ITask
        {
            /// <summary>
            /// The page is held as dynamic, so its Equals call is bound at run time against the
            /// page's actual type.
            /// </summary>
            private dynamic mPage;
            private Action<object> mPageAction;

            public PageActionTask(object page, Action<object> pageAction)
            {
                mPage = page;
                mPageAction = pageAction;
            }

            public int priority
            {
                get
                {
                    return 100;
                }
            }

            public void Release()
            {
            }

            public void Start(Action completeCallback)
            {
                mPageAction(mPage);
                completeCallback();
            }

            public void Cancel()
            {
            }

            public bool Equals(IdleTaskQueue.ITask other)
            {
                if (other is SiteMapNode.PageActionTask)
                    return mPageAction == ((SiteMapNode.PageActionTask)other).mPageAction && mPage.Equals(((SiteMapNode.PageActionTask)other).mPage);
                else
                    return false;
            }

            public override string ToString()
            {
                // The text shows the delegate, not the page it acts on.
                return string.Format("PageActionTask for {0}", (object)mPageAction);
            }
        }

        private abstract partial class WidgetLayout
        {
            /// <summary>
            /// Shared sizing constants for subclasses, with separate size multipliers and aspect
            /// ratios for the default, phone and tablet cases: 16 and 0.75, 7.2 and 1.5, 11.2 and
            /// 1.25.
            /// </summary>
            protected const float kSizeMultiplier = 16f;
            protected const float kPhoneSizeMultiplier = 7.2f;
            protected const float kTabletSizeMultiplier = 11.2f;
            protected const float kAspectRatio = 0.75f;
            protected const float kPhoneAspectRatio = 1.5f;
            protected const float kTabletAspectRatio = 1.25f;
            protected const float kHighlightMargin = 2f;
            protected const float kHGap = 3f;
            protected const float kVGap = 1f;
            protected const float kButtonWidth = 13f;
            protected const float kButtonHeight = 13f;
            protected const float kLabelPadding = 3f;
            protected const float kLabelWidth = 150f;
            protected const float kLabelFontFudgeFactor = 1.25f;
            private RectF32 mBounds;

            /// <summary>
            /// Subclasses compute the node's desired size and every sub-region; the node lays out
            /// its thumbnail, labels and buttons from these rectangles.
            /// </summary>
            public abstract float desiredWidth { get; }

            public abstract float desiredHeight { get; }

            public abstract RectF32 buttonExclusionRegion { get; }

            public abstract RectF32 thumbnailRegion { get; }

            public abstract RectF32 labelRegion { get; }

            public abstract RectF32 nameBounds { get; }

            public abstract RectF32 masterLabelBounds { get; }

            public abstract RectF32 addBeforeButtonBounds { get; }

            public abstract RectF32 addAfterButtonBounds { get; }

            public abstract RectF32 addChildButtonBounds { get; }

            public abstract RectF32 deleteButtonBounds { get; }

            public abstract RectF32 discloseHierarchyButtonBounds { get; }
        }
    }
}

/*
 * Declares nested enums and callback delegate types for the partial SiteMapNode view: collection
 * operations, listened events, export and navigation choices, page drag gestures and watched page
 * properties.
 */
using System;
using System.ComponentModel;
using MuseCore.Site;
using MuseCore;
using Common.UI;

namespace MuseUI.Canvas
{
  internal partial class SiteMapNode : Common.UI.DropTargetContainerView
  {
    /// <summary>
    /// The event arrives as an untyped object, so each receiver casts it itself.
    /// </summary>
    private delegate void ChildPageNodesCollectionChangedCallbackDelegate(object collectionChangedEvent);



    protected enum CollectionOp : int
    {
      @add,
      move,
      refresh,
      @remove,
      replace,
      reset,
      update,
    }

    protected enum EventListener : int
    {
      propertyChange,
      collectionChange,
      afterUndoComplete,
      afterRedoComplete,
      afterEndUserAction,
      /// <summary>
      /// Description attaches a separate text name, readable through reflection.
      /// </summary>
      [Description("PageItem.PageThumbnailStale")]
      pageItemPageThumbnailStale,
      [Description("DataBaseEvent::ALL_PENDING_PROCESSES_COMPLETE")]
      dataBaseAllPendingProcessesComplete,
    }

    protected enum ExportPolicy : int
    {
      always,
      never,
      bc_only,
    }

    /// <summary>
    /// Combined gestures add one action bit (move 1, copy 2) to one placement bit (before 8, after
    /// 16, child 32); kMoveBefore is 1 + 8 = 9.
    /// </summary>
    [Flags]
    private enum PageGesture : int
    {
      kNone = 0,
      kMove = 1,
      kCopy = 2,
      kApply = 4,
      kBefore = 8,
      kAfter = 16,
      kChild = 32,
      kMoveBefore = 9,
      kCopyBefore = 10,
      kMoveAfter = 17,
      kCopyAfter = 18,
      kMoveToChild = 33,
      kCopyToChild = 34,
      /// <summary>
      /// Shares value 4 with kApply, so the two names compare equal.
      /// </summary>
      kChangeMaster = 4,
    }

    public enum PageASTypes : int
    {
      PagePageItem,
      SiteNode,
    }

    protected enum PageNavigationType : int
    {
      excludePageTree,
      includeWithHyperlink,
      includeWithoutHyperlink,
    }

    private delegate void PageNodePropertyChangedCallbackDelegate(object propertyChangedEvent);

    private delegate void PagePropertyChangedCallbackDelegate(object propertyChangedEvent);

    private delegate void PageThumbnailChangedCallbackDelegate(object thumbnailChangedEvent);

    protected enum WatchedProperty : int
    {
      thumbnailBytes,
      collapsed,
      masterPage,
      title,
      deleted,
    }



  }
}

/*
 * Describes one idle-queue job per site map node. Start stores the completion callback and calls
 * GetThumbnailBitmap, Cancel only sets a flag, and Release disposes any stored update callback.
 * Equals, IsForNode and IsForSite let callers match tasks by node or site.
 */
using Common.Actionscript;
using MuseCore;
using MuseCore.Framework.Queue;
using MuseCore.Site;
using System;
using System.Security.Cryptography;

namespace MuseUI.Canvas
{
	internal partial class SiteMapNode
	{
		private partial class ThumbnailQueueTask : IdleTaskQueue.ITask
		{
			// IdleTaskQueue.ITask properties
			public int priority { get { return 550; } }

			public ThumbnailQueueTask(SiteMapNode node)
			{
				mNode = node;
				mTaskName = mNode.mPagePageItem.title;
			}

			public bool IsForNode(SiteMapNode node)
			{
				return this.mNode == node;
			}

			public void Release()
			{
				if (mThumbnailUpdatedCallback != null)
				{
					mThumbnailUpdatedCallback.Dispose();
					// Clearing the field makes a repeated Release call do nothing.
					mThumbnailUpdatedCallback = null;
				}
			}

			// IdleTask methods
			public void Start(Action completeCallback)
			{
				mComplete = completeCallback;
				GetThumbnailBitmap();
			}

			public void Cancel()
			{
				mCancelled = true;
			}

			public bool Equals(IdleTaskQueue.ITask other)
			{
				return (other is ThumbnailQueueTask) && this.mNode.Equals(((ThumbnailQueueTask)other).mNode);
			}

			public override string ToString()
			{
				return string.Format("ThumbnailQueueTask for {0}", mTaskName);
			}

			public bool IsForSite(Site site)
			{
				Obj thisSite = this.mNode.mPagePageItem.museSite;
				// Returns false when the node's page item has no site.
				return (thisSite != null) && thisSite.Equals(site.asSite);
			}
		}
	}
}

/*
 * Declares a merge file that adds to the base merge flags a persisted object, responsive
 * breakpoints, and a mutable item collection with bulk removal by predicate. It also carries a
 * deleted-item count and an error-refresh call.
 */
using System;
using System.Collections.Generic;
using AS.com.adobe.muse.pageitem.responsive;
using AS.com.adobe.muse.framework.objectModel;

namespace MuseCore.merge
{
	public interface IIBEMergeFile : IIBEBaseMergeObj
	{
		void SetProperties();

		IPersist persist { get; }
		IList<ResponsiveBreakpoint> breakpoints { get; }
		int deletedItemsCount { get; set; }
		IEnumerable<IIBEMergeItem> items { get; }
		void AddItem(IIBEMergeItem item);
		void RemoveItem(IIBEMergeItem item);
		void RemoveAllItems(Func<IIBEMergeItem, bool> match);
		void UpdateHasErrors();
	}
}

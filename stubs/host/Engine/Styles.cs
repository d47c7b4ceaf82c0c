/*
 * Part of the stand-in for the absent script engine: the site's text link styles. A style keeps text
 * attributes (color, fontWeight, fontStyle, textDecoration) per link state (link, linkHover, linkActive,
 * linkVisited); the site starts with a default style that can be neither renamed nor deleted. Adding,
 * removing and changing styles are recorded by the site's undo manager. Plain C# classes doing the real
 * work on their input.
 */
using System;
using System.Linq;

namespace MuseHost.Engine
{
	[ScriptClass("com.adobe.muse.site.styles::TextLinkStyle")]
	public class TextLinkStyle : ModelObject
	{
		internal bool isDefault;
		public string name { get; set; }
		public string uid { get; internal set; }

		internal static TextLinkStyle NewFor(MuseSite site, string name)
		{
			var style = new TextLinkStyle { site = site, name = name, uid = "u" + (++site.nextUID) };
			site.persistContext.Add(style);
			return style;
		}

		// A state's attribute is a property "state.attribute"; undefined takes it away.
		public object getTextAttr(string attr, object styleSheet = null, string state = "link")
		{
			object value;
			return dynamicProperties.TryGetValue(state + "." + attr, out value) && !(value is Undefined) ? value : null;
		}

		public void setLocalProperty(string attrName, object value, string state = "link") { Runtime.SetProperty(this, state + "." + attrName, value ?? Undefined.Value); }

		public bool canDelete() { return !isDefault; }
		public bool canRename() { return !isDefault; }

		public TextLinkStyle clone()
		{
			var copy = NewFor(site, name);
			foreach (var p in dynamicProperties) copy.dynamicProperties[p.Key] = p.Value;
			return copy;
		}

		public static TextLinkStyle findLinkStyleByName(MuseSite site, string name)
		{
			return site.textLinkStyleList.source.items.Cast<TextLinkStyle>().FirstOrDefault(s => s.name == name);
		}
	}

	// The site's style list: what is added or removed inside a user action is put back by its rollback.
	public class StyleList : ArrayCollection
	{
		internal MuseSite site;
		public override void addItemAt(object item, int index)
		{
			base.addItemAt(item, index);
			site.undoMgr.RecordUndo(() => source.items.Remove(item));
		}
		internal void Remove(object item)
		{
			var index = source.indexOf(item);
			if (index < 0) return;
			removeItemAt(index);
			site.undoMgr.RecordUndo(() => source.items.Insert(index, item));
		}
	}

	[ScriptClass("com.adobe.muse.site.styles::LinkStyleUtils")]
	public class LinkStyleUtils : ASObject
	{
		public static TextLinkStyle defaultLinkStyle(MuseSite site) { return site.textLinkStyleList.source.items.Cast<TextLinkStyle>().First(s => s.isDefault); }
	}

	[ScriptClass("com.adobe.muse.site.styles::StyleUtils")]
	public partial class StyleUtils : ASObject
	{
		// Each style named by a key of replacements is deleted; what used it would use its replacement (text is not modelled).
		public static void replaceAndDeleteStyles(MuseSite site, ASObject replacements)
		{
			foreach (var uid in replacements.EnumerableNames())
			{
				var style = site.textLinkStyleList.source.items.Cast<TextLinkStyle>().FirstOrDefault(s => s.uid == uid);
				if (style != null && !style.isDefault) site.textLinkStyleList.Remove(style);
			}
		}
	}

	public partial class MuseSite
	{
		StyleList mTextLinkStyles;
		public StyleList textLinkStyleList
		{
			get
			{
				if (mTextLinkStyles != null) return mTextLinkStyles;
				mTextLinkStyles = new StyleList { site = this };
				var standard = TextLinkStyle.NewFor(this, "Styles::default_links");
				standard.isDefault = true;
				standard.dynamicProperties["link.color"] = 0x0000FF;
				standard.dynamicProperties["link.textDecoration"] = "underline";
				mTextLinkStyles.source.items.Add(standard);
				return mTextLinkStyles;
			}
		}
	}

	public partial class UndoManager
	{
		// An undo step that is not a property change.
		internal void RecordUndo(Action undo)
		{
			if (mOpen.Count > 0 && !inUndoRedo) mOpen[mOpen.Count - 1].changes.Add(Tuple.Create((ASObject)null, (string)null, (object)undo));
		}
	}
}

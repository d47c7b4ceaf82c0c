/*
 * Nested types for the site properties dialog: numbered action codes, panel identifiers, and a
 * private interface exposing a dynamically typed style.
 */
using System.Xml.XPath;

namespace MuseUI
{
	public partial class SitePropertiesDialog : ResponsivePropertiesDialog
	{
		#region Enumerations

		public enum ACTION
		{
			siteprop_new_hyperlinkstyle = 0,
			siteprop_delete_hyperlinkstyle = 1,
			siteprop_chooseFavIcon = 2,
			siteprop_resetFavIcon = 3
		}

		private interface IHasStyle
		{
			dynamic style
			{
				get;
			}
		}

		public enum PANEL
		{
			/// <summary>
			/// Content and Advanced take the implicit values 1 and 2.
			/// </summary>
			Layout = 0,
			Content,
			Advanced
		}

		#endregion
	}
}

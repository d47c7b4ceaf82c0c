/*
 * Builds a page preview view that draws through a nested Visual drawbot: Create makes the view and
 * sets Visual as its drawbot type, and Visual fills the widget's aperture, inset by -2, in opaque
 * red.
 */
using Common.UI;
using Common.Actionscript;
using Common.Drawbot;
using Common;
using Common.Geometry;

namespace MuseUI {
	public class SitePagePreview : DropTargetContainerView {
		/// <summary>
		/// Neither argument is stored or used here.
		/// </summary>
		private SitePagePreview( Obj pageItemOrNode, Widget parentMap ) {
		}

		public static SitePagePreview Create( Obj pageItemOrNode, Widget parent ) {
			var res = new SitePagePreview( pageItemOrNode, parent );
			res.drawbotType = typeof( Visual );

			return res;
		}

		class Visual : Drawbot {
			public Visual() : base() { }

			public override bool Draw( RectF32 bounds, UIMatrixF32 localToGlobalMatrix ) {
				var ap = drawingWidget.aperture;

				// An empty aperture draws nothing, yet Draw still returns true.
				if( !ap.IsEmpty() ) {
					using( var rect = new Common.Drawbot.Rectangle( ap.Inset( -2 ), 0 ) ) {
						rect.fill = new Common.Drawbot.Fill( new ColorRGBA( 1, 0, 0, 1 ));
						rect.Draw( this.drawbot );
					}
				}
				return true;
			}
		}
	}
}

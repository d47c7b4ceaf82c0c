using MuseCore;
using MuseCore.Swf;
using MuseCore.Visitor;
using MuseCore.SWCTags;
using MuseCore.Panel;
using MuseCore.Commands;
using MuseCore.Utils;
using MuseCore.Utils.Text;
using MuseCore.Utils.ECMA;
using MuseTelemetry;
using Common.Drawing;
using Common.Actionscript;
using Common.Graphics;
using Common.Graphics.Renderers;
using Common.Logging;
using Common.Core.Services;
using Common.UI;
using Common.UI.Layout;
using Common.Resources;
using Common.MContainerMenu;
using Common.Commands;
using Common.Utils.ECMA;
using Common.Global;
using Common.Structs;
using DocUX.Global;
using BCAPI;
using DocUX.Proj.Data;
using DocUX.Proj.Data.InfoItems;
using DocUX.Proj.Data.InfoItems.Program;
using DocUX.Proj.Data.InfoItems.Components;
using DocUX.View.Core_UI.MovieView;
using DocUX.SWFLib;

using AS3 = MuseCore.Flascc;

namespace MuseUI.Canvas
{
    partial class SiteMapNode : DropTargetContainerView
    {
        private void UpdateMasterPage(dynamic propertyChangedEvent)
        {
            if (propertyChangedEvent != null) 
            {
                dynamic oldValue = propertyChangedEvent.oldValue;
                if (mMasterPagePropertyChangedCallback != null)
                {
                    if (oldValue != null)
                    {
                        oldValue.removeEventListener(EventListener.propertyChange, mMasterPagePropertyChangedCallback);
                    }
                    mMasterPagePropertyChangedCallback.Dispose();
                    mMasterPagePropertyChangedCallback = null;
                }
            }
            if (mPagePageItem != null && mPagePageItem.masterPage != null && !mPagePageItem.deleted
                && !mPagePageItem.masterPage.deleted && mMasterPagePropertyChangedCallback == null)
            {
                mMasterPagePropertyChangedCallback = new Callback(new PagePropertyChangedCallbackDelegate(MasterPagePropertyChanged));
                mPagePageItem.masterPage.addEventListener(EventListener.propertyChange, mMasterPagePropertyChangedCallback);
            }
        }
    }
}

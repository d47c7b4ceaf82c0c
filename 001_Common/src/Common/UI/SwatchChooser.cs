/*
 * Declares combinable drop action flags and a callback interface, keyed by cell name, for
 * reporting swatch changes, reading the selection's color or swatch UID, and committing a color or
 * swatch.
 */
using System;

using Common.Actionscript;
using Common.Drawbot;

namespace Common.UI
{
    /// <summary>
    /// These are bit flags, so kCopy | kMove combine to 0x5, and kNone (0) sets no bits.
    /// </summary>
    [Flags]
    public enum DropAction
    {
        kNone = 0x0,
        kCopy = 0x1,
        kMove = 0x4,
        kLink = 0x8
    }

    // The callback interface for UI to perform swatch management.
    public interface ISwatchChooserCallbacks
    {
        void SwatchPropertyChanged(string cellName);

        void UpdatePopupSwatchColor(string cellName, ColorRGBA rgbColor);
        void UpdateColorToolTip(string cellName, ColorRGBA rgbColor);
        bool IsColorEditable(string cellName);

        ColorRGBA GetRGBColorFromSelection(string cellName);
        string GetSwatchUIDFromSelection(string cellName);

        void CommitColor(string cellName, Obj site, ColorRGBA color);
        void CommitSwatch(string cellName, Obj site, string swatchUID);
    }
}

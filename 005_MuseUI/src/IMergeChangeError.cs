/*
 * Merge change error with message, icon ID and size, plus a Dismiss action and its event.
 */
namespace MuseUI
{
    public interface IMergeChangeError
    {
        string message { get; }
        string iconID { get; }
        float iconSize { get; }
        void Dismiss();
        event IBEMergeDialog.ErrorDismissedHandler dismissed;
    }
}

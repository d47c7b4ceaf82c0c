/*
 * Declares enumerations for text alignment and text truncation modes.
 */
namespace Common.Drawbot
{
  public enum TextAlignment
  {
    kLeft,
    kCenter,
    kRight
  };

  public enum TextTruncation
  {
    kNone,
    kEnd,
    kEndEllipsis,
    kPathEllipsis
  };
}

namespace MuseUI
{
	// The on value of a page layout setting held as an int (fluid width, centred padding).
	public static class PagePropertyState
	{
		public const int ON = 1;
	}
}

/*
 * Declares enumerations for pixel memory layouts, line cap and join styles, and path fill rules.
 */
namespace Common.Drawbot
{
	public enum PixelLayout
	{
		/// <summary>
		/// kNONE is -1, so the first real layout, k24RGB, takes the value 0.
		/// </summary>
		kNONE = -1,
		k24RGB,
		k24BGR,
		k32RGB,
		k32BGR,
		k32ARGB_Straight,
		k32ARGB_Premul,
		k32BGRA_Straight,
		k32BGRA_Premul
	};


	public enum LineCapType
	{
		kFlat,
		kRound,
		kSquare
	};


	public enum LineJoinType
	{
		kMiter,
		kBevel,
		kRound
	};
	

	public enum PathFillType
	{
		kEvenOdd,
		kWinding
	};
}

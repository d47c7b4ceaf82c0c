/*
 * Declares the label and the merge, error and dialog-visibility flags shared by merge objects.
 */
namespace MuseCore.merge
{
	public interface IIBEBaseMergeObj
	{
		string label { get; }
		bool canMerge { get; }
		bool hasErrors { get; }
		bool showInDialog { get; }
	}
}

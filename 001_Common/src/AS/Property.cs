/*
 * Declares a single-member enum whose only value, instance, is zero.
 */
namespace AS
{
	public enum Property
	{
		instance = 0
	}
}

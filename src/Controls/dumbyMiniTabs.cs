/*
 * Declares an empty public class with a parameterless constructor and no other members.
 */
namespace Valsara.Advantage.Controls
{
	public class dumbyMiniTabs
	{
		public dumbyMiniTabs()
		{
		}
	}
}

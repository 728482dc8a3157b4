/*
 * Maps a bool to a three-state enum; Convert never returns NotDefined.
 */
namespace SolvoFen
{
	public class YesNo
	{
		public enum Values 
		{
			NotDefined = 0,
			Yes = 1,
			No = 2
		}

		public static Values Convert(bool val) 
		{
			if (val) 
			{ 
				return Values.Yes; 
			}
			return Values.No;
		}
	}
}

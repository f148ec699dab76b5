/*
 * Holds a single flag, UseIOSReview, which the constructor sets to false.
 */
namespace ZendaTra
{
	public class RateBoxSettings
	{
		public RateBoxSettings()
		{
			UseIOSReview = false;
		}

		public bool UseIOSReview { get; set; }
	}
}

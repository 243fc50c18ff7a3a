namespace Dalsavex.WelmeTix.Diagramming.Utilities
{
	/// <summary>
	/// Summary description for DateInterval.
	/// </summary>
	public enum DateInterval
	{
		/// <summary>
		/// A separate type from the Control DateInterval, so converting between them needs an
		/// explicit cast.
		/// </summary>
		Year = 0,
		Month = 1,
		Weekday = 2,
		Day = 3,
		Hour = 4,
		Minute = 5,
		Second = 6
	}
} //Namespace Dalsavex.WelmeTix.Diagramming.Utilities

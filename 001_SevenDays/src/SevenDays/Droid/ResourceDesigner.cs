/*
 * Declares Style with missing-XML-comment warnings suppressed; its static constructor refreshes
 * Android resource ids when the type is first used.
 */
#pragma warning disable 1591

namespace SevenDays.Droid
{
	public partial class Resource
	{
		public partial class Style
		{

			static Style()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}

			/// <summary>
			/// The private constructor blocks creating instances from outside the class.
			/// </summary>
			private Style()
			{
			}
		}
	}
}
#pragma warning restore 1591

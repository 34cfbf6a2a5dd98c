/*
 * Holds one method that calls XCT.Init when invoked.
 */
using System.Runtime.CompilerServices;
using Xamarin.CommunityToolkit.Helpers;

namespace Xamarin.CommunityToolkit.Initializer
{
	[CompilerGenerated]
	sealed class XCTInitCaller {
		public void CallInit() {
			XCT.Init ();
		}
	}
}

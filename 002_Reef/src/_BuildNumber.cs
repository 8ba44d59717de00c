/*
 * Build revision held as a compile-time string constant, internal to the assembly.
 */
namespace Reef
{
	internal static class _BuildNumber
	{
		internal const string REVISION_NUMBER = "48";
	}
}

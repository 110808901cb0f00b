/*
 * Holds the Fody and Realm version strings as constants, excluded from code coverage.
 */
using System.Diagnostics.CodeAnalysis;

namespace BRADAVEL.App_Fody
{
	[ExcludeFromCodeCoverage]
	internal class ProcessedByFody
	{
		internal const string FodyVersion = "6.1.0.0";
	
		internal const string Realm = "4.3.0.0";
	}
}

/*
 * Holds two internal constant strings, labelled Fody and Realm, each a four-part version number,
 * and nothing else.
 */
using System.CodeDom.Compiler;

namespace BRADAVEL.App.Android_Fody
{
	internal class ProcessedByFody
	{
		internal const string FodyVersion = "6.1.0.0";
		internal const string Realm = "4.3.0.0";
	}
}

/*
 * Realm record that pairs a code with a Realm-managed list of option strings.
 */
using Realms;
using System.Collections.Generic;

namespace BRADAVEL.App.Model
{
    public class VaccineTracer:RealmObject
    {
		public string Code { get; set; }
		public IList<string> Options { get; }
	
    }
}

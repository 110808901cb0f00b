/*
 * Realm record that ties a country id to a Realm-managed vaccine list.
 */
using Realms;
using System.Collections.Generic;

namespace BRADAVEL.App.Model
{
    public class VaccinationSchedule : RealmObject
    {

		public string CountryId { get; set; }

		/// <summary>
		/// Getter-only because Realm supplies the list, so callers add items to it rather than
		/// assigning a new list.
		/// </summary>
		public IList<V3PVaccine> Vaccines { get; }
    }
}

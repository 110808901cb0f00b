/*
 * Resolves a country's id from its display name.
 */
using System.Linq;
using BRADAVEL.App.Model;

namespace BRADAVEL.App.Data
{
    public class CountriesRepository : Repository<Country>,  ICountriesRepository
    {
        public CountriesRepository(IUnitOfWork uow) : base(uow) { }

        /// <summary>
        /// The match is exact and case-sensitive, and SingleOrDefault throws if two stored
        /// countries share the same name.
        /// </summary>
        public string GetIdByName(string countryName)
        {
            return Get().SingleOrDefault(c => c.Name == countryName).CountryId;
        }
    }
}

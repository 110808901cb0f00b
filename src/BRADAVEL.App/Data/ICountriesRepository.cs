/*
 * Country repository that can also map a country name to its id string.
 */
using BRADAVEL.App.Model;

namespace BRADAVEL.App.Data
{
    public interface ICountriesRepository : IRepository<Country>
    {
        string GetIdByName(string countryName);
    }
}

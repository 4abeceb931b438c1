using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using velbeVo.Dal.Models;

namespace velbeVo.Dal.Services
{
    /// <summary>
    /// Caches countries in a static bag shared by all callers.
    /// </summary>
    public class CountryService : VelbeVoServiceBase
    {
        private static readonly Object Obj = new Object();
        private static ConcurrentBag<Country> _countries = new ConcurrentBag<Country>();

        static void PopulateCountries()
        {
            if (_countries.Count == 0)
            {
                lock (Obj)
                {
                    using (velbeVoEntities db = new velbeVoLazyDisabledEntities())
                    {
                        _countries = new ConcurrentBag<Country>(db.Countries.ToList());
                    }
                }
            }
        }

        /// <summary>
        /// Case-insensitive match on the name; blank names return null before any load.
        /// </summary>
        public static int? GetCountryId(string countryName)
        {
            if (string.IsNullOrWhiteSpace(countryName))
                return null;

            PopulateCountries();
            return _countries.FirstOrDefault(x => string.Equals(x.coName, countryName.Trim(), StringComparison.OrdinalIgnoreCase))?.coCode;
        }

        public static string GetCountryName(Int32? countryId)
        {
            PopulateCountries();
            return _countries.Where(x => x.coCode == countryId).Select(x => x.coName).FirstOrDefault();
        }

        /// <summary>
        /// The name for a country code sent as text (as the property data carries it); text that is
        /// not a code returns null.
        /// </summary>
        public static string GetCountry(string countryCode)
        {
            return int.TryParse(countryCode, out var code) ? GetCountryName(code) : null;
        }

        /// <summary>
        /// Countries whose name contains the text; a blank text lists them all.
        /// </summary>
        public static List<Country> FindCountries(string country)
        {
            PopulateCountries();
            return _countries.Where(x => string.IsNullOrWhiteSpace(country) || (x.coName ?? "").IndexOf(country, StringComparison.OrdinalIgnoreCase) >= 0)
                .OrderBy(x => x.coName).ToList();
        }

        /// <summary>
        /// The new country is live and becomes visible to lookups without a reload (the cache is
        /// filled first, so that it never holds the new row alone).
        /// </summary>
        public static Country AddCountry(string countryName)
        {
            PopulateCountries();
            using (velbeVoEntities velbeVoEntities = new velbeVoLazyDisabledEntities())
            {
                var newCountry = new Country
                {
                    coName = countryName,
                    coStatus = "L"
                };
                velbeVoEntities.Countries.Add(newCountry);
                velbeVoEntities.SaveChanges();
                _countries.Add(newCountry);
                return newCountry;
            }
        }
    }
}

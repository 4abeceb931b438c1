/*
 * Caches all city rows in a static bag and resolves city names to records and codes, and codes
 * back to names. The table is loaded only while the bag is empty. AddCity saves a new city with
 * its country code and then appends it to the bag.
 */
using System;
using System.Linq;
using System.Collections.Concurrent;
using velbeVo.Dal.Models;

namespace velbeVo.Dal.Services
{
    public class CityService : VelbeVoServiceBase
    {
        private static readonly Object Obj = new Object();
        private static ConcurrentBag<City> _cities = new ConcurrentBag<City>();

        /// <summary>
        /// Matching lowers both sides, so "paris" finds a row stored as "Paris". Blank input
        /// returns null before the cache is loaded.
        /// </summary>
        public static velbeVo.Dal.Models.City GetCityRecord(string cityName)
        {
            if(string.IsNullOrWhiteSpace(cityName))
                return null;

            PopulateCities();
            return _cities.FirstOrDefault(x => x.ciDescription.ToLower() == cityName.ToLower());
        }

        static void PopulateCities()
        {
            if (_cities.Count == 0)
            {
                lock (Obj)
                {
                    using (velbeVoEntities db = new velbeVoLazyDisabledEntities())
                    {
                        _cities = new ConcurrentBag<City>(db.Cities.ToList());
                    }
                }
            }
        }

        public static int? GetCityId(string cityName)
        {
            // GetCityRecord populates again, but by then the bag is non-empty, so the second call
            // runs no query.
            PopulateCities();
            // Null when the name is blank or no city matches.
            return GetCityRecord(cityName)?.ciCode;
        }

        public static string GetCityName(Int32? cityId)
        {
            PopulateCities();
            // An unknown or null id yields null.
            return _cities.Where(x => x.ciCode == cityId).Select(x=>x.ciDescription).FirstOrDefault();
        }

        public static velbeVo.Dal.Models.City AddCity(int? enEdCountryCode, string enEdCityName)
        {
            PopulateCities();
            using (velbeVoEntities velbeVoEntities = new velbeVoLazyDisabledEntities())
            {
                var newCity = new City()
                {
                    ciDescription = enEdCityName,
                    ciStatus = "L",
                    ciCountryCode = enEdCountryCode
            };
                velbeVoEntities.Cities.Add(newCity);
                velbeVoEntities.SaveChanges();

                _cities.Add(newCity);

                return newCity;
            }
        }
    }
}

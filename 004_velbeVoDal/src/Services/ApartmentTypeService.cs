/*
 * Caches every apartment type row in a static bag shared by all callers and translates between
 * numeric codes and descriptions. Each public method first calls PopulateApartmentTypes, which
 * loads the table only while the bag is empty; after that, lookups run in memory. AddApartmentType
 * saves a new row and then appends it to the bag, so later lookups see it without a reload.
 */
using System;
using System.Linq;
using System.Collections.Concurrent;
using velbeVo.Common;
using velbeVo.Dal.Models;

namespace velbeVo.Dal.Services
{
    public class ApartmentTypeService: VelbeVoServiceBase
    {
        private static readonly Object Obj = new Object();
        private static ConcurrentBag<ApartmentType> _apartmentTypes = new ConcurrentBag<ApartmentType>();

        /// <summary>
        /// The table is read through a context with lazy loading disabled, and a fresh bag built
        /// from the result replaces the old one.
        /// </summary>
        static void PopulateApartmentTypes()
        {
            if (_apartmentTypes.Count==0)
            {
                lock (Obj)
                {
                    using (velbeVoEntities db = new velbeVoLazyDisabledEntities())
                    {
                        _apartmentTypes = new ConcurrentBag<ApartmentType>(db.ApartmentTypes.ToList());
                    }
                }
            }
        }

        public static string GetApartmentType(Int32? apartmentTypeId)
        {
            PopulateApartmentTypes();
            // An unknown or null id yields null.
            return _apartmentTypes.Where(x => x.atCode == apartmentTypeId).Select(x=>x.atDescription).FirstOrDefault();
        }

        public static int? GetApartmentTypeCode(string apartmentType)
        {
            PopulateApartmentTypes();
            // Returns null when no description matches exactly, because the projection is to a
            // nullable code.
            return _apartmentTypes.Where(x => x.atDescription == apartmentType).Select(x => x.atCode).FirstOrDefault();
        }

        public static velbeVo.Dal.Models.ApartmentType AddApartmentType(string enEDApartmentType)
        {
            PopulateApartmentTypes();
            using (velbeVoEntities velbeVoEntities = new velbeVoLazyDisabledEntities())
            {
                var newApartmentType = new ApartmentType()
                {
                    atDescription = enEDApartmentType,
                    atStatus = "L"
                };
                velbeVoEntities.ApartmentTypes.Add(newApartmentType);
                velbeVoEntities.SaveChanges();

                // The append comes after SaveChanges, so a failed save leaves the cache unchanged.
                _apartmentTypes.Add(newApartmentType);

                return newApartmentType;
            }
        }
    }
}

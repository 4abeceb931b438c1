/*
 * Keeps two static caches, budget categories and currencies, guarded by one shared lock object,
 * and maps between their codes and names. Budget category lookups and currency-id lookups load
 * their table only while that cache is empty, then answer from memory. GetCurrencyName works
 * differently: it rebuilds the currency cache from the database on every call, so it sees rows
 * added elsewhere at the cost of one query per lookup. The Add methods save a new row first and
 * then append it to the matching cache.
 */
using System;
using System.Linq;
using velbeVo.Common;
using velbeVo.Dal.Models;
using System.Collections.Concurrent;

namespace velbeVo.Dal.Services
{
    public class BudgetCategoryService: VelbeVoServiceBase
    {
        /// <summary>
        /// Both caches use this one object, so a currency reload and a category load never run at
        /// the same time.
        /// </summary>
        private static readonly Object Obj = new Object();
        private static ConcurrentBag<BudgetCategory> _budgetCategories= new ConcurrentBag<BudgetCategory>();
        private static ConcurrentBag<Currency> _currencies = new ConcurrentBag<Currency>();

        static void PopulateBudgetCategories()
        {
            if (_budgetCategories.Count == 0)
            {
                lock (Obj)
                {
                    using (velbeVoEntities db = new velbeVoLazyDisabledEntities())
                    {
                        _budgetCategories =
                            new ConcurrentBag<BudgetCategory>(db.BudgetCategories.ToList());
                    }
                }
            }
        }

        /// <summary>
        /// Reloads currencies on every call, with no empty check, unlike PopulateCurrencies.
        /// </summary>
        private static void ReloadCurrencies()
        {
            lock (Obj)
            {
                // Uses the base context rather than the lazy-loading-disabled subclass that the
                // category loads use.
                using (velbeVoEntities db = new velbeVoEntities())
                {
                    _currencies = new ConcurrentBag<Currency>(db.Currencies.ToList());
                }
            }
        }

        private static void PopulateCurrencies()
        {
            if (_currencies.Count == 0)
            {
                lock (Obj)
                {
                    using (velbeVoEntities db = new velbeVoEntities())
                    {
                        _currencies =
                            new ConcurrentBag<Currency>(db.Currencies.ToList());
                    }
                }
            }
        }

        public static string GetBudgetCategoryName(Int32? budgetCategoryId)
        {
            PopulateBudgetCategories();
            return _budgetCategories.Where(x => x.bcCode == budgetCategoryId).Select(x=>x.bcDescription).FirstOrDefault();
        }

        public static string GetCurrencyName(Int32? enEDBudgetCurrency)
        {
            ReloadCurrencies();
            // Returns null when no currency has this id.
            return _currencies.Where(x => x.cu_Id == enEDBudgetCurrency).Select(x => x.cu_Currencies).FirstOrDefault();
        }

        /// <summary>
        /// The return type is int rather than int?, so a name with no match comes back as 0, the
        /// default of an empty int sequence.
        /// </summary>
        public static int GetCurrencyId(string currencyName)
        {
            PopulateCurrencies();
            return _currencies.Where(x => x.cu_Currencies == currencyName).Select(x => x.cu_Id).FirstOrDefault();
        }

        public static Currency AddCurrency(string currencyName)
        {
            PopulateCurrencies();
            using (velbeVoEntities velbeVoEntities = new velbeVoLazyDisabledEntities())
            {
                var currency = new Currency()
                {
                    cu_Currencies = currencyName
                };
                velbeVoEntities.Currencies.Add(currency);
                velbeVoEntities.SaveChanges();

                _currencies.Add(currency);

                return currency;
            }
        }

        /// <summary>
        /// Accepts either the description or the code written as text, so "7" matches the row whose
        /// bcCode is 7. Blank or whitespace input returns null before the cache is loaded.
        /// </summary>
        public static int? GetBudgetCategoryCode(string enEdBudgetCategoryCode)
        {
            if(string.IsNullOrWhiteSpace(enEdBudgetCategoryCode))
                return null;

            PopulateBudgetCategories();
            return
                _budgetCategories.FirstOrDefault(
                    x =>
                        x.bcDescription == enEdBudgetCategoryCode ||
                        x.bcCode.ToString() == enEdBudgetCategoryCode)?.bcCode;
        }

        public static velbeVo.Dal.Models.BudgetCategory AddBudgetCategeory(string enEDBudgetCategory)
        {
            PopulateBudgetCategories();
            using (velbeVoEntities velbeVoEntities = new velbeVoLazyDisabledEntities())
            {
                var newbudgetCategory = new BudgetCategory()
                {
                    bcDescription = enEDBudgetCategory,
                    bcStatus = "L"
                };
                velbeVoEntities.BudgetCategories.Add(newbudgetCategory);
                // The row is saved before it is added to the cache, so an exception here leaves
                // the cache without it.
                velbeVoEntities.SaveChanges();

                _budgetCategories.Add(newbudgetCategory);

                return newbudgetCategory;
            }
        }
    }
}

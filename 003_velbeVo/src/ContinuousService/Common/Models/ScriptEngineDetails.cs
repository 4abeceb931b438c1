/*
 * Builds and saves a new enquiry from values held on the ScriptContext, but only while the program
 * query is running and not paused. Every child runs first, so any values they set on the context
 * are in place when the enquiry is built. After saving, the node indexes the enquiry in Solr and
 * points the context's NewEnquiry, CurrentEnquiry and FilteredEnquiries at it. It also writes
 * tracking and audit records and loads either the specific apartment or a list of property IDs.
 * One catch covers the whole sequence, so a failure after SaveChanges still leaves the enquiry
 * saved.
 */
using velbeVo.Common;
using velbeVo.ContinuousService.Common.ScriptEngine;
using velbeVo.Dal.Models;
using velbeVo.Dal.Services;
using log4net;
using CommonServiceLocator;
using System;
using System.Linq;
using System.Xml;


namespace velbeVo.ContinuousService.Common.Models
{
    public class ScriptEngineDetails : ScriptEngineBaseNode, IScriptEngineLogicalNode
    {
        public ScriptEngineDetails(XmlNode xmlNode, Action<string, int> saveAuditRecord) : base(xmlNode, saveAuditRecord)
        {
        }

        public bool IsTrue(Enquiry enquiry, ScriptContext scriptContext)
        {
            // This node never acts as a true condition.
            return false;
        }

        public override void Execute(ScriptContext scriptContext)
        {
            ILog logger = LogManager.GetLogger("ScriptsLog");
            logger.Info("Entered into ScriptEngineDetails");

            var programQuery = new velbeVoEntities().ProgramQueries.FirstOrDefault(x => x.pqProgramId == scriptContext.ProgramId);
            if (programQuery != null && programQuery.pqIsRunning == true && programQuery.pqIsPaused != true)
            {
                logger.Info("Executing ScriptEngineDetails with program query id: " + programQuery.pqProgramId);
                try
                {
                    // The children run outside the per-child error handling used elsewhere, so one
                    // failing child skips creating the enquiry altogether.
                    foreach (var child in Children)
                    {
                        child.Execute(scriptContext);
                    }

                    logger.Info("Creating new enquiry through scripts");
                    string city = null;
                    var cityCode = CityService.GetCityId(scriptContext.City);

                    var newEnquiry = new Enquiry
                    {
                        enCDFirstName = scriptContext.ClientName,
                        enCDEmailAddress = scriptContext.ClientEmailAddress,
                        enEDCityName = scriptContext.City,
                        enEDDateOfArrival = scriptContext.ArrivalDate,
                        enEDDepartureDate = scriptContext.DepartureDate,
                        enEDNoAdultPassengers = scriptContext.Adults,
                        enEDNoChildren = scriptContext.Children,
                        enEDUserAssigned = scriptContext.AssignEnquiryTo,
                        enEDIsAutomatedEnquiry = true,
                        enProgress = "10",
                        enEDDateNextAction = DateTime.Now.AddHours(2),
                        enEDDateLastActioned = DateTime.Now,
                        enEDDateAdded = DateTime.Now,
                        enEDTimeNextAction = DateTime.Now.AddHours(2).ToString("h:mm tt"),
                        enEDTimeAdded = DateTime.Now.ToString("h:mm tt"),
                        enEDCityCode = cityCode == 0 ? null : cityCode,
                        enEDSpecificApartment = scriptContext.SpecificApartment,
                        enEDIsScriptEnquiry = true,
                        enEDSourceCode = scriptContext.SourceId
                    };

                    if (!string.IsNullOrWhiteSpace(scriptContext.Country))
                    {
                        logger.Info("country name in new enquiry is: " + scriptContext.Country);
                        newEnquiry.enEDCountryCode = CountryService.GetCountryId(scriptContext.Country);

                        // When the country is not found, it is added and its new code is used. If
                        // adding fails and returns null, the code stays null.
                        if (newEnquiry.enEDCountryCode == null || newEnquiry.enEDCountryCode == 0)
                        {
                            if (!string.IsNullOrWhiteSpace(scriptContext.Country))
                            {
                                logger.Info("adding country name " + scriptContext.Country);
                                newEnquiry.enEDCountryCode = CountryService.AddCountry(scriptContext.Country)?.coCode;
                                logger.Info("country has added with code: " + newEnquiry.enEDCountryCode);
                            }
                        }
                    }

                    // A city is added only when its code is unknown and a name exists. It is added
                    // under the country code settled above, so the country step has to run first.
                    if (newEnquiry.enEDCityCode == null || newEnquiry.enEDCityCode == 0)
                    {
                        if (!string.IsNullOrWhiteSpace(newEnquiry.enEDCityName))
                        {
                            city = newEnquiry.enEDCityName;
                            logger.Info("city name in new enquiry is: " + city);
                        }
                    }

                    if (!string.IsNullOrWhiteSpace(city))
                    {
                        newEnquiry.enEDCityCode = CityService.AddCity(newEnquiry.enEDCountryCode, city)?.ciCode;
                    }

                    logger.Info("saving new enquiry into database");
                    scriptContext.VelbeVoEntities.Enquiries.Add(newEnquiry);
                    scriptContext.VelbeVoEntities.SaveChanges();

                    // enCode is read after SaveChanges, and Solr indexing and the context filter
                    // rely on it.
                    logger.Info("new enquiry reference added through scripts is: " + newEnquiry.enCode);

                    new Entities.SolrService().AddEnquiry(newEnquiry.enCode);

                    scriptContext.NewEnquiry = newEnquiry;
                    scriptContext.CurrentEnquiry = newEnquiry;

                    // ToList-style construction runs the query at once, so FilteredEnquiries holds
                    // just this enquiry as it is stored in the database.
                    scriptContext.FilteredEnquiries = new System.Collections.Generic.List<Enquiry>(scriptContext.VelbeVoEntities.Enquiries.Where(x => x.enCode == newEnquiry.enCode));

                    if (scriptContext.NewEnquiry != null)
                    {
                        logger.Info("executing tracking entries method");
                        NewEnquiryService.SaveTrackingRecord(scriptContext.NewEnquiry.enCode, scriptContext);
                        logger.Info("executing SaveAuditRecord...");
                        NewEnquiryService.SaveAuditRecord(scriptContext);
                    }

                    // A non-blank specific apartment loads that apartment. Otherwise properties
                    // are looked up by the context's city and country.
                    if (!string.IsNullOrWhiteSpace(scriptContext.NewEnquiry.enEDSpecificApartment))
                    {
                        logger.Info("specific apartment value is not null and it is: " + scriptContext.NewEnquiry.enEDSpecificApartment);
                        NewEnquiryService.LoadSpecificApartment(scriptContext.NewEnquiry, scriptContext.SpecificApartment, scriptContext);
                    }
                    else if (scriptContext.NewEnquiry != null)
                    {
                        NewEnquiryService.GetPropertyIdsList(scriptContext.City, scriptContext.Country, scriptContext);
                    }
                }
                catch (Exception ex)
                {
                    logger.Error("error occurred in ScriptEngineDetails execute method with exception: " + ex);
                }
            }
            else if (programQuery != null)
            {
                logger.Info("Exiting from ScriptEngineDetails method as the program query with id: " + programQuery.pqProgramId + " is not in running state");
            }
        }
    }
}

/*
 * Records a request for a named functionality together with its key-value parameters. It resolves
 * the functionality by its description and saves a UserRequests row stamped with the current time.
 * It then saves one RequestParameters row per parameter whose key exists in RequestKeys, each
 * linked to the new request. An unknown functionality writes nothing, unknown keys are skipped,
 * and errors are logged rather than thrown.
 */
using velbeVo.Common;
using velbeVo.Dal;
using velbeVo.Dal.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace velbeVo.Entities
{
    public class TrackingAPI
    {
        public static void InsertTrackingRecord(string fnDescription, IDictionary<string, string> paramValues)
        {
            try
            {
                LoggingManager.Info("Inserting Tracking Record");
                using (var context = new velbeVoLazyDisabledEntities())
                {
                    var Functionality = context.Functionalities.Where(x => x.fnFunctionality == fnDescription).FirstOrDefault();
                    LoggingManager.Info("Get functionality details from Functionality Table");
                    if (Functionality != null)
                    {
                        var userRequest = new UserRequest();
                        userRequest.urFunctionalityID = Functionality.fnID;
                        userRequest.urRequestedDateTime = DateTime.Now;
                        context.UserRequests.Add(userRequest);
                        // Saved before the loop so the database assigns urID, which every
                        // parameter row needs to link back to this request.
                        context.SaveChanges();
                        LoggingManager.Info("Created User Request");
                        // A null paramValues throws here, after the request row is already saved,
                        // and ends in the outer catch.
                        foreach (KeyValuePair<string, string> value in paramValues)
                        {
                            // Each parameter has its own try, so one failed insert is logged and
                            // the loop moves on to the next key.
                            try
                            {
                                LoggingManager.Info("Key-Value pair: " + value.Key + " - " + value.Value);
                                var requestKey = context.RequestKeys.Where(x => x.rqKey == value.Key).FirstOrDefault();
                                // Keys with no RequestKeys entry are dropped; only the key-value
                                // log line above records them.
                                if (requestKey != null)
                                {
                                    var requestParameter = new RequestParameter();
                                    requestParameter.rpRequestKey = requestKey.rqID;
                                    requestParameter.rpRequestValue = value.Value;
                                    requestParameter.rpUserRequestID = userRequest.urID;
                                    context.RequestParameters.Add(requestParameter);
                                    // Saving per parameter means rows already inserted stay stored
                                    // even if a later key fails.
                                    context.SaveChanges();
                                    LoggingManager.Info("Inserted Request Parameters");
                                }
                            }
                            catch (Exception rpex)
                            {
                                LoggingManager.Error(rpex);
                                LoggingManager.Error("Error occured in while inserting request parameters");
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
            }
        }
    }
}

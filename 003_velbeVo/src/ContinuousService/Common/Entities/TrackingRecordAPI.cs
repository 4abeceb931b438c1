/*
 * Records one tracked user request. The functionality row is found by its description text, and a
 * UserRequest is inserted and saved to obtain its urID. Each supplied key/value pair whose key
 * exists in RequestKeys then becomes a RequestParameter linked to that id. Errors, including a
 * null dictionary hitting the loop, are logged, not rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using velbeVo.Common;
using velbeVo.Dal;
using velbeVo.Dal.Models;

namespace velbeVo.ContinuousService.Common.Entities
{
    public class TrackingRecordAPI
    {
        public static void InsertTrackingRecord(string fnDescription,
            IDictionary<string, string> paramvalues)
        {
            try
            {
                LoggingManager.Info("Inserting Tracking Record");
                using (var context = new velbeVoLazyDisabledEntities())
                {
                    var functionalityId = context.Functionalities
                        .FirstOrDefault(x => x.fnFunctionality == fnDescription)
                        ?.fnID;

                    int? userReqId = null;
                    // An unknown functionality description leaves userReqId null. Then no request
                    // row is written and the loop below inserts nothing, although it still looks
                    // up every key.
                    if (functionalityId != null)
                    {
                        var newUserReq = new UserRequest
                        {
                            urFunctionalityID = (int)functionalityId,
                            urRequestedDateTime = DateTime.Now
                        };

                        context.UserRequests.Add(newUserReq);
                        // Saved before any parameters, so that urID, read next, holds the stored
                        // row's key that each parameter links to.
                        context.SaveChanges();

                        userReqId = newUserReq.urID;
                    }

                    foreach (var pair in paramvalues)
                    {
                        var requestKeyId = context.RequestKeys
                            .FirstOrDefault(x => x.rqKey == pair.Key)
                            ?.rqID;

                        // Keys not found in RequestKeys are skipped silently. Example: pairs a=1
                        // and b=2, where only a is a known key, yield one RequestParameter. Each
                        // row is saved on its own, so earlier parameters stay stored if a later
                        // one fails.
                        if (requestKeyId != null && userReqId != null)
                        {
                            var requestParameter = new RequestParameter
                            {
                                rpRequestKey = (int)requestKeyId,
                                rpRequestValue = pair.Value,
                                rpUserRequestID = (int)userReqId
                            };

                            context.RequestParameters.Add(requestParameter);
                            context.SaveChanges();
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

/*
 * Runs every child node once for each property of the current enquiry. It loads the shortlist from
 * the data context, then before each child points the shared script context at that property and
 * its verification and chase-audit rows. Child nodes read those context fields, so each one sees
 * the property being visited rather than one left over from an earlier pass. A failure in a child
 * is logged and the loop goes on, so one bad property or node does not stop the rest of the run.
 */
using velbeVo.ContinuousService.Common.ScriptEngine;
using velbeVo.Dal.Models;
using System;
using System.Linq;
using System.Xml;

namespace velbeVo.ContinuousService.Common.Models
{
    public class ScriptEngineIterate : ScriptEngineBaseNode
    {
        public ScriptEngineIterate(XmlNode xmlNode, Action<string, int> saveAuditRecord)
            : base(xmlNode, saveAuditRecord)
        {
        }

        public override void Execute(ScriptContext scriptContext)
        {
            var logger = log4net.LogManager.GetLogger("ScriptsLog");
            logger.Debug("Started Executing the Script Engine Service - Run");
            // Replaces any earlier shortlist with the properties whose prEnCode matches the
            // current enquiry's code. CurrentEnquiry must be set: a null there throws here,
            // outside both try blocks, and the exception reaches the caller.
            scriptContext.ShortlistedProperties = scriptContext.VelbeVoEntities.Properties.Where(x => x.prEnCode == scriptContext.CurrentEnquiry.enCode).ToList();

            // foreach evaluates ShortlistedProperties once, so a child that assigns a new list to
            // it does not change which properties this loop visits.
            foreach (var property in scriptContext.ShortlistedProperties)
            {
                try
                {
                    logger.Info("properties count is: " + scriptContext.ShortlistedProperties.Count);
                    var propertiesCount = scriptContext.ShortlistedProperties.Count;
                    logger.Info("shortlisted properties count in ITERATE node is: " + scriptContext.ShortlistedProperties.Count);
                    // The child list is copied with ToList before the inner loop starts.
                    foreach (var child in Children.ToList())
                    {
                        try
                        {
                            // Set before every child rather than once per property, so each child
                            // starts on this property even if an earlier child changed it.
                            scriptContext.Property = property;

                            ////get EmailApartmentVerification object
                            scriptContext.EmailApartmentVerification =
                                scriptContext.VelbeVoEntities.EmailApartmentVerifications.FirstOrDefault(x =>
                                    x.avPropertyId == property.prPropertyCode
                                    && x.avEnquiryRef == scriptContext.CurrentEnquiry.enCode);
                            // LandlordChaseAudit is looked up when a verification row exists.
                            // Otherwise it is cleared, so it never belongs to another property.
                            if (scriptContext.EmailApartmentVerification != null)
                            {
                                // Takes the first chase audit whose lc_VerificationId equals the
                                // verification's ID, or null when none exists.
                                scriptContext.LandlordChaseAudit =
                                scriptContext.VelbeVoEntities.LandlordChaseAudits.FirstOrDefault(x =>
                                x.lc_VerificationId == scriptContext.EmailApartmentVerification.ID);
                            }
                            else
                            {
                                scriptContext.LandlordChaseAudit = null;
                            }

                            logger.Info("shortlisted properties count in loop is: " + scriptContext.ShortlistedProperties.Count);
                            child.Execute(scriptContext);
                        }
                        catch (Exception ex)
                        {
                            logger.Error("error occurred in ScriptEngineIterate with exception: " + ex);
                            // Only the failing child is skipped; the remaining children still run
                            // for this property.
                            continue;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Catches failures outside the per-child try, such as in the logging before
                    // the child loop or in copying Children, and skips this property.
                    logger.Error("error occurred in iterating properties in ScriptEngineIterate with exception: " + ex);
                    continue;
                }
            }
            logger.Debug("Fininshed Executing the Script Engine Service - Run");
        }
    }
}

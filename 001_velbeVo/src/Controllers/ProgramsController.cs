using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using System.Net;
using System.Web.Mvc;
using System.Xml;
using System.Xml.Linq;
using velbeVo.Dal.Models;
using velbeVo.Dal.Services;
using log4net;
using Newtonsoft.Json;
using System.Net.Http;
using System.Net.Http.Headers;
using velbeVo.ContinuousService.Common.ScriptEngine;
using velbeVo.Dal;
using System.Data.Entity;
using velbeVo.SearchLibrary.Solr.Entities;
using SolrNet;

namespace velbeVo.Controllers
{
    /// <summary>
    /// This controller manages scripts: listing, creating, editing query text and visibility roles,
    /// running, pausing, auditing, action-tab runs and enquiry duplication. Admin access is checked
    /// either inline against the Role cookie or through HasAdminRole.
    /// </summary>
    public class ProgramsController : Controller
    {
        private static ISolrOperations<EnquirySolrEntity> _solr;
        // GET: /Programs/
        public ActionResult Index()
        {
            var logger = LogManager.GetLogger("ScriptsLog");
            try
            {
                logger.Info("Programs List");
                HttpCookie aCookie = Request.Cookies["Role"];
                if (aCookie != null)
                {
                    // Only the first value of the Role cookie is used. The comparison after
                    // encoding is exact and case-sensitive, so only "Admin" and "SuperAdmin" pass.
                    var role = Server.HtmlEncode(aCookie.Values[0]);
                    if (role == "Admin" || role == "SuperAdmin")
                    {
                        return View();
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
            // A missing cookie, another role, or an exception all end in the login redirect.
            return RedirectToAction("Login", "Account");
            
        }

        /// <summary>
        /// Returns the active scripts ordered by name as a JSON string, or null for any other role
        /// or on error.
        /// </summary>
        public string GetPrograms()
        {
            var logger = LogManager.GetLogger("ScriptsLog");
            logger.Debug("Entered into Get programs Method");
            try
            {
                HttpCookie aCookie = Request.Cookies["Role"];
                if (aCookie != null)
                {
                    var role = Server.HtmlEncode(aCookie.Values[0]);
                    if (role == "Admin" || role == "SuperAdmin")
                    {
                        logger.Info("user role is admin");
                        using (velbeVoEntities entities = new velbeVoLazyDisabledEntities())
                        {
                            var programs = entities.GetScriptsWithRoles().Where(x => x.pgIsActive == true).OrderBy(x => x.pgProgramName).ToList();
                            logger.Debug("Exiting from Get programs Method");
                            // Serialisation happens inside the using block, so the context is
                            // still open while the list is converted.
                            return JsonConvert.SerializeObject(programs);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error("Error occured while getting programs list: " + ex);
            }
            return null;
        }

        /// <summary>
        /// A Role cookie holding another role falls through to the plain View() at the end, without
        /// a model. Only a missing cookie redirects to login.
        /// </summary>
        public ActionResult Create()
        {
            var logger = LogManager.GetLogger("ScriptsLog");
            try
            {
                logger.Info("Create Source");
                using (velbeVoEntities entities = new velbeVoLazyDisabledEntities())
                {
                    HttpCookie aCookie = Request.Cookies["Role"];
                    if (aCookie != null)
                    {
                        var role = Server.HtmlEncode(aCookie.Values[0]);
                        if (role == "Admin" || role == "SuperAdmin")
                        {
                            ProgramWithRoles program = new ProgramWithRoles();
                            return View(program);
                        }
                    }
                    else
                    {
                        return RedirectToAction("Login", "Account");
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
            return View();
        }

        /// <summary>
        /// ValidateInput(false) lets script syntax that contains markup reach the action without
        /// ASP.NET request validation rejecting it.
        /// </summary>
        [HttpPost]
        [ValidateInput(false)]
        [ValidateAntiForgeryToken]
        public ActionResult Create(ProgramWithRoles program)
        {
            var logger = LogManager.GetLogger("ScriptsLog");
            logger.Info("creating new script");
            if (!HasAdminRole())
                return RedirectToAction("Login", "Account");
            // An empty selectedrole list passes this check and creates a script that no role can
            // see.
            if (ModelState.IsValid && program.pgSyntax != null && program.pgProgramName!=null && program.selectedrole!=null)
            {
                try
                {
                    string loggedInUser = "";
                    HttpCookie aCookieuser = Request.Cookies["UserName"];
                    if (aCookieuser != null)
                    {
                        loggedInUser = Server.HtmlEncode(aCookieuser.Values[0]);
                    }
                    using (velbeVoEntities entities = new velbeVoEntities())
                    {
                        var newProgram = new Program
                        {
                            pgProgramName = program.pgProgramName,
                            pgSyntax = program.pgSyntax,
                            pgIsActive = true
                        };
                        entities.Programs.Add(newProgram);
                        entities.SaveChanges();
                        // The new script is taken to be the row with the highest pgId. Its query
                        // and role rows below are attached to that id.
                        var lastNewScriptAdded = entities.Programs.OrderByDescending(x => x.pgId).FirstOrDefault();
                        if (lastNewScriptAdded != null)
                        {
                            // Every new script gets its first query row here, holding a copy of
                            // the syntax. Later edits go through SaveProgramQuery.
                            var programQuery = new ProgramQuery
                            {
                                pqProgramId = lastNewScriptAdded.pgId,
                                pqQuery = lastNewScriptAdded.pgSyntax,
                                pqUserId = UserService.GetUserRecord(loggedInUser)?.usID
                            };
                            entities.ProgramQueries.Add(programQuery);
                            entities.SaveChanges();
                            // Each role row is saved on its own. If one fails, the program, its
                            // query and the earlier roles stay saved, and the catch falls through
                            // to the validation error view.
                            foreach (var selrole in program.selectedrole)
                            {
                                logger.Info("role id value is " + selrole.ToString() + " for script id " + lastNewScriptAdded.pgId.ToString());
                                var newScriptRole = new ScriptVisibilityRole
                                {
                                    svrScriptId = lastNewScriptAdded.pgId,
                                    svrRoleId = selrole
                                };

                                entities.ScriptVisibilityRoles.Add(newScriptRole);
                                entities.SaveChanges();
                            }
                            logger.Info("new script is created by " + loggedInUser);
                            return RedirectToAction("Index");
                        }
                    }
                }
                catch (Exception ex)
                {
                    logger.Error("error occurred while creating new script with exception: " + ex);
                }
            }
            // This is reached on invalid input, after an exception, or when no saved program was
            // found.
            ModelState.AddModelError("ValidationMessage", "Fill all above fields and select role before creating new Query");
            return View(program);
        }

        public string GetProgramQuery(int programId)
        {
            var logger = LogManager.GetLogger("ScriptsLog");
            try
            {
                logger.Debug("Entered into Get program query Method");
                using (velbeVoEntities entities = new velbeVoLazyDisabledEntities())
                {
                    string loggedInUser = "";
                    HttpCookie aCookieuser = Request.Cookies["UserName"];
                    HttpCookie aCookie = Request.Cookies["Role"];
                    if (aCookie != null)
                    {
                        if (aCookieuser != null)
                        {
                            loggedInUser = Server.HtmlEncode(aCookieuser.Values[0]);
                        }
                        var role = Server.HtmlEncode(aCookie.Values[0]);
                        if (role == "Admin" || role == "SuperAdmin")
                        {
                            var userId = UserService.GetUserRecord(loggedInUser)?.usID;
                            // Only the first query row of the program is returned. When there is
                            // none, the JSON text is "null".
                            var query = entities.ProgramQueries.FirstOrDefault(x => x.pqProgramId == programId);
                            logger.Debug("Exiting from Get program query Method");
                            return JsonConvert.SerializeObject(query);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error("Error occured while getting programs query: " + ex);
            }
            return null;
        }

        public ActionResult ProgramQuery(int? id)
        {
            var logger = LogManager.GetLogger("ScriptsLog");
            try
            {
                logger.Debug("Program Details of id: " + id);
                if (id == null)
                {
                    // A missing id gives 400, and a missing or inactive script gives 404.
                    return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
                }
                using (velbeVoEntities entities = new velbeVoLazyDisabledEntities())
                {
                    HttpCookie aCookie = Request.Cookies["Role"];
                    if (aCookie != null)
                    {
                        var role = Server.HtmlEncode(aCookie.Values[0]);
                        logger.Info("checking user role for programquery method");
                        if (role == "Admin" || role == "SuperAdmin")
                        {
                            var program = entities.Programs.Find(id);
                            ProgramWithRoles programWithRoles = new ProgramWithRoles();
                            if (program != null)
                            {
                                programWithRoles.pgId = program.pgId;
                                programWithRoles.pgProgramName = program.pgProgramName;
                                programWithRoles.pgRun = program.pgRun;
                                programWithRoles.pgSyntax = program.pgSyntax;
                                programWithRoles.pgIsActive = program.pgIsActive;
                            }

                            var rlss = entities.ScriptVisibilityRoles.Where(x => x.svrScriptId == program.pgId).Select(x => x.svrRoleId).ToList();
                            programWithRoles.selectedrole = rlss;
                            if (program == null || program.pgIsActive == false)
                            {
                                return HttpNotFound();
                            }
                            return View(programWithRoles);
                        }
                    }
                    else
                    {
                        return RedirectToAction("Login", "Account");
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error("Error occured while getting program query by id: " + id + " with exception " + ex);
            }
            // After an exception this returns null, which MVC sends as an empty response.
            return null;
        }

        /// <summary>
        /// Returns the saved pqId, or 0 when the role check fails, on error, or when no query row
        /// matches.
        /// </summary>
        [ValidateInput(false)]
        public int SaveProgramQuery(ProgramWithRoles programQueryObject)
        {
            var logger = LogManager.GetLogger("ScriptsLog");
            try
            {
                logger.Info("Entered into Save Program Query method");
                if (!HasAdminRole())
                    return 0;
                using (velbeVoEntities entities = new velbeVoLazyDisabledEntities())
                {
                    string loggedInUser = "";
                    HttpCookie aCookieuser = Request.Cookies["UserName"];
                    if (aCookieuser != null)
                    {
                        loggedInUser = Server.HtmlEncode(aCookieuser.Values[0]);
                    }
                    // A pqId of 0 means a new query row. That path returns early without touching
                    // the program name or its visibility roles.
                    if (programQueryObject.pqId == 0)
                    {
                        var programQueryRec = new ProgramQuery
                        {
                            pqQuery = programQueryObject.pqQuery,
                            pqProgramId = programQueryObject.pqProgramId,
                            pqUserId = UserService.GetUserRecord(loggedInUser)?.usID
                        };
                        entities.ProgramQueries.Add(programQueryRec);
                        entities.SaveChanges();
                        logger.Info("New program query is added by: " + loggedInUser);
                        return programQueryRec.pqId;
                    }
                    var programQuery = entities.ProgramQueries.FirstOrDefault(x => x.pqId == programQueryObject.pqId);

                    logger.Info("Saving the details of programQueries with pqId: " + programQueryObject.pqId);
                    // The program is found by the posted pqProgramId, while the roles below use
                    // the stored programQuery.pqProgramId. The two are expected to name the same
                    // script.
                    var program = entities.Programs.FirstOrDefault(x => x.pgId == programQueryObject.pqProgramId);
                    if (program != null)
                    {
                        // The name is overwritten from queryName on every update, whether or not
                        // it changed.
                        program.pgProgramName = programQueryObject.queryName;
                        logger.Info(loggedInUser + " has updated the script name to " + program.pgProgramName);
                        entities.SaveChanges();
                    }
                    if (programQuery != null)
                    {
                        programQuery.pqQuery = programQueryObject.pqQuery;
                        entities.SaveChanges();

                        #region scriptvisibility updating in list
                        // The roles are reconciled with set differences, which also drop
                        // duplicates. Example: database {1, 2} and UI {2, 3} give new {3} and
                        // delete {1}, and role 2 is left untouched.
                        var scriptrolesdatabase = entities.ScriptVisibilityRoles.Where(x => x.svrScriptId == programQuery.pqProgramId).Select(x => x.svrRoleId).ToList();
                        // A null selectedrole throws here. The name and query text are already
                        // saved by then, and the outer catch makes the method return 0.
                        var scriptrolesfromUI = programQueryObject.selectedrole.ToList();
                        var scriptrolesNew = scriptrolesfromUI.Except(scriptrolesdatabase).ToList();
                        var scriptrolesToDelete = scriptrolesdatabase.Except(scriptrolesfromUI).ToList();

                        if (scriptrolesNew.Count > 0)
                        {
                            foreach (var roleId in scriptrolesNew)
                            {
                                try
                                {
                                    // The existence check runs again before each insert, so a role
                                    // that is already stored is never added twice. The per-role
                                    // try lets the remaining roles be attempted after one fails.
                                    if (entities.ScriptVisibilityRoles.FirstOrDefault(x => x.svrRoleId == roleId && x.svrScriptId == programQuery.pqProgramId) == null)
                                    {
                                        var scriptVisibilityItem = new ScriptVisibilityRole
                                        {
                                            svrRoleId = roleId,
                                            svrScriptId = programQuery.pqProgramId
                                        };
                                        entities.ScriptVisibilityRoles.Add(scriptVisibilityItem);
                                        logger.Info("Added role " + roleId.ToString() + " for script " + programQuery.pqProgramId.ToString());
                                        entities.SaveChanges();
                                    }
                                }
                                catch (Exception ex)
                                {
                                    logger.Error("Error occurred in saving roles in SaveProgramQuery method with exception: " + ex);
                                }
                            }
                            entities.SaveChanges();
                        }
                        if (scriptrolesToDelete.Count > 0)
                        {
                            foreach (var roleId in scriptrolesToDelete)
                            {
                                // Only the first matching row is removed for each role, so if the
                                // same script and role pair is stored twice, one row remains.
                                var scriptVisibilityItem = entities.ScriptVisibilityRoles.FirstOrDefault(x => x.svrRoleId == roleId && x.svrScriptId == programQuery.pqProgramId);
                                if (scriptVisibilityItem != null)
                                {
                                    entities.ScriptVisibilityRoles.Remove(scriptVisibilityItem);
                                    logger.Info("Removed role " + roleId.ToString() + " for script " + programQuery.pqProgramId.ToString());

                                    entities.SaveChanges();
                                }
                            }
                        }
                        #endregion
                        logger.Info((programQuery.pqProgramId) + " has updated by user: " + loggedInUser);
                        // When the query row is missing, only the program name is updated and 0 is
                        // returned.
                        return programQuery.pqId;
                    }
                    logger.Info("Exited from SavePrograms method");
                }
            }
            catch (Exception ex)
            {
                logger.Error("Error occured while saving program query with exception: " + ex);
            }
            return 0;
        }

        /// <summary>
        /// Returns every audit row of the program, in no specified order, without a role check.
        /// </summary>
        public string GetAuditDetails(int programId)
        {
            var logger = LogManager.GetLogger("ScriptsLog");
            try
            {
                logger.Info("Entered into QueryAudit method");
                using (velbeVoEntities entities = new velbeVoLazyDisabledEntities())
                {
                    var query = entities.ProgramAudits.Where(x => x.paProgramId == programId).ToList();
                    logger.Debug("Exiting from QueryAudit Method");
                    return JsonConvert.SerializeObject(query);
                }
            }
            catch (Exception ex)
            {
                logger.Error("Error occured while audit program query with exception: " + ex);
            }
            return null;
        }

        public string GetProgramSyntax(int programId)
        {
            var logger = LogManager.GetLogger("ScriptsLog");
            try
            {
                logger.Info("Entered into Get Program Syntax method");
                using (velbeVoEntities entities = new velbeVoLazyDisabledEntities())
                {
                    // The raw syntax text is returned, or null when the program is missing.
                    var syntax = entities.Programs.FirstOrDefault(x => x.pgId == programId)?.pgSyntax;
                    logger.Debug("Exiting from Get Program Syntax Method");
                    return syntax;
                }
            }
            catch (Exception ex)
            {
                logger.Error("Error occured while getting program Syntax with exception: " + ex);
            }
            return null;
        }

        /// <summary>
        /// Starting sets the program run flag and both query flags together. Stopping also clears
        /// the pause, while starting leaves the pause flag as it was. The method returns "Success"
        /// even when no query or program matches.
        /// </summary>
        public string InitializeOrStopQueryRun(int programQueryId, bool isQueryInitialize)
        {
            var logger = LogManager.GetLogger("ScriptsLog");
            try
            {
                logger.Info("Entered into Initialize Or Stop Query Run method with isQueryInitialize as: " + isQueryInitialize);
                if (!HasAdminRole())
                    return "Failure";
                string loggedInUser = "";
                HttpCookie aCookieuser = Request.Cookies["UserName"];
                if (aCookieuser != null)
                {
                    loggedInUser = Server.HtmlEncode(aCookieuser.Values[0]);
                }
                logger.Info("Entered into Initialize Or Stop Query Run method with user " + loggedInUser);
                using (velbeVoEntities entities = new velbeVoLazyDisabledEntities())
                {
                    var programQuery = entities.ProgramQueries.FirstOrDefault(x => x.pqId == programQueryId);
                    if (programQuery != null)
                    {
                        var program = entities.Programs.Find(programQuery.pqProgramId);
                        if (program != null)
                        {
                            program.pgRun = isQueryInitialize;
                            programQuery.pqRunIntialized = isQueryInitialize;
                            programQuery.pqIsRunning = isQueryInitialize;
                            if (!isQueryInitialize)
                            {
                                programQuery.pqIsPaused = false;
                            }
                            entities.SaveChanges();
                        }
                    }
                    logger.Debug("Exiting from Initialize Or Stop Query Run Method");
                }
                return "Success";
            }
            catch (Exception ex)
            {
                logger.Error("Error occured while initializing or stopping a query run with exception: " + ex);
            }
            return "Failure";
        }
        /// <summary>
        /// The method returns "PausedOrResumed" even when no query has this id.
        /// </summary>
        public string IsQueryPaused(int programQueryId, bool isQueryPaused)
        {
            var logger = LogManager.GetLogger("ScriptsLog");
            try
            {
                logger.Info("Entered into Pause Or Resume Query Run method for programQueryId value " + programQueryId.ToString() + " with isQueryPaused " + isQueryPaused.ToString());
                if (!HasAdminRole())
                    return "Failure";
                using (velbeVoEntities entities = new velbeVoLazyDisabledEntities())
                {
                    var programQuery = entities.ProgramQueries.FirstOrDefault(x => x.pqId == programQueryId);
                    if (programQuery != null)
                    {
                        programQuery.pqIsPaused = isQueryPaused;
                        entities.SaveChanges();
                    }
                    logger.Debug("Exiting from Pause Or Resume Query Run Method");
                }
                return "PausedOrResumed";
            }
            catch (Exception ex)
            {
                logger.Error("Error occured while initializing or stopping a query run with exception: " + ex);
            }
            return "Failure";
        }

        public string RunProgramQuery(int programQueryId)
        {
            var logger = LogManager.GetLogger("ScriptsLog");
            try
            {
                logger.Info("Entered into Run Program Query Method with programQueryId: " + programQueryId.ToString());
                if (!HasAdminRole())
                    return "Failure";
                string loggedInUser = "";
                HttpCookie aCookieuser = Request.Cookies["UserName"];
                if (aCookieuser != null)
                {
                    loggedInUser = Server.HtmlEncode(aCookieuser.Values[0]);
                }
                logger.Info("user in RunProgramQuery is: " + loggedInUser);
                using (velbeVoEntities entities = new velbeVoLazyDisabledEntities())
                {
                    var programQuery = entities.ProgramQueries.Find(programQueryId);
                    if (programQuery != null)
                    {
                        programQuery.pqIsRunning = true;
                        var program = entities.Programs.Find(programQuery.pqProgramId);
                        if (program != null)
                        {
                            program.pgRun = true;
                            // The run flags are saved before the script starts because
                            // ResolveQuery opens its own context and reads from the database, so
                            // the script and other requests see pgRun and pqIsRunning as true
                            // while it executes.
                            entities.SaveChanges();
                            var response = ResolveQuery(programQuery, program.pgId);
                            // ResolveQuery catches its own exceptions and returns "Failure", so
                            // these flags are reset after every run, whether it succeeded or
                            // failed.
                            program.pgRun = false;
                            programQuery.pqIsRunning = false;
                            programQuery.pqIsPaused = false;
                            entities.SaveChanges();
                            return response;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error("Error occurred while running program schedule: " + ex);
            }
            return "Failure";
        }

        /// <summary>
        /// Used by the state-changing actions. The read actions repeat the cookie check inline.
        /// </summary>
        private bool HasAdminRole() => RoleCookie.IsOneOf(Request, "Admin", "SuperAdmin");

        /// <summary>
        /// This method is public but marked NonAction, so it cannot be called by URL. It does
        /// nothing without a UserName cookie, yet it still returns "Success". It also returns
        /// "Success" when the engine hands back null.
        /// </summary>
        [NonAction]
        public string ResolveQuery(ProgramQuery programQuery, int programId)
        {
            var logger = LogManager.GetLogger("ScriptsLog");
            try
            {
                // DateTime.MinValue stands for "no next run date stored" and is what the script
                // receives in that case.
                var nextRunDate = DateTime.MinValue;

                HttpCookie aCookieuser = Request.Cookies["UserName"];
                if (aCookieuser != null)
                {
                    var loggedInUser = Server.HtmlEncode(aCookieuser.Values[0]);
                    logger.Debug("Entered into Resolve Query Method");

                    using (velbeVoEntities entities = new velbeVoLazyDisabledEntities())
                    {
                        var allEnquiries = entities.Enquiries;
                        var allEmails = entities.Emails;
                        // The next run date is read from the first query row of the program, which
                        // is not necessarily the programQuery instance passed in.
                        var currentProgramQuerry =
                            entities.ProgramQueries.FirstOrDefault(x => x.pqProgramId == programQuery.pqProgramId);
                        var currentProgram =
                            entities.Programs.FirstOrDefault(x => x.pgId == programQuery.pqProgramId);
                        if (currentProgramQuerry != null)
                            nextRunDate = currentProgramQuerry.pqNextRunDate ?? DateTime.MinValue;
                        // "scripts" is the name used in logs and the context when the program row
                        // is missing.
                        var scriptName = currentProgram != null ? currentProgram.pgProgramName : "scripts";

                        // The script receives the whole Enquiries and Emails sets as queryable
                        // sources, together with this open context.
                        ScriptContext scriptContext = new ScriptContext
                        {
                            ProgramId = programId,
                            CurrentProgramQuery = programQuery,
                            AllEnquiries = allEnquiries,
                            AllEmails = allEmails,
                            NextRunDate = nextRunDate,
                            VelbeVoEntities = entities,
                            ProgramName = scriptName
                        };
                        scriptContext.LoggedInUser = loggedInUser;
                        logger.Info("started executing the script " + scriptContext.ProgramName + " in ResolveQuery method at " + DateTime.UtcNow.ToString("dd MMM yyyy HH:mm:ss"));
                        scriptContext = new ScriptEngineService().ExecuteAutomatedJobs(programQuery.pqQuery, scriptContext);
                        if (scriptContext != null)
                        {
                            // The audit record and the next run date are written only when the
                            // engine reports that the script could run now.
                            if (scriptContext.CanExecutableNow)
                            {
                                // SaveAuditRecord uses its own context and saves immediately, so
                                // the audit row persists even if the SaveChanges below fails.
                                SaveAuditRecord(scriptContext.ProgramId, scriptContext.Message);
                                if (currentProgramQuerry != null)
                                {
                                    currentProgramQuerry.pqNextRunDate = scriptContext.UpdatedNextRunDate;
                                }
                                entities.SaveChanges();
                            }
                            logger.Info("Finished executing the script " + scriptContext.ProgramName + " in ResolveQuery method at " + DateTime.UtcNow.ToString("dd MMM yyyy HH:mm:ss"));

                        }
                    }
                }

                return "Success";
            }
            catch (Exception ex)
            {
                logger.Error("Error occurred while Resolving the Query: " + ex);
            }
            return "Failure";
        }

        /// <summary>
        /// Every audit row written here is flagged as a manual run, because both callers start a
        /// script from the UI. The created date is local time, while the log lines use UTC.
        /// </summary>
        private static void SaveAuditRecord(int? programId, string message)
        {
            var logger = LogManager.GetLogger("ScriptsLog");
            try
            {
                logger.Debug("Entered into Save Audit Record Method");
                using (velbeVoEntities entities = new velbeVoLazyDisabledEntities())
                {
                    ProgramAudit programAudit = new ProgramAudit
                    {
                        paDescription = message,
                        paCreatedDate = DateTime.Now,
                        paProgramId = programId,
                        paManualRun = true
                    };

                    entities.ProgramAudits.Add(programAudit);
                    entities.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                logger.Error("Error occurred while saving audit record: " + ex);
            }
        }

        /// <summary>
        /// Setting XmlResolver to null means no external resources referenced by the document are
        /// fetched while loading. Malformed XML throws an XmlException to the caller, because
        /// nothing here catches it.
        /// </summary>
        public string BeautifyXml(ProgramQuery programQueryObject)
        {
            var doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(new StringReader(programQueryObject.pqQuery));

            var output = new StringBuilder();
            using (var writer = new XmlTextWriter(new StringWriter(output)))
            {
                writer.Formatting = System.Xml.Formatting.Indented;
                doc.Save(writer);
            }
            // Parsing the output again with XDocument returns the indented text without an XML
            // declaration.
            XDocument doc1 = XDocument.Parse(output.ToString());
            doc1.Declaration = null;
            return doc1.ToString();
        }

        /// <summary>
        /// This is a soft delete: only pgIsActive is cleared, and the query, role and audit rows
        /// are kept. The script disappears from lists because they filter on pgIsActive. The
        /// "deleted" log line is written before the lookup, even for an unknown id.
        /// </summary>
        public void DeleteProgramQuery(int programId)
        {
            var logger = LogManager.GetLogger("ScriptsLog");
            try
            {
                logger.Info("entered into DeleteProgramQuery method with programId: " + programId);
                if (!HasAdminRole())
                    return;
                string loggedInUser = "";
                HttpCookie aCookieuser = Request.Cookies["UserName"];
                if (aCookieuser != null)
                {
                    loggedInUser = Server.HtmlEncode(aCookieuser.Values[0]);
                }
                logger.Info("user " + loggedInUser + " deleted the programId: " + programId);
                using (velbeVoEntities entities = new velbeVoLazyDisabledEntities())
                {
                    var program = entities.Programs.Find(programId);
                    if (program != null)
                    {
                        program.pgIsActive = false;
                        entities.SaveChanges();
                        logger.Info("exiting from DeleteProgramQuery method");
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error("error occurred in DeleteProgramQuery method with exception: " + ex);
            }
        }
        /// <summary>
        /// Any role cookie is accepted here. The role is matched to a Roles row by name without
        /// regard to case. One query runs per visible script. A script listed twice for the same
        /// role appears twice in the result.
        /// </summary>
        public string GetProgramsBasedOnRoles()
        {
            var logger = LogManager.GetLogger("ScriptsLog");
            logger.Debug("Entered into GetProgramsBasedOnRoles Method");
            try
            {
                HttpCookie aCookie = Request.Cookies["Role"];
                if (aCookie != null)
                {
                    var role = Server.HtmlEncode(aCookie.Values[0]);
                    logger.Info("user role in GetProgramsBasedOnRoles is " + role);
                    velbeVoEntities entities = new velbeVoLazyDisabledEntities();
                    if (!String.IsNullOrWhiteSpace(role))
                    {
                        int? roleId = entities.Roles.FirstOrDefault(x => x.name.ToUpper() == role.ToUpper())?.id;
                        logger.Info("role id in getprograms based on roles is: "+roleId);
                        var scriptIdList = entities.ScriptVisibilityRoles.Where(x => x.svrRoleId == roleId).Select(X => X.svrScriptId);
                        var programsList = new List<Program>();
                        foreach (var scriptId in scriptIdList)
                        {
                            var program = entities.Programs.FirstOrDefault(x => x.pgId == scriptId && x.pgIsActive==true);
                            if (program != null)
                            {
                                programsList.Add(program);
                            }
                            
                        }
                        logger.Debug("Exiting from Get programs Method");
                        return JsonConvert.SerializeObject(programsList);
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error("Error occured while getting programs list: " + ex);
            }
            return null;

        }
        /// <summary>
        /// Action-tab scripts are recognised only by the "_ActionsTab" name prefix. Just id and
        /// name are returned.
        /// </summary>
        public string GetActionTabScripts()
        {
            var logger = LogManager.GetLogger("ScriptsLog");
            logger.Info("Entered into GetActionTabScripts Method");
            try
            {
                var entities = new velbeVoEntities();
                List<ActionsTabPrograms> prg = new List<ActionsTabPrograms>();
                foreach (var program in entities.Programs.Where(x=>x.pgProgramName.StartsWith("_ActionsTab")&& x.pgIsActive==true).ToList())
                {
                    var programDTO = new ActionsTabPrograms()
                    {
                        pgId = program.pgId,
                        pgProgramName = program.pgProgramName
                    };
                    prg.Add(programDTO);
                }
                return JsonConvert.SerializeObject(prg);
            }
            catch (Exception exc)
            {
                logger.Error("Error occurred in GetActionTabScripts with exception: " + exc);
            }
            return null;
        }

        /// <summary>
        /// An encode of 0 returns null. The request tracking entry is written before the enquiry is
        /// looked up, so even an unknown reference gets a request record.
        /// </summary>
        public string CreateDuplicateEnquiries(int encode,int count, int programId,string userName)
        {
            var logger = LogManager.GetLogger("ScriptsLog");
            logger.Info("Entered into CreateDuplicateEnquiries Method");
            try
            {
                if (encode!=0)
                {
                    var entities = new velbeVoEntities();
                    InsertTrackingEntryForDuplicateRequest(encode, count,userName);
                    var encodeExists =  entities.Enquiries.FirstOrDefault(x => x.enCode == encode);
                    var token = System.Configuration.ConfigurationManager.AppSettings["Token"];
                    if (encodeExists != null)
                    {
                        var enquiriesList =
                            new DuplicateEnquiryCreationController().DuplicateEnquiries(encode, count, token, userName);
                        // An empty result from the duplicator is reported as "Invalid Enquiry
                        // Reference", the same answer as a missing enquiry.
                        if (!string.IsNullOrEmpty(enquiriesList))
                        {
                            PostDuplicateTrackingEntry(enquiriesList, encode, count, userName);
                            return "Success";
                        }
                    }

                    return "Invalid Enquiry Reference";
                }
            }
            catch (Exception exc)
            {
                logger.Error("Error occurred in CreateDuplicateEnquiries with exception: " + exc);
            }
            return null;
        }

        /// <summary>
        /// This action only requires an authenticated user and has no admin role check. The script
        /// is chosen through the first query row of programId.
        /// </summary>
        [Authorize]
        public void RunScriptFromActionsTab(int encode, int programId,int propertyId)
        {
            var logger = LogManager.GetLogger("ScriptsLog");
            logger.Info("Entered into RunScriptFromActionsTab");
            try
            {
                using (velbeVoEntities entities = new velbeVoLazyDisabledEntities())
                {
                    var programQuery = entities.ProgramQueries.FirstOrDefault(x => x.pqProgramId == programId);
                    var enquiry = entities.Enquiries.FirstOrDefault(x => x.enCode == encode);
                    if (programQuery != null && enquiry != null)
                    {
                        // pqIsRunning is saved before the engine starts, and it is reset only when
                        // the engine returns a context. On a null context it stays true.
                        programQuery.pqIsRunning = true;
                        entities.SaveChanges();
                        var program = entities.Programs.Find(programQuery.pqProgramId);
                        logger.Info("Executing scripts from actions tab for enquiry ref: " + enquiry.enCode);
                        if (program != null)
                        {
                            HttpCookie aCookieuser = Request.Cookies["UserName"];
                            if (aCookieuser != null)
                            {
                                var loggedInUser = Server.HtmlEncode(aCookieuser.Values[0]);
                                var nextRunDate = programQuery.pqNextRunDate ?? DateTime.MinValue;
                                var allEnquiries = entities.Enquiries;
                                var scriptContext = new ScriptContext
                                {
                                    ProgramId = programId,
                                    CurrentProgramQuery = programQuery,
                                    NextRunDate = nextRunDate,
                                    VelbeVoEntities = entities,
                                    ProgramName = program.pgProgramName,
                                    LoggedInUser = loggedInUser,
                                    AllEnquiries = allEnquiries,
                                    IsActionTabScript = true,
                                    PropertyId = propertyId,
                                    VelbevoRef = encode
                                };
                                // Narrowing the queryable to the one enquiry keeps an action-tab
                                // script from acting on any other enquiry. The filter is still
                                // composed into the query, not run in memory.
                                scriptContext.AllEnquiries =
                                    scriptContext.AllEnquiries.Where(x => x.enCode == enquiry.enCode);
                                logger.Info("started executing the script " + scriptContext.ProgramName + " in RunScriptFromActionsTab method at " + DateTime.UtcNow.ToString("dd MMM yyyy HH:mm:ss"));
                                var engine = new ScriptEngineService();
                                // The property name is null when no property has this code. The
                                // ToUpper call in SaveToTrackingEntries then throws and is caught
                                // there, so the tracking row is skipped but the script still runs.
                                var property = entities.Properties.FirstOrDefault(x => x.prPropertyCode == propertyId)?.prName;
                                // The tracking entry is written before execution, so it exists
                                // even when the script later fails.
                                SaveToTrackingEntries(scriptContext,property);
                                scriptContext = engine.ExecuteAutomatedJobs(programQuery.pqQuery,scriptContext);
                                if (scriptContext != null)
                                {
                                    // Clearing IsActionTabScript leaves the returned context in
                                    // the same state a scheduled run would see.
                                    scriptContext.IsActionTabScript = false;
                                    programQuery.pqIsRunning = false;
                                    if (scriptContext.CanExecutableNow)
                                    {
                                        SaveAuditRecord(scriptContext.ProgramId, scriptContext.Message);
                                        programQuery.pqNextRunDate = scriptContext.UpdatedNextRunDate;
                                    }
                                    entities.SaveChanges();
                                }
                                logger.Info("Finished executing the script "+scriptContext?.ProgramName+ " in ResolveQuery method at " + DateTime.UtcNow.ToString("dd MMM yyyy HH:mm:ss"));
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                logger.Error("Error occurred in RunScriptFromActionsTab method with exception: " + exc);
            }
        }

        private void SaveToTrackingEntries(ScriptContext scriptContext,string propertyname)
        {
            var logger = LogManager.GetLogger("ScriptsLog");
            if (scriptContext != null)
            {
                using (velbeVoEntities entities = new velbeVoEntities())
                {
                    // The "Auto User" fallback is written back onto the context, so the script
                    // that runs next also sees it.
                    if (scriptContext.LoggedInUser == null)
                        scriptContext.LoggedInUser = "Auto User";
                    logger.Info("loggedin user in SaveToTrackingEntries is: " + scriptContext.LoggedInUser);
                    logger.Info("program name is: " + scriptContext.ProgramName);
                    try
                    {
                        logger.Info("Entered into SaveToTrackingEntries for enquiry " + scriptContext.VelbevoRef);
                        // The row stamps the local date and an "HH:mm" local time, while the
                        // description carries UTC time.
                        TrackingRecord trackingRec = new TrackingRecord
                        {
                            trenCode = scriptContext.VelbevoRef,
                            trStatus = "L",
                            trDateStamp = DateTime.Today,
                            trTimeStamp = DateTime.Now.ToString("HH:mm"),
                            trUserCode = scriptContext.LoggedInUser,
                            trDescription =
                                scriptContext.LoggedInUser + " executed script " + scriptContext.ProgramName.ToUpper() +
                                " with property " + propertyname.ToUpper() + " at " +
                                DateTime.UtcNow.ToString("dd MMM yyyy HH:mm") + " UTC"
                        };
                        entities.TrackingRecords.Add(trackingRec);
                        entities.SaveChanges();
                    }
                    catch (Exception exc)
                    {
                        logger.Error("Error occurred in SaveToTrackingEntries with exception: " + exc);
                    }
                }
            }
        }

        /// <summary>
        /// Writes a tracking row for the request itself, before any duplicate is created.
        /// </summary>
        [NonAction]
        public void InsertTrackingEntryForDuplicateRequest(int enCode, int duplicatesCount,string userName)
        {
            var logger = LogManager.GetLogger("ScriptsLog");
            logger.Info("Entered into CreateDuplicateEnquiries Method");
            try
            {
                var entities = new velbeVoEntities();
                logger.Info("Entered into InsertTrackingEntryForDuplicateRequest with enqref: "+enCode+" duplicates count "+ duplicatesCount+ " userName: "+ userName);
                var trackingRecord = new TrackingRecord
                {
                    trenCode = enCode,
                    trStatus = "L",
                    trDateStamp = DateTime.Today,
                    trTimeStamp = DateTime.Now.ToString("HH:mm"),
                    trUserCode = userName,
                    trDescription = userName+" requested "+ duplicatesCount+" duplicates of this enquiry at "+DateTime.UtcNow.ToString("dd MMM yyyy HH:mm")+" UTC"
                };
                entities.TrackingRecords.Add(trackingRecord);
                entities.SaveChanges();
            }
            catch (Exception exc)
            {
                logger.Error("Error occurred in InsertTrackingEntryForDuplicateRequest with exception: " + exc);
            }
        }
        /// <summary>
        /// The enquiries string is placed in the description exactly as the duplicator returned it.
        /// </summary>
        [NonAction]
        public void PostDuplicateTrackingEntry(string enquiries, int enCode, int count, string userName)
        {
            var logger = LogManager.GetLogger("ScriptsLog");
            logger.Info("Entered into CreateDuplicateEnquiries Method");
            try
            {
                var entities = new velbeVoEntities();
                var trackingRecord = new TrackingRecord
                {
                    trenCode = enCode,
                    trStatus = "L",
                    trDateStamp = DateTime.Today,
                    trTimeStamp = DateTime.Now.ToString("HH:mm"),
                    trUserCode = userName,
                    trDescription = count+" duplicates were created with enquiry reference numbers "+ enquiries+ " by "+ userName
                };
                entities.TrackingRecords.Add(trackingRecord);
                entities.SaveChanges();
            }
            catch (Exception exc)
            {
                logger.Error("Error occurred in PostDuplicateTrackingEntry with exception: " + exc);
            }
        }
    }
}

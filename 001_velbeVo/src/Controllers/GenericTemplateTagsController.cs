using velbeVo.Common;
using velbeVo.Dal;
using velbeVo.Dal.Models;
using velbeVo.Dal.Services;
using velbeVo.Entities;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Net;
using System.Web;
using System.Web.Mvc;

namespace velbeVo.Controllers
{
  /// <summary>
  /// CRUD for generic template tags. On top of [Authorize], each action also checks the "Role"
  /// cookie for Admin or SuperAdmin.
  /// </summary>
  [Authorize]
  public class GenericTemplateTagsController : Controller
  {
    //
    // GET: //GenericTemplateTags 
    public ActionResult Index()
    {
      try
      {
        LoggingManager.Info("ApartmentTypes List");
        // With no Role cookie this falls through to View() with no model, while a cookie with
        // another role redirects to login.
        using (velbeVoEntities dbContext = new velbeVoLazyDisabledEntities())
        {
          HttpCookie CheckCookie = Request.Cookies["Role"];
          if (CheckCookie != null)
          {
            string RoleId = Server.HtmlEncode(CheckCookie.Values[0]);
            if (RoleId == "Admin" || RoleId == "SuperAdmin")
            {
              List<GenericTemplatetag> GenericTemplateTag = dbContext.GenericTemplatetags.ToList();
              return View(GenericTemplateTag);
            }
            return RedirectToAction("Login", "Account");
          }
        }
      }
      catch (Exception ex)
      {
        LoggingManager.Error(ex);
      }
      return View();
    }

    /// <summary>
    /// Returns all tags ordered by gtTagName as JSON, or null on error.
    /// </summary>
    public string GetGenericTemplateTags()
    {
      try
      {
        LoggingManager.Debug("Entered into Get Availability Reasons Method");
        using (velbeVoEntities dbContext = new velbeVoLazyDisabledEntities())
        {
          List<GenericTemplatetag> list = dbContext.GenericTemplatetags.OrderBy(x => x.gtTagName).ToList();
          LoggingManager.Debug("Exiting from Get Availability Reasons Method");
          JsonConvert.SerializeObject(list);
          return JsonConvert.SerializeObject(list);
        }
      }
      catch (Exception ex)
      {
        LoggingManager.Error(ex);
      }
      return null;
    }

    /// <summary>
    /// ValidateInput(false) lets posted fields carry HTML markup, which gtHtml holds.
    /// </summary>
    [Authorize]
    [ValidateInput(false)]
    public ActionResult Create()
    {
      try
      {
        LoggingManager.Info("Create GenericTemplateTags");
        HttpCookie CheckCookie = Request.Cookies["Role"];
        if (CheckCookie != null)
        {
          string RoleId = Server.HtmlEncode(CheckCookie.Values[0]);
          if (RoleId == "Admin" || RoleId == "SuperAdmin")
          {
            GenericTemplatetag templateTags = new GenericTemplatetag();
            return View(templateTags);
          }
          return RedirectToAction("Login", "Account");
        }
      }
      catch (Exception ex)
      {
        LoggingManager.Error(ex);
      }
      return View();
    }

    /// <summary>
    /// The Bind list limits which properties model binding sets. A new column must be added here
    /// and in Edit to be saved.
    /// </summary>
    [Authorize]
    [HttpPost]
    [ValidateAntiForgeryToken]
    [ValidateInput(false)]
    public ActionResult Create([Bind(Include = "gtId,gtTagName,gtDescription,gtHtml,gtStatus,gtLanguage,gtLanguageCode")] GenericTemplatetag templateTag)
    {
      // The role is rechecked on POST before anything is written.
      if (!IsAdminCookie())
      {
        return RedirectToAction("Login", "Account");
      }
      if (ModelState.IsValid)
      {
        try
        {
          LoggingManager.Info("Create EmailTemplate");
          using (velbeVoEntities dbContext = new velbeVoLazyDisabledEntities())
          {
            dbContext.GenericTemplatetags.Add(templateTag);
            dbContext.SaveChanges();
            return RedirectToAction("Index");
          }
        }
        catch (Exception ex)
        {
          // Every save failure is reported as a duplicate description, whatever the real cause.
          ModelState.AddModelError("DuplicateError", "Cannot save, you are entering a duplicate description");
          LoggingManager.Error(ex);
          return View(templateTag);
        }
      }
      return View(templateTag);
    }

    public ActionResult Details(int? id)
    {
      if (id == null)
      {
        return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
      }
      try
      {
        LoggingManager.Debug("Availability Details of id: " + id);
        using (velbeVoEntities dbContext = new velbeVoLazyDisabledEntities())
        {
          HttpCookie CheckCookie = Request.Cookies["Role"];
          if (CheckCookie != null)
          {
            string RoleId = Server.HtmlEncode(CheckCookie.Values[0]);
            if (RoleId == "Admin" || RoleId == "SuperAdmin")
            {
              GenericTemplatetag templateTags = dbContext.GenericTemplatetags.Find(id);
              if (templateTags == null)
              {
                return HttpNotFound();
              }
              return View(templateTags);
            }
            return RedirectToAction("Login", "Account");
          }
        }
      }
      catch (Exception ex)
      {
        LoggingManager.Error(ex);
      }
      return View();
    }

    public ActionResult Edit(int? id)
    {
      if (id == null)
      {
        return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
      }
      try
      {
        LoggingManager.Info("Edit GenericTemplateTags of id: " + id);
        using (velbeVoEntities dbContext = new velbeVoLazyDisabledEntities())
        {
          HttpCookie CheckCookie = Request.Cookies["Role"];
          if (CheckCookie != null)
          {
            string RoleId = Server.HtmlEncode(CheckCookie.Values[0]);
            if (RoleId == "Admin" || RoleId == "SuperAdmin")
            {
              GenericTemplatetag templateTags = dbContext.GenericTemplatetags.Find(id);
              if (templateTags == null)
              {
                return HttpNotFound();
              }
              return View(templateTags);
            }
            return RedirectToAction("Login", "Account");
          }
        }
      }
      catch (Exception ex)
      {
        LoggingManager.Error(ex);
      }
      return View();
    }

    [HttpPost]
    [ValidateAntiForgeryToken]
    [ValidateInput(false)]
    public ActionResult Edit([Bind(Include = "gtId,gtTagName,gtDescription,gtHtml,gtStatus,gtLanguage,gtLanguageCode")] GenericTemplatetag templateTag)
    {
      if (!IsAdminCookie())
      {
        return RedirectToAction("Login", "Account");
      }
      if (ModelState.IsValid)
      {
        try
        {
          LoggingManager.Info("Edit GenericTemplateTags");
          using (velbeVoEntities dbContext = new velbeVoLazyDisabledEntities())
          {
            // Marking the posted object Modified writes every mapped column. Properties outside
            // the Bind list are saved with their default values.
            dbContext.Entry(templateTag).State = System.Data.Entity.EntityState.Modified;
            dbContext.SaveChanges();
            return RedirectToAction("Index");
          }
        }
        catch (Exception ex)
        {
          ModelState.AddModelError("DuplicateError", "Cannot save, you are entering a duplicate description");
          LoggingManager.Error(ex);
        }
        return View(templateTag);
      }
      return View(templateTag);
    }

    /// <summary>
    /// userCode picks whose email footer fills ##UserFooter##. An unknown user leaves it empty.
    /// </summary>
    public ActionResult Preview(int? id, string userCode)
    {
      if (id == null)
      {
        return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
      }
      try
      {
        LoggingManager.Info("GenericTemplateTag Preview of id: " + id);
        using (velbeVoEntities dbContext = new velbeVoLazyDisabledEntities())
        {
          HttpCookie CheckCookie = Request.Cookies["Role"];
          if (CheckCookie != null)
          {
            string RoleId = Server.HtmlEncode(CheckCookie.Values[0]);
            if (RoleId == "Admin" || RoleId == "SuperAdmin")
            {
              GenericTemplatetag templateTags = dbContext.GenericTemplatetags.Find(id);
              if (templateTags == null)
              {
                return HttpNotFound();
              }

              var userFooter = UserService.GetUserRecord(userCode);
              var email = "";
              if (userFooter != null)
              {
                email = userFooter.usEmailFooter;
              }

              // A null gtHtml becomes "" so the Replace calls below do not throw.
              string htmlHandled = templateTags.gtHtml ?? "";
              if (templateTags.gtDescription == "Terms and Conditions")
              {
                // "Terms and Conditions" is filled from the enquiry with the highest enCode whose
                // enProgress is not "40".
                var enquiry = dbContext.Enquiries.OrderByDescending(x => x.enCode).FirstOrDefault(x => x.enProgress != "40");
                if (enquiry != null)
                {
                  EnquiryTags tags = JsonConvert.DeserializeObject<EnquiryTags>(EnquiryDetails.GetAllEnquiryDetails(enquiry.enCode));
                  // Enquiry tags are substituted before the footer and date placeholders.
                  htmlHandled = EnquiryDetails.ReplaceEnquiryTags(templateTags.gtHtml, tags);
                }
              }

              htmlHandled = htmlHandled.Replace("##UserFooter##", email);
              // Dates use the server's local time and current culture formats.
              htmlHandled = htmlHandled.Replace("##TodayLong##", DateTime.Now.ToLongDateString());
              htmlHandled = htmlHandled.Replace("##TodayShort##", DateTime.Now.ToShortDateString());

              // Only the in-memory entity is changed. No SaveChanges runs, so the preview never
              // alters the stored template.
              templateTags.gtHtml = htmlHandled;
              return View(templateTags);
            }
            return RedirectToAction("Login", "Account");
          }
        }
      }
      catch (Exception ex)
      {
        LoggingManager.Error(ex);
      }
      return View();
    }

    [Authorize]
    public ActionResult Delete(int? id)
    {
      if (id == null)
      {
        return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
      }
      try
      {
        LoggingManager.Info("Delete EmailTemplate");
        using (velbeVoEntities dbContext = new velbeVoLazyDisabledEntities())
        {
          HttpCookie CheckCookie = Request.Cookies["Role"];
          if (CheckCookie != null)
          {
            string RoleId = Server.HtmlEncode(CheckCookie.Values[0]);
            if (RoleId == "Admin" || RoleId == "SuperAdmin")
            {
              GenericTemplatetag templateTag = dbContext.GenericTemplatetags.Find(id);
              if (templateTag == null)
              {
                return HttpNotFound();
              }
              return View(templateTag);
            }
          }
          // Unlike the other GET actions, a missing cookie here also redirects to login.
          return RedirectToAction("Login", "Account");
        }
      }
      catch (Exception ex)
      {
        LoggingManager.Error(ex);
      }
      return View();
    }

    /// <summary>
    /// Used by the POST actions to recheck the role before writing.
    /// </summary>
    private bool IsAdminCookie() => RoleCookie.IsOneOf(Request, "Admin", "SuperAdmin");

    [Authorize]
    [HttpPost, ActionName("Delete")]
    [ValidateAntiForgeryToken]
    public ActionResult DeleteConfirmed(int id)
    {
      if (!IsAdminCookie())
      {
        return RedirectToAction("Login", "Account");
      }
      try
      {
        LoggingManager.Info("DeleteConfirmed EmailTemplate of id: " + id);
        using (velbeVoEntities dbContext = new velbeVoLazyDisabledEntities())
        {
          // Find returns null for an unknown id, and Remove then throws. The exception is logged
          // and the user still lands on Index.
          GenericTemplatetag templateTag = dbContext.GenericTemplatetags.Find(id);
          dbContext.GenericTemplatetags.Remove(templateTag);
          dbContext.SaveChanges();
          return RedirectToAction("Index");
        }
      }
      catch (Exception ex)
      {
        LoggingManager.Error(ex);
      }
      return RedirectToAction("Index");
    }
  }
}

using velbeVo.Common;
using velbeVo.Dal;
using velbeVo.Dal.Models;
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
  /// CRUD for guest service reasons, gated by [Authorize] and by the "Role" cookie holding Admin or
  /// SuperAdmin.
  /// </summary>
  [Authorize]
  public class GuestServiceReasonController : Controller
  {
    //
    // GET: //guestservicereason 
    public ActionResult Index()
    {
      try
      {
        LoggingManager.Info("GuestServiceReason List");
        HttpCookie CheckCookie = Request.Cookies["Role"];
        if (CheckCookie != null)
        {
          string RoleId = Server.HtmlEncode(CheckCookie.Values[0]);
          if (RoleId == "Admin" || RoleId == "SuperAdmin")
          {
            return View();
          }
        }
      }
      catch (Exception ex)
      {
        LoggingManager.Error(ex);
      }
      return RedirectToAction("Login", "Account");
    }

    public string GetGuestServiceReason()
    {
      try
      {
        LoggingManager.Debug("Entered into GetGuestServiceReasons Method");
        using (velbeVoEntities dbContext = new velbeVoLazyDisabledEntities())
        {
          // Ordered by GsrId, so the JSON follows insertion order of the keys.
          List<GuestServiceReason> guestServiceReasons = dbContext.GuestServiceReasons.OrderBy(x => x.GsrId).ToList();
          LoggingManager.Debug("Exiting from GetBlackedEmails Method");
          return JsonConvert.SerializeObject(guestServiceReasons);
        }
      }
      catch (Exception ex)
      {
        // Null is returned to the caller when the query fails.
        LoggingManager.Error("Error occurred in GetGuestServiceReasons with exception: " + ex);
      }
      return null;
    }

    /// <summary>
    /// With no Role cookie the form is shown; a cookie with another role redirects to login.
    /// </summary>
    public ActionResult Create()
    {
      HttpCookie CheckCookie = Request.Cookies["Role"];
      if (CheckCookie != null)
      {
        string RoleId = Server.HtmlEncode(CheckCookie.Values[0]);
        if (RoleId == "Admin" || RoleId == "SuperAdmin")
        {
          return View();
        }
        return RedirectToAction("Login", "Account");
      }
      return View();
    }

    [HttpPost]
    [ValidateAntiForgeryToken]
    public ActionResult Create(GuestServiceReason guestServiceReason)
    {
      if (!IsAdminCookie())
      {
        return RedirectToAction("Login", "Account");
      }
      if (ModelState.IsValid)
      {
        try
        {
          LoggingManager.Debug("Create GuestServiceReason");
          using (velbeVoEntities dbContext = new velbeVoLazyDisabledEntities())
          {
            dbContext.GuestServiceReasons.Add(guestServiceReason);
            dbContext.SaveChanges();
          }
        }
        catch (Exception ex)
        {
          LoggingManager.Error(ex);
          // On failure the form is redisplayed with the entered values, but no model error is
          // added to explain it.
          return View(guestServiceReason);
        }
        return RedirectToAction("Index");
      }
      return View(guestServiceReason);
    }

    public ActionResult Details(int? id)
    {
      if (id == null)
      {
        return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
      }
      try
      {
        LoggingManager.Debug("GuestServiceReason Details of id: " + id);
        using (velbeVoEntities dbContext = new velbeVoLazyDisabledEntities())
        {
          HttpCookie CheckCookie = Request.Cookies["Role"];
          if (CheckCookie != null)
          {
            string RoleId = Server.HtmlEncode(CheckCookie.Values[0]);
            if (RoleId == "Admin" || RoleId == "SuperAdmin")
            {
              GuestServiceReason guestServiceReason = dbContext.GuestServiceReasons.Find(id);
              if (guestServiceReason == null)
              {
                return HttpNotFound();
              }
              return View(guestServiceReason);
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
        LoggingManager.Debug("Edit GuestServiceReason of id: " + id);
        using (velbeVoEntities dbContext = new velbeVoLazyDisabledEntities())
        {
          HttpCookie CheckCookie = Request.Cookies["Role"];
          if (CheckCookie != null)
          {
            string RoleId = Server.HtmlEncode(CheckCookie.Values[0]);
            if (RoleId == "Admin" || RoleId == "SuperAdmin")
            {
              GuestServiceReason guestServiceReason = dbContext.GuestServiceReasons.Find(id);
              if (guestServiceReason == null)
              {
                return HttpNotFound();
              }
              return View(guestServiceReason);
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
    public ActionResult Edit(GuestServiceReason guestServiceReason)
    {
      if (!IsAdminCookie())
      {
        return RedirectToAction("Login", "Account");
      }
      if (ModelState.IsValid)
      {
        try
        {
          LoggingManager.Debug("Edit GuestServiceReason");
          using (velbeVoEntities dbContext = new velbeVoLazyDisabledEntities())
          {
            // Attaching as Modified overwrites every column with the posted values, including any
            // the form did not send.
            dbContext.Entry(guestServiceReason).State = System.Data.Entity.EntityState.Modified;
            dbContext.SaveChanges();
          }
        }
        catch (Exception ex)
        {
          LoggingManager.Error(ex);
          return View(guestServiceReason);
        }
        return RedirectToAction("Index");
      }
      return View(guestServiceReason);
    }

    public ActionResult Delete(int? id)
    {
      if (id == null)
      {
        return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
      }
      try
      {
        LoggingManager.Debug("Delete GuestServiceReason");
        using (velbeVoEntities dbContext = new velbeVoLazyDisabledEntities())
        {
          HttpCookie CheckCookie = Request.Cookies["Role"];
          if (CheckCookie != null)
          {
            string RoleId = Server.HtmlEncode(CheckCookie.Values[0]);
            if (RoleId == "Admin" || RoleId == "SuperAdmin")
            {
              GuestServiceReason guestServiceReason = dbContext.GuestServiceReasons.Find(id);
              if (guestServiceReason == null)
              {
                return HttpNotFound();
              }
              return View(guestServiceReason);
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
        LoggingManager.Debug("DeleteConfirmed GuestServiceReason of id: " + id);
        using (velbeVoEntities dbContext = new velbeVoLazyDisabledEntities())
        {
          GuestServiceReason guestServiceReason = dbContext.GuestServiceReasons.Find(id);
          // An unknown id is tolerated: SaveChanges runs with nothing pending and the user is sent
          // to Index.
          if (guestServiceReason != null)
          {
            dbContext.GuestServiceReasons.Remove(guestServiceReason);
          }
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

    /// <summary>
    /// Shared role check for the POST actions.
    /// </summary>
    private bool IsAdminCookie() => RoleCookie.IsOneOf(Request, "Admin", "SuperAdmin");
  }
}

/*
 * Marks due enquiries and re-indexes them. Run calls WarningThroughColorCoding, which opens a new
 * velbeVoEntities context and loads each enquiry whose arrival date is today, whose next action
 * time has passed, or whose manual status is "Email In". Enquiries with progress 70, 40, 50 or 60
 * are left out. Each match gets progress "70", and a due "LINK SENT" status becomes "Call the
 * Client". The enquiry is then saved by itself and passed to SolrService.AddEnquiry, and a failure
 * is logged and the entity reloaded. BookingFormReceivedEnquiries uses the same save-then-index
 * step for link-sent and call-the-client enquiries.
 */
namespace velbeVo.WindowsService.Services
{
	using System;
	using System.Linq;

	using velbeVo.Common;
	using velbeVo.ContinuousService.Common.Entities;
	using velbeVo.Dal.Models;
	using velbeVo.SearchLibrary.Solr.Entities;

	using CommonServiceLocator;

	using SolrNet;

	public class ColorCodingService
	{
		/// <summary>
		/// Resolved again from the global ServiceLocator on every pass of each loop.
		/// </summary>
		private ISolrOperations<EnquirySolrEntity>? _solr;
		public void Run()
		{
			WarningThroughColorCoding();
		}
		private void WarningThroughColorCoding()
		{
			LoggingManager.Info("Entered into WarningThroughColorCoding Method");
			var velbeVoDb = new velbeVoEntities();
			// today is midnight of the current date, so the equality test matches only arrival
			// values stored with a zero time part.
			DateTime today = DateTime
								.Today;
			DateTime currentTime = DateTime.Now;
			// Because matched enquiries are set to progress "70" and "70" is excluded, an enquiry
			// handled once is not picked again unless its progress changes.
			var enquiries = velbeVoDb.Enquiries.Where(enquiry => (enquiry.enEDDateOfArrival == today || enquiry.enEDDateNextAction <= currentTime || enquiry.enManualStatus == "Email In") && 
			enquiry.enProgress != "70" && 
			enquiry.enProgress != "40" && 
			enquiry.enProgress != "50" &&
			enquiry.enProgress != "60")
				.ToList();
			LoggingManager.Info("Enquiries with arrival date equal to todays date and next action date greater than todays date count: " + enquiries.Count.ToString());
			if (enquiries.Any())
			{
				int counter = 1;
				foreach (var enquiry in enquiries)
				{
					try
					{
						LoggingManager.Info("Enquiry Reference :" + enquiry.enCode.ToString());
						// Progress is set before the status check, so it changes even when the
						// manual status is blank.
						enquiry.enProgress = "70";
						if (!string.IsNullOrWhiteSpace(enquiry.enManualStatus))
						{
							// ToUpper makes the match case-insensitive: "Link Sent" with a past
							// next-action time becomes "Call the Client".
							if (enquiry.enEDDateNextAction <= currentTime &&
								enquiry.enManualStatus.ToUpper() == "LINK SENT")
							{
								enquiry.enManualStatus = "Call the Client";
							}
						}
						// Saving per enquiry means a failure here affects only this enquiry and
						// skips its indexing below.
						velbeVoDb.SaveChanges();
						_solr = ServiceLocator
							.Current
							.GetInstance<ISolrOperations<EnquirySolrEntity>>();
												SolrService enquirySolr = new();
						enquirySolr.AddEnquiry(enquiry.enCode);
						// Post-increment logs 1 for the first success; an exception earlier in the
						// block skips this line, so the counter tracks successful updates only.
						LoggingManager.Info("Updated " + counter++ + " times");
					}
					catch (Exception ex)
					{
						LoggingManager.Error("Error occurred while applying ColorCoding for enquiry: " + enquiry.enCode.ToString() + "is" + ex);
						try
						{
							// Reload restores database values, so this enquiry's failed changes
							// are not retried by the next iteration's SaveChanges on the shared
							// context.
							velbeVoDb.Entry(enquiry).Reload();
						}
						catch (Exception reloadEx)
						{
							LoggingManager.Error("Error occurred while reloading enquiry: " + enquiry.enCode.ToString() + "is" + reloadEx);
						}
					}
				}
			}
			LoggingManager.Info("Exited from WarningThroughColorCoding Method");
		}
		private void BookingFormReceivedEnquiries()
		{
			LoggingManager.Info("Entered into BookingFormReceived Enquiries Method");
			var velbeVoDb = new velbeVoEntities();
			// Matches manual status case-insensitively against "LINK SENT" or "CALL THE CLIENT".
			var enquiries = velbeVoDb.Enquiries
				.Where(x => x.enManualStatus.ToUpper() == "LINK SENT" ||
							x.enManualStatus.ToUpper() == "CALL THE CLIENT")
				.ToList();
			if (enquiries.Any())
			{
				foreach (var enquiry in enquiries)
				{
					try
					{
						LoggingManager.Info("Enquiry Reference :" + enquiry.enCode.ToString());
						// Counts emails linked through velbeVoEnquiryID whose subject contains
						// "BOOKING CONFIRMATION" in any letter case.
						var count = velbeVoDb.Emails
							.Where(x => x.velbeVoEnquiryID == enquiry.enCode &&
							x.Subject.ToUpper().Contains("BOOKING CONFIRMATION"))
							.ToList()
							.Count;
						velbeVoDb.SaveChanges();
						_solr = ServiceLocator
							.Current
							.GetInstance<ISolrOperations<EnquirySolrEntity>>();

						  SolrService enquirySolr = new();
						// Each matched enquiry is re-added to the index whatever the count above
						// is.
						enquirySolr.AddEnquiry(enquiry.enCode);
					}
					catch (Exception ex)
					{
						LoggingManager.Error("Error occurred while applying ColorCoding for enquiry: " + enquiry.enCode.ToString() + "is" + ex);
					}

				}
			}
			LoggingManager.Info("Exited from BookingFormReceived Enquiries Method");
		}
	}
}

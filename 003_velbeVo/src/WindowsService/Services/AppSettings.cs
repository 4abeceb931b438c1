/*
 * Exposes configuration values read once from the application's appSettings section, when the
 * class is first used. The null-forgiving operator only silences compiler warnings: a missing key
 * still yields null. The fields are public static and not readonly, so any code can reassign them
 * for the whole process.
 */
using System.Configuration;
namespace velbeVo.WindowsService.Services
{
	public class AppSettings
	{
		/// <summary>
		/// Evaluated in the static initializer; changes to the config file after first access are
		/// not picked up.
		/// </summary>
		public static string StrEmailExchangeEmail = ConfigurationManager.AppSettings["email"]!;
		public static string StrEmailExchangePassword = ConfigurationManager.AppSettings["password"]!;
		public static string StrDefaultEmailAddress = ConfigurationManager.AppSettings["defaultEmailAddress"]!;
		public static string StrDefaultFromEmailAddress = ConfigurationManager.AppSettings["FromAddressForAssigneeEmail"]!;
		public static string StrNoReplyEmailAddress = ConfigurationManager.AppSettings["NoReplyFromAddress"]!;
		public static string StreTrakUrl = ConfigurationManager.AppSettings["velbeVoUrl"]!;
		public static string StrPDFUserName = ConfigurationManager.AppSettings["PdfUserName"]!;
		public static string StrPDFKey = ConfigurationManager.AppSettings["PdfKey"]!;
		public static string StrNoReplyEmail = ConfigurationManager.AppSettings["noReplyEmail"]!;
		public static string StrNoReplyPassword = ConfigurationManager.AppSettings["noReplyPassword"]!;
	}
}

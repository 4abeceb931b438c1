/*
 * Sends queued emails stored in a SQL Server table through Exchange Web Services, then records
 * each sent email and deletes it from the queue. SendEmails first builds and tests the Exchange
 * connection, then reads every eligible queue row in turn. For each row it chooses the sending
 * account, adds recipients and attachments, sends, and writes rows for the sent email, its
 * attachments and its tracking records. A row that fails has its failure count raised through
 * InsertFailureCount and stays queued. The shared _exchangeService is created by
 * InitializeExchangeService and has its credentials replaced for every row, so it must exist
 * before the loop starts.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.IO;
using velbeVo.Dal.Models;
using LoggingManager = velbeVo.Common.LoggingManager;
using EmailCommon = velbeVo.Common.EmailCommon;
using AppSettings = velbeVo.WindowsService.Services.AppSettings;
using Retry = velbeVo.WindowsService.Services.Retry;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Blob;
using Microsoft.WindowsAzure.Storage.File;
using Microsoft.Exchange.WebServices.Data;


namespace velbeVo.ContinuousService.Common.Services
{
    /// <summary>
    /// Keeps two pieces of shared state, the Exchange service and the storage account. Each call to
    /// SendEmails replaces the service before it uses it.
    /// </summary>
    public class EmailSender
    {
        /// <summary>
        /// Assigned only by GetStorageAccount, which also returns the parsed account.
        /// </summary>
        private CloudStorageAccount _storageAccount;
        /// <summary>
        /// Set by InitializeExchangeService. Every queued row then overwrites its Credentials
        /// before that row's message is sent, so one row's account choice does not carry over to
        /// the next.
        /// </summary>
        private ExchangeService _exchangeService;

        /// <summary>
        /// Processes the whole queue in one pass and deletes the rows it sent at the end. A failure
        /// while reading or sending one row is caught inside the loop, so the remaining rows are
        /// still tried.
        /// </summary>
        public void SendEmails()
        {
            LoggingManager.Info("SendEmails: ping at ..." + DateTime.Now.ToString("h:mm:ss tt"));
            
            try
            {
                // Binding the mailbox root forces a real round trip, so the credentials and the
                // service URL are proven before any queued row is read. Both the service setup and
                // the bind are retried up to 50 times, 1 ms apart. If every attempt fails, control
                // jumps to the outermost catch, which writes a marker file, and no email is
                // processed in this run. InitializeExchangeService also stores the service in
                // _exchangeService, and every EmailMessage below is created on that
                // stored instance.
                Retry.Do(() => Folder.Bind(Retry.Do(InitializeExchangeService, TimeSpan.FromMilliseconds(1), 50), WellKnownFolderName.MsgFolderRoot), TimeSpan.FromMilliseconds(1), 50).Load();

                try
                {
                    // Reads the "velbeVoSQLConn" connection string. The same string is reused
                    // below to open separate connections for the Emails and TrackingRecords
                    // inserts.
                    var strCon = ConfigurationManager.ConnectionStrings["velbeVoSQLConn"].ConnectionString;
                    // This connection holds the open reader for the whole loop and is later reused
                    // for the DELETE statements. That is why the reader must be closed before
                    // those statements run.
                    using var con = new SqlConnection(strCon);
                    con.Open();
                    LoggingManager.Info("Starting email Send " + DateTime.Now.ToString("h:mm:ss tt"));
                    // Picks queued, non-draft rows whose failure count is null or below 15.
                    // InsertFailureCount adds one per failed pass, so a row stops being picked
                    // once it has failed 15 times. For example, a count of 14 that fails again
                    // becomes 15 and is excluded from then on. NOLOCK reads the table without
                    // waiting on other writers' locks.
                    var cmd = new SqlCommand("SELECT *  FROM EmailSend  WITH(NOLOCK) WHERE seDraft = 0  AND (seFailureCount < 15 OR seFailureCount IS NULL)", con);
                    using var rdr = cmd.ExecuteReader();
                    // Collects the IDs of rows that were sent successfully in this pass. Only
                    // these rows are deleted once the reader is closed.
                    var ids = new List<String>();
                    string attachmentCount = "";
                    // Declared outside the loop, so it keeps its value between rows. If reading
                    // the ID of a row throws, the catch at the bottom of the loop raises the count
                    // of the previous row's ID, or of ID 0 on the first row.
                    int emailSendId = 0;
                    int actualCount = 0;
                    LoggingManager.Info("SELECT *  FROM EmailSend command text: " + cmd.CommandText);
                    if (rdr.HasRows)
                    {
                        while (rdr.Read())
                        {
                            try
                            {
                                LoggingManager.Info("Reading email properties at " + DateTime.Now.ToString("h:mm:ss tt"));
                                emailSendId = Convert.ToInt32(rdr["ID"]);
                                LoggingManager.Info("Email ID " + emailSendId.ToString());
                                var strDisplayTo = rdr["seDisplayTo"].ToString();
                                LoggingManager.Info("strDisplayTo: " + strDisplayTo);
                                var strSentTo = rdr["seTo"].ToString();
                                LoggingManager.Info("strSentTo: " + strSentTo);
                                var strSentToCc = rdr["seCC"].ToString();
                                var strSentToBcc = rdr["seBCC"].ToString();
                                var strSubject = rdr["seSubject"].ToString();
                                LoggingManager.Info("strSubject: " + strSubject);
                                var strMessage = rdr["seBody"].ToString();
                                string strCameFrom = rdr["seFrom"].ToString();
                                LoggingManager.Info("strFrom: " + strCameFrom);
                                var strEnquiryId = rdr["seEnquiryRef"].ToString();
                                // Default display sender. It is recorded as DisplayFrom in the
                                // Emails row unless one of the two special senders below replaces
                                // it.
                                string strDallaviaDisplayFrom = "velbevo@lettings-office.example";
                                LoggingManager.Info("Receiver Address: " + strSentTo);
                                // Today's date, used as the next-action date when the row requires
                                // action.
                                var dateNow = DateTime.Now.Date;
                                // Local time plus two hours, formatted like "11:15 AM" for a
                                // current time of 9:15 AM. It is written as the next-action time
                                // of the action tracking record.
                                var timeNow = DateTime.Now.AddHours(2).ToString("h:mm tt");
                                LoggingManager.Info("InitializeExchangeService");
                                LoggingManager.Info("Email Subject is: " + strSubject + " at " + DateTime.UtcNow.ToString("dd MMM yyyy HH:mm:ss"));
                                // The message is bound to the shared service. The credentials
                                // assigned just below decide which mailbox sends it.
                                var email = new EmailMessage(_exchangeService);
                                // Two specific sender values each switch to their own account and
                                // keep the queued sender as the display sender. The no-reply
                                // account comes from AppSettings. The unattended account reads its
                                // user and password directly from the appSettings keys
                                // "DontReplyEmail" and "DontReplyPassword".
                                if (strCameFrom == "no_reply@noreply-mailer.example")
                                {
                                    _exchangeService.Credentials = new WebCredentials(AppSettings.StrNoReplyEmail, AppSettings.StrNoReplyPassword);
                                    strDallaviaDisplayFrom = strCameFrom;
                                }
                                else if (strCameFrom == "unattendedmailbox@unattended-mailbox.example")
                                {
                                    var strdontReplyEmail = ConfigurationManager.AppSettings["DontReplyEmail"];
                                    var strdontReplyPassword = ConfigurationManager.AppSettings["DontReplyPassword"];

                                    _exchangeService.Credentials = new WebCredentials(strdontReplyEmail, strdontReplyPassword);
                                    strDallaviaDisplayFrom = strCameFrom;
                                }
                                else
                                {
                                    // Any other sender is sent from, and shown as, the configured
                                    // default account. strDallaviaDisplayFrom then keeps its
                                    // initial value.
                                    _exchangeService.Credentials = new WebCredentials(AppSettings.StrEmailExchangeEmail, AppSettings.StrEmailExchangePassword);
                                    strCameFrom = AppSettings.StrEmailExchangeEmail;
                                }
                                
                                // The To field is a comma-separated list, and empty pieces are
                                // dropped. For example, "a,b,,c" adds three recipients. Pieces are
                                // not trimmed, so any spaces after commas stay in the address
                                // strings.
                                foreach (var strTo in strSentTo.Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries))
                                {
                                    LoggingManager.Info("Receiver Address loop");
                                    email.ToRecipients.Add(strTo);
                                }
                                // CC is skipped when the column is empty or holds the literal text
                                // "null". A database NULL reads as an empty string through
                                // ToString, so it is skipped too.
                                if (!String.IsNullOrEmpty(strSentToCc) && strSentToCc != "null")
                                {
                                    foreach (var strSentCcTo in strSentToCc.Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries))
                                    {
                                        LoggingManager.Info("CC Address loop");
                                        email.CcRecipients.Add(strSentCcTo);
                                    }
                                }
                                // BCC follows the same rules as CC: comma-separated, empty pieces
                                // dropped, and empty or literal "null" skipped.
                                if (!String.IsNullOrEmpty(strSentToBcc) && strSentToBcc != "null")
                                {
                                    foreach (var strSentBccTo in strSentToBcc.Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries))
                                    {
                                        email.BccRecipients.Add(strSentBccTo);
                                    }
                                }
                                // For the default branch, strCameFrom was replaced by the default
                                // Exchange account, so From matches the account whose credentials
                                // are set.
                                email.From = strCameFrom;
                                email.Subject = rdr["seSubject"].ToString();
                                email.Body = rdr["seBody"].ToString();
                                // seAttachments holds the expected number of attachment rows as
                                // text. It is compared below as a string against the real count.
                                attachmentCount = rdr["seAttachments"].ToString();
                                int seNr = Convert.ToInt32(rdr["ID"]);
                                // A new Entity Framework context is created for each row. It is
                                // used to count and load attachment rows and later to look up the
                                // inserted Emails ID.
                                var db = new velbeVoEntities();
                                // Treats a missing value as zero expected attachments. A database
                                // NULL arrives here as an empty string, so it also becomes "0".
                                if (String.IsNullOrEmpty(attachmentCount) || attachmentCount == null)
                                {
                                    attachmentCount = "0";
                                }
                                LoggingManager.Info("attachmentCount: " + attachmentCount);
                                actualCount =
                                    db.EmailSendAttachments.Count(
                                        x =>
                                            x.seID ==
                                            emailSendId);
                                // The comparison is a string comparison. A count of 2 matches "2"
                                // but would not match "02" or " 2". On a mismatch, the row's
                                // failure count goes up and the row is skipped without sending,
                                // which leaves it in the queue for a later pass.
                                if (actualCount.ToString() != attachmentCount)
                                {
                                    LoggingManager.Info("Adding failure count as attachments doesn't match");
                                    InsertFailureCount(emailSendId);
                                    continue;
                                }
                                // Loaded once and used twice: here to attach file contents, and
                                // after the send to copy the attachment rows into
                                // EmailAttachments.
                                var emailAttachments = db.EmailSendAttachments.Where(x => x.seID == seNr).ToList();
                                foreach (var attachment in emailAttachments)
                                {
                                    // An attachment that cannot be read is logged and left out.
                                    // The email is still sent without it.
                                    try
                                    {
                                        LoggingManager.Info("emailAttachments loop:");
                                        var fileName = attachment.seAttachmentsFileName;
                                        // If no stored file name exists, the name is taken from
                                        // the last segment of the full path.
                                        if (fileName == null)
                                        {
                                            fileName = Path.GetFileName(attachment.seAttachmentsFullPath);
                                        }
                                        if (!string.IsNullOrEmpty(fileName))
                                        {
                                            // Decodes a few percent escapes in a fixed order.
                                            // "%20" is replaced before "%25", so
                                            // "My%20File%23.pdf" becomes "My File#.pdf", while
                                            // "%2520" becomes "%20" rather than a space.
                                            fileName = fileName.Replace("%20", " ");
                                            fileName = fileName.Replace("%25", "%");
                                            fileName = fileName.Replace("%23", "#");
                                            fileName = fileName.Replace("%5E", "^");
                                            fileName = fileName.Replace("%7B", "{");
                                            fileName = fileName.Replace("%7D", "}");
                                            fileName = fileName.Replace("%5B", "[");
                                            fileName = fileName.Replace("%5D", "]");
                                            // The download address is the configured ImagePath
                                            // prefix followed by the decoded file name. The
                                            // decoded name is also used as the attachment's name
                                            // in the message.
                                            var fileUrl = ConfigurationManager.AppSettings["ImagePath"] + fileName;
                                            var fileContent = ReadDataFromUrl(fileUrl);
                                            email.Attachments.AddFileAttachment(fileName, fileContent);
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        LoggingManager.Error(ex);
                                    }
                                }

                                try
                                {
                                    try
                                    {
                                        LoggingManager.Info("Email send and save copy: ");
                                        // Save stores the message in the mailbox first.
                                        // SendAndSaveCopy then sends it and keeps a copy in the
                                        // sent items folder.
                                        email.Save();
                                        email.SendAndSaveCopy();

                                    }
                                    catch (Exception ex)
                                    {
                                        // An unsent row stays queued with one more failure, as
                                        // one with missing attachments does.
                                        InsertFailureCount(emailSendId);
                                        LoggingManager.Error(ex);
                                        continue;
                                    }
                                    // Everything from here runs only when the send did not throw.
                                    // A failed send continues to the next row above.
                                    LoggingManager.Info(email.From + "=>" + email.Subject);


                                    // Records the sent email in the Emails table. The insert uses
                                    // its own connection because the reader still occupies con.
                                    var strSql = "INSERT INTO Emails " +
                                                  "       (EmailID,Action,SentTo,CC,DisplayTo,DisplayFrom,CameFrom,Subject," +
                                                  "DateTimeReceived,Body,velbeVoEnquiryID)" +
                                                  " VALUES (@EmailID,@Action, @SentTo,@CC,@DisplayTo, @DisplayFrom,@CameFrom, @Subject," +
                                                  "@DateTimeReceived,@Body,@velbeVoEnquiryID)";
                                    LoggingManager.Info("INSERT INTO Emails");
                                    using (var conn = new SqlConnection(strCon))
                                    {
                                        using (var command = new SqlCommand())
                                        {
                                            command.Connection = conn;
                                            command.CommandText = strSql;
                                            // RandomStr returns an 11-character name with its dot
                                            // removed, so three calls give a 33-character random
                                            // key. That key identifies this Emails row and is
                                            // reused as trEmailID in the first tracking record.
                                            string strUid = RandomStr() + RandomStr() + RandomStr();
                                            command.Parameters.AddWithValue("@EmailID", strUid);
                                            command.Parameters.AddWithValue("@Action", "Sent");
                                            command.Parameters.AddWithValue("@SentTo", strSentTo);
                                            command.Parameters.AddWithValue("@CC", strSentToCc);
                                            command.Parameters.AddWithValue("@DisplayTo", strDisplayTo);
                                            command.Parameters.AddWithValue("@DisplayFrom", strDallaviaDisplayFrom);
                                            // CameFrom always records the default Exchange
                                            // account, whatever sending account was chosen for
                                            // this row.
                                            command.Parameters.AddWithValue("@CameFrom", AppSettings.StrEmailExchangeEmail);
                                            command.Parameters.AddWithValue("@Subject", strSubject);
                                            command.Parameters.AddWithValue("@DateTimeReceived", DateTime.Now);
                                            command.Parameters.AddWithValue("@Body", strMessage);
                                            command.Parameters.AddWithValue("@velbeVoEnquiryID", strEnquiryId);
                                            try
                                            {
                                                conn.Open();
                                                command.ExecuteNonQuery();
                                                // Finds the numeric ID of the row just inserted by
                                                // looking up its random key through Entity
                                                // Framework. If no row is found, reading ID throws,
                                                // and the catch below logs the message and skips the
                                                // attachment and tracking inserts.
                                                var insertedId = db.Emails.Where(x => x.EmailID == strUid).OrderByDescending(x => x.EmailID).FirstOrDefault().ID;
                                                LoggingManager.Debug("Inserted Email record Id:" + insertedId.ToString());
                                                // Copies each queue attachment row into
                                                // EmailAttachments under the new Emails ID. A
                                                // failure on one attachment is logged and does not
                                                // stop the others.
                                                foreach (var attachment in emailAttachments)
                                                {
                                                    try
                                                    {
                                                        var strSqlAttachments = "INSERT INTO EmailAttachments " +
                                                                                "(EmailID,AttachmentsFullPath,AttachmentsFileName)" +
                                                                                " VALUES (@EmailID,@AttachmentsFullPath,@AttachmentsFileName)";

                                                        using (var commandAtt = new SqlCommand())
                                                        {
                                                            // Reuses conn, which was opened for the Emails
                                                            // insert and is still open here.
                                                            commandAtt.Connection = conn;
                                                            commandAtt.CommandText = strSqlAttachments;
                                                            commandAtt.Parameters.AddWithValue("@EmailID", insertedId);
                                                            commandAtt.Parameters.AddWithValue("@AttachmentsFullPath", attachment.seAttachmentsFullPath);
                                                            commandAtt.Parameters.AddWithValue("@AttachmentsFileName",
                                                                attachment.seAttachmentsFileName);
                                                            commandAtt.ExecuteNonQuery();
                                                        }
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        LoggingManager.Error(ex);
                                                    }
                                                }

                                                // Writes a tracking record of type "ES" with status
                                                // "L" on a third connection. The record links the
                                                // enquiry to the sent email through the random key.
                                                strSql = "INSERT INTO TrackingRecords (" +
                                                         "                       trenCode," +
                                                         "                       trEmailID," +
                                                         "                       trStatus," +
                                                         "                       trDateStamp," +
                                                         "                       trTimeStamp," +
                                                         "                       trUserCode," +
                                                         "                       trType," +
                                                         "                       trDescription" +
                                                         " )" +
                                                         "                VALUES (" +
                                                         "                       @trenCode," +
                                                         "                       @trEmailID," +
                                                         "                       @trStatus," +
                                                         "                       @trDateStamp," +
                                                         "                       @trTimeStamp," +
                                                         "                       @trUserCode," +
                                                         "                       @trType," +
                                                         "                       @trDescription )";
                                                using (var connTr = new SqlConnection(strCon))
                                                {
                                                    using (var commandTr = new SqlCommand())
                                                    {
                                                        commandTr.Connection = connTr;
                                                        commandTr.CommandText = strSql;
                                                        // A blank enquiry reference is stored as a typed
                                                        // integer NULL. Otherwise the reference text is
                                                        // passed as it is.
                                                        if (!String.IsNullOrWhiteSpace(strEnquiryId))
                                                        {
                                                            commandTr.Parameters.AddWithValue("@trenCode", strEnquiryId);
                                                        }
                                                        else
                                                        {
                                                            commandTr.Parameters.Add("@trenCode", System.Data.SqlDbType.Int);
                                                            commandTr.Parameters["@trenCode"].Value = DBNull.Value;
                                                        }
                                                        commandTr.Parameters.AddWithValue("@trEmailID", strUid);
                                                        commandTr.Parameters.AddWithValue("@trStatus", "L");
                                                        commandTr.Parameters.AddWithValue("@trDateStamp",
                                                            DateTime.Now.Date);
                                                        commandTr.Parameters.AddWithValue("@trTimeStamp",
                                                            DateTime.Now.ToString("HH:mm"));
                                                        // The user code comes from the queue row's assigned
                                                        // user.
                                                        commandTr.Parameters.AddWithValue("@trUserCode",
                                                            rdr["seUserAssigned"].ToString());
                                                        commandTr.Parameters.AddWithValue("@trType", "ES");
                                                        commandTr.Parameters.AddWithValue("@trDescription",
                                                            "New email sent from velbeVo");
                                                        // Only a SqlException from this insert is caught
                                                        // here. It is logged, and the email still counts as
                                                        // sent.
                                                        try
                                                        {
                                                            connTr.Open();
                                                            commandTr.ExecuteNonQuery();
                                                        }
                                                        catch (SqlException exType)
                                                        {
                                                            LoggingManager.Error("SendEmail - Write TrackingRecord 1 FAILED:" +
                                                                                 exType + ":" + strEnquiryId + ":" + DateTime.Now.Date);
                                                            LoggingManager.Error(exType);
                                                        }
                                                    }
                                                    // A second tracking record, of type "AC" with user
                                                    // code "EMAIL", is written only when
                                                    // seActionRequired reads as the text "1". Its
                                                    // next-action date is today and its next-action time
                                                    // is two hours ahead.
                                                    if (rdr["seActionRequired"].ToString() == "1")
                                                    {
                                                        strSql = "INSERT INTO TrackingRecords (" +
                                                                     "                       trenCode," +
                                                                     "                       trEmailID," +
                                                                     "                       trStatus," +
                                                                     "                       trDateStamp," +
                                                                     "                       trTimeStamp," +
                                                                     "                       trUserCode," +
                                                                     "                       trType," +
                                                                     "                       trDescription," +
                                                                     "                       trNextActionDate," +
                                                                     "                       trNextActionTime" +
                                                                     " )" +
                                                                     "                VALUES (" +
                                                                     "                       @trenCode," +
                                                                     "                       @trEmailID," +
                                                                     "                       @trStatus," +
                                                                     "                       @trDateStamp," +
                                                                     "                       @trTimeStamp," +
                                                                     "                       @trUserCode," +
                                                                     "                       @trType," +
                                                                     "                       @trDescription,"+
                                                                     "                       @trNextActionDate,"+
                                                                     "                       @trNextActionTime )";
                                                        using (var connTrAction = new SqlConnection(strCon))
                                                        {
                                                            using (var commandTr = new SqlCommand())
                                                            {
                                                                commandTr.Connection = connTrAction;
                                                                commandTr.CommandText = strSql;
                                                                commandTr.Parameters.AddWithValue("@trUserCode", "EMAIL");
                                                                commandTr.Parameters.AddWithValue("@trType", "AC");
                                                                // The description uses today's long date and the
                                                                // current time plus two hours in 24-hour form, for
                                                                // example "14:30" when it is 12:30.
                                                                commandTr.Parameters.AddWithValue("@trDescription",
                                                                    "Assign to user by " + dateNow.ToLongDateString() + " " +
                                                                    DateTime.Now.AddHours(2).ToString("HH:mm"));
                                                                commandTr.Parameters.AddWithValue("@trNextActionDate", dateNow);
                                                                commandTr.Parameters.AddWithValue("@trNextActionTime", timeNow);
                                                                commandTr.Connection = connTrAction;
                                                                commandTr.CommandText = strSql;
                                                                commandTr.Parameters.AddWithValue("@trenCode", strEnquiryId);
                                                                // This record gets its own fresh random key rather
                                                                // than the Emails key strUid.
                                                                commandTr.Parameters.AddWithValue("@trEmailID", RandomStr() + RandomStr() + RandomStr());
                                                                commandTr.Parameters.AddWithValue("@trStatus", "L");
                                                                commandTr.Parameters.AddWithValue("@trDateStamp",
                                                                    DateTime.Now.Date);
                                                                commandTr.Parameters.AddWithValue("@trTimeStamp",
                                                                    DateTime.Now.ToString("HH:mm"));
                                                                // A SqlException here is logged without the
                                                                // exception object. Sending and deletion of the row
                                                                // are not affected.
                                                                try
                                                                {
                                                                    connTrAction.Open();
                                                                    commandTr.ExecuteNonQuery();
                                                                }
                                                                catch (SqlException exTypeA)
                                                                {
                                                                    LoggingManager.Error("SendEmail - Write TrackingRecord 2 action FAILED:" +
                                                                                         exTypeA + ":" + strEnquiryId);
                                                                }
                                                            }
                                                        }

                                                    }
                                                }

                                            }
                                            catch (Exception ex)
                                            {
                                                LoggingManager.Error(ex.Message);
                                            }
                                        }
                                    }
                                    ids.Add(rdr["ID"].ToString());//This capture email send in a list which will be used to delete  from the queue
                                    LoggingManager.Info("Adding ID to be deleted " + rdr["ID"]);
                                }
                                catch (SqlException ex)
                                {
                                    LoggingManager.Info("Write email Send Failed:" + ex +
                                                         ":" + strEnquiryId +
                                                         ":" + DateTime.Now.ToLongDateString() +
                                                         ":" + AppSettings.StrDefaultEmailAddress + " " + AppSettings.StrEmailExchangeEmail + ":" +
                                                         strSubject +
                                                         ":" + strMessage);
                                }
                            }
                            catch (Exception ex)
                            {
                                LoggingManager.Info("Failed reading EmailSend table" + ex);
                                InsertFailureCount(emailSendId);
                            }

                        }
                        // The reader must be closed before con can run the DELETE commands,
                        // because a connection supports only one open reader unless multiple
                        // result sets are enabled.
                        rdr.Close();
                        // Only the rows sent in this pass are deleted; a row skipped for its
                        // attachment count or not sent stays queued.
                        if (ids.Count > 0)
                        {
                            // The IDs are joined into an IN list. For example, IDs "12" and "15"
                            // give "IN(12,15)". Attachment rows are deleted before their EmailSend
                            // rows, and each DELETE has its own catch, so one failing does not
                            // stop the other.
                            var sqlDeleteAttachmentQuery = "DELETE FROM EmailSendAttachments WHERE seID  IN(" + string.Join(",", ids) + ");";
                            var delAttachmentcmd = new SqlCommand(sqlDeleteAttachmentQuery, con);
                            try
                            {
                                delAttachmentcmd.ExecuteNonQuery();
                            }
                            catch (Exception exDel)
                            {
                                LoggingManager.Error(exDel.Message);
                            }

                            var sqlDeleteEmailSendQuery = "DELETE FROM EmailSend WHERE ID  IN(" + string.Join(",", ids) + ");";
                            var delcmd = new SqlCommand(sqlDeleteEmailSendQuery, con);
                            try
                            {
                                delcmd.ExecuteNonQuery();
                            }
                            catch (Exception exDel)
                            {
                                LoggingManager.Error(exDel.Message);
                            }
                        }
                    }

                }
                catch (Exception ex)
                {
                    LoggingManager.Info("SQL Conmection fails " + ex);
                    LoggingManager.Error(ex.Message);
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Info("Loading Exchange root / folder tree " + ex);
                EmailCommon.CreateMarkerFileOnError(ex);
                LoggingManager.Error(ex.Message);
            }
            LoggingManager.Info(" Finished email send " + DateTime.Now.ToString("h:mm:ss tt"));
        }

        /// <summary>
        /// Adds one to a queue row's failure count: null becomes 1 and 3 becomes 4. It uses its own
        /// Entity Framework context, and any error is logged rather than thrown. If the ID matches
        /// no row, nothing is changed before SaveChanges runs.
        /// </summary>
        private void InsertFailureCount(int seId)
        {
            try
            {
                LoggingManager.Info("Entered InsertFailureCount Method ");
                var db = new velbeVoEntities();
                var emailSendrecord = db.EmailSends.FirstOrDefault(x => x.ID == seId);
                if (emailSendrecord != null)
                    if (emailSendrecord.seFailureCount == null)
                    {
                        emailSendrecord.seFailureCount = 1;
                    }
                    else
                    {
                        emailSendrecord.seFailureCount = emailSendrecord.seFailureCount + 1;
                    }
                db.SaveChanges();
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
            }
        }

        /// <summary>
        /// Builds an HTTPS storage connection string from the "StorageAccountName" and
        /// "StorageAccountAccessKey" settings, parses it, stores it in _storageAccount and returns
        /// it. Parse throws if the resulting string is not a valid account string.
        /// </summary>
        private CloudStorageAccount GetStorageAccount()
        {
            var accountName = ConfigurationManager.AppSettings["StorageAccountName"];
            var accountKey = ConfigurationManager.AppSettings["StorageAccountAccessKey"];
            var connectionString = @"DefaultEndpointsProtocol=https;AccountName=" + accountName + ";AccountKey=" +
                                   accountKey;
            _storageAccount = CloudStorageAccount.Parse(connectionString);
            return _storageAccount;
        }

        /// <summary>
        /// Downloads the bytes at the given URL with WebClient. When Path.GetFileName gives null,
        /// which happens for a null URL, it returns an empty array instead. Download errors are not
        /// caught here; the caller's attachment loop logs them.
        /// </summary>
        byte[] ReadDataFromUrl(string blobUrl)
        {
            string fileName = (Path.GetFileName(blobUrl));
            if (fileName != null)
            {
                fileName = fileName.Replace("%20", " ");
                fileName = fileName.Replace("%25", "%");
                fileName = fileName.Replace("%23", "#");
                fileName = fileName.Replace("%5E", "^");
                fileName = fileName.Replace("%7B", "{");
                fileName = fileName.Replace("%7D", "}");
                fileName = fileName.Replace("%5B", "[");
                fileName = fileName.Replace("%5D", "]");
                return new System.Net.WebClient().DownloadData(blobUrl);
            }

            return new byte[0];
        }

        /// <summary>
        /// Accepts a redirection only when its URL uses the https scheme. A string that cannot be
        /// parsed as a URI makes new Uri throw instead of returning false.
        /// </summary>
        private static bool RedirectionUrlValidationCallback(string redirectionUrl)
        {
            bool result = false;
            var redirectionUrlAsUri = new Uri(redirectionUrl);
            if (redirectionUrlAsUri.Scheme == "https")
            {
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Path.GetRandomFileName returns a random name of 8 characters, a dot and 3 characters.
        /// Removing the dot leaves 11 random characters.
        /// </summary>
        private static string RandomStr()
        {
            return Path.GetRandomFileName().Replace(".", "");
        }

        /// <summary>
        /// Creates a new service for Exchange 2007 SP1 using the default account's credentials,
        /// with tracing off, and stores it in _exchangeService before returning it. SendEmails
        /// calls it through Retry.Do, so each attempt replaces the field.
        /// </summary>
        ExchangeService InitializeExchangeService()
        {
            _exchangeService = new ExchangeService(ExchangeVersion.Exchange2007_SP1)
            {
                Credentials = new WebCredentials(AppSettings.StrEmailExchangeEmail, AppSettings.StrEmailExchangePassword),
                TraceEnabled = false,
                TraceFlags = TraceFlags.All
            };
            // The fixed EWS endpoint is assigned directly. The fallback address is used only if
            // this assignment throws AutodiscoverLocalException.
            try
            {
                _exchangeService.Url = new Uri("https://outlook.office365.com/EWS/Exchange.asmx");
            }
            catch (AutodiscoverLocalException)
            {
                _exchangeService.Url = new Uri("https://autodiscover.emailsrvr.com");
                LoggingManager.Info("Autodiscover...");
            }

            return (_exchangeService);
        }

        /// <summary>
        /// Cleans a file name, writes the bytes under ImagePath in the "emailattachments" folder,
        /// and saves the attachment row with the new name and paths. Because the method is async
        /// void, callers cannot await it or see its errors, and the empty catch discards every
        /// exception.
        /// </summary>
        private async void SaveFile(string fileName, byte[] file, EmailSendAttachment attachment, velbeVoEntities velbeVoEntities)
        {
            try
            {
                const string strFolder = "emailattachments";
                // Each character invalid in a file name becomes a space, "&" becomes "and", and
                // ".docx" is appended. For example, "Q&A/plan" becomes "QandA plan.docx".
                fileName = System.Text.RegularExpressions.Regex.Replace(fileName, "[" + System.Text.RegularExpressions.Regex.Escape(new string(Path.GetInvalidFileNameChars())) + "]", " ");
                fileName = fileName.Replace("&", "and");
                fileName = fileName + ".docx";
                var strPath = ConfigurationManager.AppSettings["ImagePath"] + strFolder + "/" + fileName;

                attachment.seAttachmentsRelativePath = strPath;
                attachment.seAttachmentsFileName = fileName;
                attachment.seAttachmentsFullPath = fileName;

                // Any existing file at the path is deleted first, so the new bytes replace it.
                if (File.Exists(strPath))
                {
                    File.Delete(strPath);
                }
                File.WriteAllBytes(strPath, file);

                velbeVoEntities.EmailSendAttachments.Add(attachment);
                await velbeVoEntities.SaveChangesAsync();
            }
            catch (Exception)
            {
            }
        }
    }
}

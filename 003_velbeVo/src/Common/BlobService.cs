using System;
using System.Collections.Generic;
using System.Configuration;
using System.Threading.Tasks;
using Microsoft.WindowsAzure.Storage.Auth;
using Microsoft.WindowsAzure.Storage.Blob;

namespace velbeVo.Common
{
    /// <summary>
    /// Stores attachments in the blob container that the ImagePath setting addresses, so that a
    /// stored file is read back from ImagePath followed by its name. The account's name and key
    /// come from the StorageAccountName and StorageAccountAccessKey settings; an ImagePath such as
    /// http://127.0.0.1:10000/devstoreaccount1/emailattachments/ names the local emulator.
    /// </summary>
    public class BlobService
    {
        /// <summary>
        /// Uploads each file under its own name, replacing a blob of that name, and returns the
        /// names stored. A file that fails is logged and left out of the result. emailId is the
        /// Emails row the files belong to (0 when none) and is only logged.
        /// </summary>
        public async Task<string[]> UploadReceivedAttachmentFromEmail(List<AttachementUploadModel> attachments, int emailId)
        {
            LoggingManager.Info("Uploading " + attachments.Count + " attachments of email " + emailId);
            var credentials = new StorageCredentials(ConfigurationManager.AppSettings["StorageAccountName"],
                ConfigurationManager.AppSettings["StorageAccountAccessKey"]);
            var container = new CloudBlobContainer(new Uri(ConfigurationManager.AppSettings["ImagePath"].TrimEnd('/')), credentials);
            // Stored files are read back by plain URL, so the container allows public reads.
            await container.CreateIfNotExistsAsync(BlobContainerPublicAccessType.Blob, null, null);
            var names = new List<string>();
            foreach (var attachment in attachments)
            {
                try
                {
                    var blob = container.GetBlockBlobReference(attachment.FileName);
                    var content = attachment.MemoryBytes.ToArray();
                    await blob.UploadFromByteArrayAsync(content, 0, content.Length);
                    names.Add(attachment.FileName);
                }
                catch (Exception ex)
                {
                    LoggingManager.Error(ex);
                }
            }

            return names.ToArray();
        }

        /// <summary>Stores one file under its name and waits until it is stored (or its failure is logged).</summary>
        public void Upload(string fileName, byte[] content)
        {
            var attachment = new AttachementUploadModel { FileName = fileName, MemoryBytes = new System.IO.MemoryStream(content) };
            Task.Run(() => UploadReceivedAttachmentFromEmail(new List<AttachementUploadModel> { attachment }, 0)).Wait();
        }
    }
}

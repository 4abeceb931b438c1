/*
 * Holds five plain data types with no behaviour beyond auto-properties: an attachment record with
 * a file path and name, the attribute set that User takes through its MetadataType attribute, a
 * one-field result row, an image description, and a named point with distance and coordinates.
 * Only UserMetaData carries attributes. DataAnnotations validation and MVC display read those
 * attributes when a User is validated or rendered.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace velbeVo.Dal.Models
{
    /// <summary>
    /// A file reference that pairs a stored path with a file name under an integer Id.
    /// </summary>
    public class EmailAttachmentEntity
    {
        public int Id { get; set; }
        public string PhysicalFilePath { get; set; }
        public string PhysicalFileName { get; set; }
    }

    /// <summary>
    /// Attribute template for User. Through the MetadataType link on User, each attribute here
    /// applies to the User property of the same name, so labels, required checks and length limits
    /// are changed here, not on User. Every property name here also exists on User. A name with no
    /// match there makes the DataAnnotations type descriptor throw when it reads this metadata, so
    /// a rename on User must be repeated here.
    /// </summary>
    public class UserMetaData
    {
        /// <summary>
        /// ScaffoldColumn(true) keeps the key in scaffolded views.
        /// </summary>
        [ScaffoldColumn(true)]
        public int usID { get; set; }
        /// <summary>
        /// Required rejects null, empty and whitespace-only text by default, and StringLength caps
        /// the value at 20 characters.
        /// </summary>
        [DisplayName("User Name")]
        [Required(ErrorMessage = "This property is mandatory")]
        [StringLength(20, ErrorMessage = "Must not exceed 8 characters")]
        public string usCode { get; set; }
        [DisplayName("Description")]
        [Required(ErrorMessage = "This property is mandatory")]
        [StringLength(255, ErrorMessage = "Must not exceed 25 characters")]
        public string usDescription { get; set; }
        [DisplayName("Status (L=Live, D=Deleted, I=Ignore)")]
        [Required(ErrorMessage = "This property is mandatory")]
        [StringLength(1, ErrorMessage = "Cannot be greater than 1 characters")]
        public string usStatus { get; set; }
        [DisplayName("First Name")]
        [StringLength(200, ErrorMessage = "Must not exceed 25 characters")]
        public string usFirstName { get; set; }
        [DisplayName("Last Name")]
        [StringLength(200, ErrorMessage = "Must not exceed 25 characters")]
        public string usLastName { get; set; }
        [DisplayName("Old Password")]
        [StringLength(100, ErrorMessage = "Must not exceed 25 characters")]
        public string usPassword { get; set; }
        [DisplayName("Office Telephone")]
        [StringLength(100, ErrorMessage = "Must not exceed 25 characters")]
        public string usTelephone1 { get; set; }
        [DisplayName("Office Mobile")]
        [StringLength(100, ErrorMessage = "Must not exceed 25 characters")]
        public string usTelephone2 { get; set; }
        [DisplayName("Home Telephone")]
        [StringLength(100, ErrorMessage = "Must not exceed 25 characters")]
        public string usHomeTelephone { get; set; }
        [DisplayName("Home Mobile")]
        [StringLength(100, ErrorMessage = "Must not exceed 25 characters")]
        public string usMobileTelephone { get; set; }
        [DisplayName("eMail Address")]
        [StringLength(100, ErrorMessage = "Must not exceed 50 characters")]
        public string usEmailAddress { get; set; }
        [DisplayName("Priviledge Level")]
        [StringLength(100, ErrorMessage = "Must not exceed 25 characters")]
        public string usPrivilegeLevel { get; set; }
        [DisplayName("Controller Refresh")]
        public int? usControllerRefresh { get; set; }
        [DisplayName("Buddy")]
        [StringLength(100, ErrorMessage = "Must not exceed 25 characters")]
        public string usBuddy { get; set; }
        /// <summary>
        /// Required on an int? makes null fail validation, while any integer value passes.
        /// </summary>
        [DisplayName("WhiteLabel")]
        [Required(ErrorMessage = "This property is mandatory")]
        public int? usWhiteLabel { get; set; }

        public virtual WhiteLabel WhiteLabel { get; set; }
    }

    /// <summary>
    /// A result row with one nullable count, which is null when no value is supplied.
    /// </summary>
    public class fivewin_repl_ClientsSearch_Result
    {
        public Nullable<int> clPreviousEnqs { get; set; }
    }

    public class Image
    {
        public string Name { get; set; }

        public string Url { get; set; }

        public string ImageType { get; set; }

        public string Blobpath { get; set; }
    }

    /// <summary>
    /// Distance and both coordinates use decimal, so they keep exact decimal digits rather than
    /// binary floating-point values.
    /// </summary>
    public class ReferencePoint
    {
        public string Name { get; set; }
        public decimal Dist { get; set; }
        public decimal Lat { get; set; }
        public decimal Lon { get; set; }
    }
}

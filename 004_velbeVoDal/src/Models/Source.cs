/*
 * Holds an enquiry source, with validation and display rules in SourceMetaData. The three nullable
 * flags each get a plain bool wrapper that reads null as false. Writing through a wrapper stores
 * true or false, so after any write the flag is no longer null. SourceMetaData adds display names,
 * required checks, length limits and the allowed letter codes for status and affiliate.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace velbeVo.Dal.Models
{
    /// <summary>
    /// MetadataType links SourceMetaData as a buddy class: its attributes apply to the Source
    /// member with the same name, so the rules live there and not here.
    /// </summary>
    [MetadataType(typeof(SourceMetaData))]
    public class Source
    {
        public int soCode { get; set; }
        public string soDescription { get; set; }
        public string soStatus { get; set; }
        public string soAffiliate { get; set; }
        public int? soLanguageCode { get; set; }
        public int? soWhiteLabelCode { get; set; }
        public bool? soIsPrioritySource { get; set; }
        public bool? soIsReadOnly { get; set; }
        public bool? soIsApproved { get; set; }

        /// <summary>
        /// Virtual navigations, so Entity Framework can load them lazily; there are two WhiteLabel
        /// links next to the single soWhiteLabelCode.
        /// </summary>
        public virtual LanguageCode LanguageCode { get; set; }
        public virtual WhiteLabel WhiteLabel { get; set; }
        public virtual WhiteLabel WhiteLabel1 { get; set; }

        /// <summary>
        /// Reads through to soIsPrioritySource and returns false when it is null. Example: null
        /// reads false; setting false stores false, so the column is no longer null.
        /// </summary>
        public bool PrioritySource
        {
            get
            {
                return soIsPrioritySource ?? false;
            }
            set
            {
                soIsPrioritySource = value;
            }
        }

        /// <summary>
        /// The same wrapper pattern over soIsReadOnly: null reads as false, and any write stores a
        /// definite bool.
        /// </summary>
        public bool ReadOnly
        {
            get
            {
                return soIsReadOnly ?? false;
            }
            set
            {
                soIsReadOnly = value;
            }
        }

        /// <summary>
        /// The same wrapper over soIsApproved: a source never approved (null) reads as not
        /// approved, just as one set to false does.
        /// </summary>
        public bool IsApproved
        {
            get
            {
                return soIsApproved ?? false;
            }
            set
            {
                soIsApproved = value;
            }
        }
    }

    /// <summary>
    /// Holds only attributes; its members are never read for data, and each must match a Source
    /// member name for its attributes to apply.
    /// </summary>
    public class SourceMetaData
    {
        [ScaffoldColumn(true)]
        [DisplayName("Source ID")]
        public int soCode { get; set; }

        /// <summary>
        /// Required and StringLength(25): an empty value fails, and so does one of 26 characters or
        /// more.
        /// </summary>
        [DisplayName("Description")]
        [Required(ErrorMessage = "This property is mandatory")]
        [StringLength(25, ErrorMessage = "Must not exceed 25 characters")]
        public string soDescription { get; set; }

        [DisplayName("Status (L=Live, D=Deleted, I=Ignore)")]
        [Required(ErrorMessage = "This property is mandatory")]
        [StringLength(1, ErrorMessage = "Cannot be greater than 1 characters")]
        [RegularExpression("D|L|I", ErrorMessage = "Invalid Entry must be L D or I")]
        public string soStatus { get; set; }

        /// <summary>
        /// Only a single Y or N passes; lowercase y fails, since the pattern is case sensitive.
        /// </summary>
        [DisplayName("Affiliate (Y = Yes, N = No)")]
        [Required(ErrorMessage = "This property is mandatory")]
        [StringLength(1, ErrorMessage = "Cannot be greater than 1 characters")]
        [RegularExpression("Y|N", ErrorMessage = "Invalid Entry must be Y or N")]
        public string soAffiliate { get; set; }

        /// <summary>
        /// Carries only a display name, so no validation rule applies to the white label code.
        /// </summary>
        [DisplayName("White Label")]
        public int soWhiteLabelCode { get; set; }
    }
}

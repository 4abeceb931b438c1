/*
 * A user entity with contact fields, status, white-label and client-group links, roles and saved
 * queries. Its display and validation attributes come from UserMetaData through MetadataType, and
 * the attributes written directly on this class also apply. Password and ConfirmPassword are
 * validated as a pair. They are separate from the stored usPassword field.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace velbeVo.Dal.Models
{
    [MetadataType(typeof(UserMetaData))]
    public partial class User
    {
        /// <summary>
        /// Starts both collections as empty sets, so a new User can take queries and roles without
        /// a null check.
        /// </summary>
        public User()
        {
            this.ProgramQueries = new HashSet<ProgramQuery>();
            this.UserRoles = new HashSet<UserRole>();
        }

        public int usID { get; set; }
        public string usCode { get; set; }
        public string usDescription { get; set; }
        public string usStatus { get; set; }
        public string usFirstName { get; set; }
        public string usLastName { get; set; }
        public string usPassword { get; set; }
        public string usTelephone1 { get; set; }
        public string usTelephone2 { get; set; }
        public string usHomeTelephone { get; set; }
        public string usMobileTelephone { get; set; }
        public string usEmailAddress { get; set; }
        public string usPrivilegeLevel { get;set;}
        public Nullable<int> usControllerRefresh { get; set; }
        public string usBuddy { get; set; }
        public Nullable<int> usWhiteLabel { get; set; }
        public string usAssignedUser { get; set; }
        public Nullable<int> usDefaultQueryId { get; set; }
        public Nullable<int> usClientGroup { get; set; }
        public string usEmailFooter { get;set; }
        public Nullable<bool> usIsReportTeam { get; set; }

        public virtual ClientGroup ClientGroup { get; set; }
        public virtual ICollection<ProgramQuery> ProgramQueries { get; set; }
        public virtual ICollection<UserRole> UserRoles { get; set; }
        public virtual WhiteLabel WhiteLabel { get; set; }

        /// <summary>
        /// Turns the nullable flag into a bool: null and false both read as false. The setter
        /// always stores a non-null value, so after any set the column is never null.
        /// </summary>
        public bool IsReportTeam
        {
            get { return usIsReportTeam == true; }
            set { usIsReportTeam = value; }
        }
        public string usAssignedUserCode { get; set; }
        public Nullable<int> usRoleId { get; set; }
        public string usRole { get; set; }

        /// <summary>
        /// Accepts 6 to 100 characters. In the message, {0} becomes the display name and {2} the
        /// minimum, so the text reads "The Password must be at least 6 characters long."
        /// </summary>
        [StringLength(100, ErrorMessage = "The {0} must be at least {2} characters long.", MinimumLength = 6)]
        [DataType(DataType.Password)]
        [Display(Name = "Password")]
        public string Password { get; set; }
        
        /// <summary>
        /// Compare fails unless this value equals Password exactly.
        /// </summary>
        [DataType(DataType.Password)]
        [Display(Name = "Confirm password")]
        [Compare("Password", ErrorMessage = "The password and confirmation password do not match.")]
        public string ConfirmPassword { get; set; }


        /// <summary>
        /// UIHint makes MVC look for an editor template named tinymce_full_compressed when
        /// rendering this field.
        /// </summary>
        [UIHint("tinymce_full_compressed")]
        [DataType(DataType.MultilineText)]
        public string userEmailFooter { get; set; }
    }

}

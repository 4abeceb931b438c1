/*
 * Holds one QA check, with scores for several criteria, the user who made it and written
 * explanations for three of them.
 */
namespace velbeVo.Dal.Models
{
    //======================================
    // Stores QA check information
    //======================================
    public class QACheck
    {
        /// <summary>
        /// qaCode and qaUserID are ints, while qaenCode is held as a string, so matching it against
        /// an int key needs a conversion.
        /// </summary>
        public System.Int32 qaCode { get; set; }
        public System.String qaenCode { get; set; }
        public System.Nullable<System.DateTime> qaCreatedDate { get; set; }
        public System.Nullable<System.Int32> qaUserID { get; set; }
        public System.String qaUserCode { get; set; }
        /// <summary>
        /// Each score from here to qaPersonalContact is a nullable int, so an unscored criterion is
        /// null rather than 0.
        /// </summary>
        public System.Nullable<System.Int32> qaSLAMet { get; set; }
        public System.Nullable<System.Int32> qaCompliance { get; set; }
        public System.Nullable<System.Int32> qaRequirementsMet { get; set; }
        public System.Nullable<System.Int32> qaProactive { get; set; }
        public System.Nullable<System.Int32> qaProfessional { get; set; }
        public System.Nullable<System.Int32> qaEfficient { get; set; }
        public System.Nullable<System.Int32> qaPersonalContact { get; set; }
        /// <summary>
        /// Only SLA met, compliance and requirements met have explanation fields; the other four
        /// scores are stored without text.
        /// </summary>
        public System.String qaSLAMetExplanation { get; set; }
        public System.String qaComplianceExplanation { get; set; }
        public System.String qaRequirementsMetExplanation { get; set; }
    }
}

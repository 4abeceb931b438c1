/*
 * Defines one client variable, an API field name with a tag, description and status, and the set
 * of detail rows that hold its values. Its checks come from ClientVariableMetaData.
 */
namespace velbeVo.Dal.Models
{
    using velbeVo.Helpers;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;    

    [MetadataType(typeof(ClientVariableMetaData))]      
    public partial class ClientVariable
    {
        /// <summary>
        /// The detail set starts empty, never null.
        /// </summary>
        public ClientVariable()
        {
            this.ClientVariableDetails = new HashSet<ClientVariableDetail>();
        }

        public int cvId { get; set; }        
        public string cvFieldName { get; set; }
        public string cvTag { get; set; }
        public string cvDescription { get; set; }        
        public string cvStatus { get; set; }

        public virtual ICollection<ClientVariableDetail> ClientVariableDetails { get; set; }

    }
}

/*
 * Holds one coded note with its code, description, status letter and note text, checked by
 * CodedNoteMetaData.
 */
namespace velbeVo.Dal.Models
{
    using System.ComponentModel.DataAnnotations;


    [MetadataType(typeof(CodedNoteMetaData))]
    public partial class CodedNote
    {
        public int cnCode { get; set; }
        public string cnDescription { get; set; }
        public string cnStatus { get; set; }
        public string cnNoteFlag { get; set; }
    }
}

/*
 * Holds a contact group's id, name and description.
 */
namespace velbeVo.Entities
{
    public class ContactGroupEntity
    {
        public int Id { get; set; }
        public string GroupName { get; set; }
        public string GroupDescription { get; set; }
    }
}

namespace velbeVo.Dal.Models
{
    public partial class BudgetCategory
    {
        public int bcCode { get; set; }
        public string bcDescription { get; set; }
        public string bcStatus { get; set; }
    }
}

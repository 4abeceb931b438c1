namespace velbeVo.Entities
{
    /// <summary>
    /// Holds the collection that a query's result rows are gathered into.
    /// </summary>
    public class MyTempObject<T>
    {
        public MyTempObject(T allEnquiries)
        {
            this.allEnquiries = allEnquiries;
        }

        public T allEnquiries { get; }
    }
}

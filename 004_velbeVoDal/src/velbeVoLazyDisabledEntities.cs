/*
 * Entity context subclass whose constructor turns off lazy loading for every instance it creates.
 */
using System.Data.SqlClient;

namespace velbeVo.Dal
{
    public class velbeVoLazyDisabledEntities : velbeVo.Dal.Models.velbeVoEntities
    {
        public velbeVoLazyDisabledEntities()
        {
            this.Configuration.LazyLoadingEnabled = false;
        }
    }
}

using System.Collections.Generic;
using System.Net.Http;
using System.Web;
using System.Web.Http;

namespace velbeVo.Controllers
{
    /// <summary>
    /// These actions return fixed strings and never touch the store. The void actions reply with
    /// 204 No Content.
    /// </summary>
    [Authorize]
    public class ValuesController : System.Web.Http.ApiController
    {
        // GET: api/Values
        public IEnumerable<string> Get()
        {
            return new string[] { "value1", "value2" };
        }

        // GET: api/Values/5
        public string Get(int id)
        {
            return "value";
        }

        // POST: api/Values
        public void Post([FromBody]string value)
        {

        }

        // PUT: api/Values/5
        public void Put(int id, [FromBody]string value)
        {
        }

        // DELETE: api/Values/5
        public void Delete(int id)
        {
        }

    }
}

/*
 * Fetches the server's Properties object through SM.GETPROPERTIES, passing null as the request
 * body because the call takes no parameters.
 */
using System.Threading.Tasks;
using Common.CoreStandard;
using Common.CoreStandard.Model;

namespace SmartManager.Repository
{
    public class PropertiesRepository
    {
        public static Task<Common.CoreStandard.Model.Properties> GetProperties()
        {
            return WebServiceHelper.Execute<Common.CoreStandard.Model.Properties>("SM.GETPROPERTIES", null);
        }
    }
}

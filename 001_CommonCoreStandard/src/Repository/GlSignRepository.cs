using System.Threading.Tasks;
using Common.CoreStandard.Model;

namespace Common.CoreStandard.Repository
{
    public static class GlSignRepository
    {
        public static Task<GlSign> GetGlSign()
        {
            return WebServiceHelper.Execute<GlSign>("GLSIGN.GET");
        }

        /// <summary>
        /// The same setting read without a ticket, for the sign-in pages.
        /// </summary>
        public static Task<GlSign> GetGlSignBeforeLogin()
        {
            return WebServiceHelper.Execute<GlSign>("GLSIGN.GET", null, new ExecuteParameters { IsAnonymous = true });
        }
    }
}

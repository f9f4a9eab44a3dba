using System.Threading.Tasks;
using Common.CoreStandard.Model;

namespace Common.CoreStandard.Repository
{
    public static class KCCRepository
    {
        /// <summary>
        /// The stored certification-centre files newer than the versions in the request.
        /// </summary>
        public static Task<CertificationFileModel> GetKCCs(object request)
        {
            return WebServiceHelper.Execute<CertificationFileModel>("KCC.GETFILES", request);
        }
    }
}

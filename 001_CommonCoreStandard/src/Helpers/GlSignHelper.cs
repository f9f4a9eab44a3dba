using Common.CoreStandard.Model;

namespace Common.CoreStandard.Helpers
{
    public static class GlSignHelper
    {
        /// <summary>
        /// Whether the signature setting is a test one; no setting counts as not.
        /// </summary>
        public static bool IsTest(GlSign glSign)
        {
            return glSign != null && glSign.IsTest;
        }
    }
}

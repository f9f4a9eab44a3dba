using EUSignStandardCommon.Model;

namespace SmartManager.Model
{
    /// <summary>
    /// The user's mobile ID operator as kept in preferences.
    /// </summary>
    public class MobileIdOperator
    {
        public Operators OperatorCode { get; set; }

        public string OperatorName { get; set; }
    }
}

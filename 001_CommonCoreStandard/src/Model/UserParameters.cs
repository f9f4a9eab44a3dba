namespace Common.CoreStandard.Model
{
    /// <summary>
    /// Reply of MP.USERPARAM for one login.
    /// </summary>
    public class UserParameters : RequestResult
    {
    }
}

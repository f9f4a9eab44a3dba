namespace Common.CoreStandard.Interfaces
{
    /// <summary>
    /// Kinds of sign-in besides login and password; the value is the TYPE sent to AUTH.LOGINALTERNATIVE.
    /// </summary>
    public enum LoginType
    {
        Google = 3,
        Facebook = 4,
        Signature = 5,
        Qr = 6
    }
}

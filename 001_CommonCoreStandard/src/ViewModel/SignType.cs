namespace Common.CoreStandard.ViewModel
{
    /// <summary>
    /// How documents and sign-ins are signed. FileKey, Eds and EUSignStandard are other names for File, MobileID for MobileId.
    /// </summary>
    public enum SignType
    {
        File,
        MobileId,
        DepositSign,
        HardwareKey,
        FileKey = File,
        Eds = File,
        EUSignStandard = File,
        MobileID = MobileId
    }
}

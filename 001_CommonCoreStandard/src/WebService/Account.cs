namespace Common.CoreStandard.WebService
{
    /// <summary>
    /// A stored sign-in for one service address.
    /// </summary>
    public class Account
    {
        public string Login { get; set; }
        public string Password { get; set; }
        public string ServerUrl { get; set; }
        public string UserName { get; set; }
        public string UserId { get; set; }
    }
}

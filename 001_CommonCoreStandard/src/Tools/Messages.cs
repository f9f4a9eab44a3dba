namespace Common.CoreStandard.Tools
{
    /// <summary>
    /// Names of the core's in-app messages; each value is its own name. The apps' Messages extend this class.
    /// </summary>
    public class Messages
    {
        /// <summary>
        /// Sent by an IKeyboardListener with each character typed on a hardware keyboard or scanner.
        /// </summary>
        public const string KeyboardListener = "KeyboardListener";
    }
}

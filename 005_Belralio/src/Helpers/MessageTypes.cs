/*
 * Holds single-character message type codes; the text request code is a single space, and each
 * other code is one letter.
 */
namespace Belralio.Helpers
{
    public class MessageTypes
    {
        public const string TextRequest = " ";
        public const string BarcodeRequest = "B";
        public const string IntegerRequest = "I";
        public const string DecimalRequest = "D";
        public const string Finish = "F";
    }
}

/*
 * Holds a file read's outcome: success flag, error text and file bytes.
 */
namespace SmartManager.Model.Result
{
    public class GetFileBytesResult
    {
        public bool Success { get; set; }

        public string Error { get; set; }

        public byte[] FileBytes { get; set; }
    }
}

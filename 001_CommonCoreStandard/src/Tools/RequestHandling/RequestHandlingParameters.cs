/*
 * Plain settable properties with no logic of their own: RequestResult holds the reply to check,
 * and the rest are flags and message texts for that check.
 */
using Common.CoreStandard.Model;

namespace Common.CoreStandard.Tools.RequestHandling
{
    /// <summary>
    /// What RequestHandler.HandleRequestResult checks and how it reports the outcome.
    /// </summary>
    public class RequestHandlingParameters
    {
        public RequestResult RequestResult { get; set; }

        public bool IsHtmlErrorMessage { get; set; }

        public bool IsAwaitingClosureOnErrorMessage { get; set; }

        public bool IsAwaitingClosureOnSuccessMessage { get; set; }

        public string DefaultErrorMessage { get; set; }

        public string DefaultSuccessMessage { get; set; }
    }
}

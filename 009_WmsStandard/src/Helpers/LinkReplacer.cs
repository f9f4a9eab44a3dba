/*
 * Replaces every occurrence of "hubberapp:" in a text with "wmsapp:", and returns null or empty
 * input unchanged.
 */
using Common.CoreStandard.Interfaces;
using System;

namespace WmsStandard.Helpers
{
    public class LinkReplacer : ILinkReplacer
    {
        public string Exec(string linkedText)
        {
            if (!string.IsNullOrEmpty(linkedText))
                return linkedText.Replace("hubberapp:", "wmsapp:");

            return linkedText;
        }
    }
}

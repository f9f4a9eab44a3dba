/*
 * Contract for sending one or several labels to an IP address, returning a LabelPrintResult.
 */
using System.Collections.Generic;

namespace Common.ZplPrinting
{
    public interface IPrintingService
    {
        LabelPrintResult Print(string ipAddress, List<string> labels);

        LabelPrintResult PackagePrint(string ipAddress, string label);
    }
}

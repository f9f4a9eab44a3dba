/*
 * Wraps each WMS server operation as a static call to WebServiceHelper, naming the operation by a
 * fixed code string and passing an anonymous object as the payload. Most calls first map the
 * process type involved to a web calculation quota id and pass it in ExecuteParameters, so the
 * quota travels with the request. That map is private shared state: SetProcessesQuota fills it
 * from a list of process types, and GetProcessWebCalculationQuotaId reads it. SetProcessesQuota
 * has to run before the other calls for any quota to be found; until then each lookup yields no
 * quota. Some calls go through ExecuteLong instead of Execute.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Common.CoreStandard;
using Common.CoreStandard.Model;
using WmsStandard.Model;

public static class WebRequestsService
{
    /// <summary>
    /// Maps a process type id to its web calculation quota id. It is static, so one map is shared
    /// by every caller, and only types with a non-blank quota get an entry.
    /// </summary>
    private static readonly Dictionary<string, string> _processesWithWebCalculationQuotaId = new Dictionary<string, string>();

    public static Task<ProcessTypesRequestResult> GetProcessTypes()
    {
        // Sends the app id from ApplicationBase.Current and passes no ExecuteParameters, so no
        // quota is attached.
        return WebServiceHelper.Execute<ProcessTypesRequestResult>("WMS.GETPROCESSTYPES",
            new {ApplicationId = ApplicationBase.Current.AppId});
    }

    public static Task<ProcessPositionTypesRequestResult> GetProcessPositionsTypes(string processType)
    {
        return WebServiceHelper.Execute<ProcessPositionTypesRequestResult>("WMS.GETPROCESSPOSITIONTYPES",
            new {ProcessType = processType});
    }

    public static Task<ProcessCollectionRequestResult> GetDocumentsList(ProcessRetrieveParams retrieveParams)
    {
        // The quota key is the type code from the retrieve parameters, and the parameters
        // themselves go to the server wrapped under a Parameters property.
        var quotaId = GetProcessWebCalculationQuotaId(retrieveParams.ProcessTypeCode);
        var executeParameters = new ExecuteParameters {QuotaId = quotaId};

        return WebServiceHelper
            .Execute<ProcessCollectionRequestResult>("WMS.GETDOCUMENTSLIST", new {Parameters = retrieveParams},
                executeParameters);
    }

    public static Task<ProcessItemCollectionRequestResult> GetDocumentPositions(
        ProcessItemRetrieveParams processItemRetrieveParams)
    {
        var quotaId = GetProcessWebCalculationQuotaId(processItemRetrieveParams.ProcessTypeCode);
        var executeParameters = new ExecuteParameters {QuotaId = quotaId};

        // Same pattern as the document list, but the quota key is the ProcessTypeCode of the
        // position retrieve parameters.
        return WebServiceHelper.Execute<ProcessItemCollectionRequestResult>("WMS.GETDOCUMENTPOSITIONS",
            new {Parameters = processItemRetrieveParams}, executeParameters);
    }

    public static Task<ContentFieldsRequestResult> GetActualContentFields(string processId,
        string processPositionId = "")
    {
        var quotaId = GetProcessWebCalculationQuotaId(processId);
        var executeParameters = new ExecuteParameters {QuotaId = quotaId};

        // When processPositionId is omitted it is sent as an empty string, not null.
        return WebServiceHelper.Execute<ContentFieldsRequestResult>("WMS.GETACTUALCONTENTFIELDS",
            new {processId, processPositionId}, executeParameters);
    }


    public static Task<ProcessScanRequestResult> DocumentScanQr(Process process, string scannedQrCode,
        string fieldCode = null)
    {
        // The quota follows the document's own Type; fieldCode is optional and goes out as null
        // when omitted.
        var quotaId = GetProcessWebCalculationQuotaId(process.Type);
        var executeParameters = new ExecuteParameters {QuotaId = quotaId};

        return WebServiceHelper.Execute<ProcessScanRequestResult>("WMS.DOCUMENTSCANQR",
            new {Process = process, ScannedQrCode = scannedQrCode, FieldCode = fieldCode}, executeParameters);
    }

    public static Task<ItemScanRequestResult> DocumentPositionsScanQr(Process process, Item item,
        string itemPositionTypeId,
        string scannedQrCode, string fieldCode = null, string processType = null)
    {
        // The quota comes from process.Type, while the separate processType argument is sent to
        // the server as Type and does not affect the quota. Both optional strings default to null.
        var quotaId = GetProcessWebCalculationQuotaId(process.Type);
        var executeParameters = new ExecuteParameters {QuotaId = quotaId};

        return WebServiceHelper.Execute<ItemScanRequestResult>("WMS.POSITIONSCANCODE",
            new
            {
                Process = process,
                Item = item,
                ItemPositionTypeId = itemPositionTypeId,
                ScannedQrCode = scannedQrCode,
                Type = processType,
                FieldCode = fieldCode
            }, executeParameters);
    }

    public static Task<RequestResult> DeleteDocument(Process process)
    {
        // The process must be non-null, because its Type is read before the request is built.
        var quotaId = GetProcessWebCalculationQuotaId(process.Type);
        var executeParameters = new ExecuteParameters {QuotaId = quotaId};

        return WebServiceHelper.Execute<RequestResult>("WMS.DELETEDOCUMENT", new {Process = process},
            executeParameters);
    }

    public static Task<SaveRequestResult> SaveDocument(Process process)
    {
        var quotaId = GetProcessWebCalculationQuotaId(process.Type);
        var executeParameters = new ExecuteParameters {QuotaId = quotaId};

        return WebServiceHelper.Execute<SaveRequestResult>("WMS.SAVEDOCUMENT", new {Process = process},
            executeParameters);
    }

    public static Task<RequestResult> DeleteDocumentPosition(Item item)
    {
        // Item-level calls take the quota from the item's ProcessType rather than from a Process
        // object.
        var quotaId = GetProcessWebCalculationQuotaId(item.ProcessType);
        var executeParameters = new ExecuteParameters {QuotaId = quotaId};

        return WebServiceHelper.Execute<RequestResult>("WMS.DELETEDOCUMENTPOSITION", new {Item = item},
            executeParameters);
    }

    public static Task<SaveRequestResult> SaveDocumentPosition(Item item)
    {
        var quotaId = GetProcessWebCalculationQuotaId(item.ProcessType);
        var executeParameters = new ExecuteParameters {QuotaId = quotaId};

        return WebServiceHelper.Execute<SaveRequestResult>("WMS.SAVEDOCUMENTPOSITION", new {Item = item},
            executeParameters);
    }

    public static Task<ProcessMethodRequestResult> CallProcessMethod(Process process, string code, string printAddress)
    {
        var quotaId = GetProcessWebCalculationQuotaId(process.Type);
        var executeParameters = new ExecuteParameters {QuotaId = quotaId};

        // Method calls go through ExecuteLong; printAddress is passed through unchanged alongside
        // the method code.
        return WebServiceHelper.ExecuteLong<ProcessMethodRequestResult>("WMS.CALLPROCESSMETHOD",
            new {Process = process, Code = code, PrintAddress = printAddress},
            executeParameters);
    }

    public static Task<ItemMethodRequestResult> CallItemMethod(Item item, string code, string printAddress)
    {
        var quotaId = GetProcessWebCalculationQuotaId(item.ProcessType);
        var executeParameters = new ExecuteParameters {QuotaId = quotaId};

        return WebServiceHelper.ExecuteLong<ItemMethodRequestResult>("WMS.CALLITEMMETHOD",
            new {Item = item, Code = code, PrintAddress = printAddress},
            executeParameters);
    }

    public static Task<ProcessMethodRequestResult> CallMultipleProcessMethod(List<Process> processes, string code,
        string printAddress)
    {
        // The whole batch gets the quota of the first process only. For example, with processes of
        // types A (quota Q1) and B (quota Q2), both are sent under Q1. A null or empty list makes
        // the ?. chain yield null, and the lookup then returns an empty string.
        var quotaId = GetProcessWebCalculationQuotaId(processes?.FirstOrDefault()?.Type);
        var executeParameters = new ExecuteParameters { QuotaId = quotaId };

        return WebServiceHelper.ExecuteLong<ProcessMethodRequestResult>("WMS.CALLPROCESSMETHOD.MULTIPLE",
            new { Processes = processes, Code = code, PrintAddress = printAddress },
            executeParameters);
    }

    public static Task<ItemMethodRequestResult> CallMultipleItemMethod(List<Item> items, string code,
        string printAddress)
    {
        // Same first-element rule as the process batch, keyed by the first item's ProcessType.
        var quotaId = GetProcessWebCalculationQuotaId(items?.FirstOrDefault()?.ProcessType);
        var executeParameters = new ExecuteParameters { QuotaId = quotaId };

        return WebServiceHelper.ExecuteLong<ItemMethodRequestResult>("WMS.CALLITEMMETHOD.MULTIPLE",
            new { Items = items, Code = code, PrintAddress = printAddress },
            executeParameters);
    }
    
    public static Task<SaveRequestResult> MultiSaveProcesses(List<Process> processes, string code)
    {
        // Uses the same first-element quota rule as the batch method calls, but sends through
        // Execute rather than ExecuteLong.
        var quotaId = GetProcessWebCalculationQuotaId(processes?.FirstOrDefault()?.Type);
        var executeParameters = new ExecuteParameters {QuotaId = quotaId};

        return WebServiceHelper.Execute<SaveRequestResult>("WMS.MULTEDIT.PROCESSSAVE",
            new {Process = processes, Code = code},
            executeParameters);
    }
    
    public static Task<SaveRequestResult> MultiSaveProcessPositions(List<Item> items, string code)
    {
        var quotaId = GetProcessWebCalculationQuotaId(items?.FirstOrDefault()?.ProcessType);
        var executeParameters = new ExecuteParameters {QuotaId = quotaId};

        return WebServiceHelper.Execute<SaveRequestResult>("WMS.MULTEDIT.ITEMSAVE", new {Items = items, Code = code}, executeParameters);
    }
    
    public static Task<CheckValidRequestResult> MultiSelectProcessValid(Process process, bool processIsChecked)
    {
        // Reports one process being checked or unchecked. The answer comes back as a
        // CheckValidRequestResult for that single change.
        var quotaId = GetProcessWebCalculationQuotaId(process.Type);
        var executeParameters = new ExecuteParameters { QuotaId = quotaId };

        return WebServiceHelper.ExecuteLong<CheckValidRequestResult>("WMS.MULTIPLE.CHOOSEPROCESS",
            new { Process = process, ProcessIsChecked = processIsChecked },
            executeParameters);
    }
    
    public static Task<CheckValidRequestResult> MultiSelectItemValid(Process process, Item item, bool itemIsChecked)
    {
        // The quota comes from the owning process, not from item.ProcessType, so process must be
        // non-null even though the item is the subject.
        var quotaId = GetProcessWebCalculationQuotaId(process.Type);
        var executeParameters = new ExecuteParameters { QuotaId = quotaId};

        return WebServiceHelper.ExecuteLong<CheckValidRequestResult>("WMS.MULTIPLE.CHOOSEITEM",
            new { Process = process, Item = item, ItemIsChecked = itemIsChecked},
            executeParameters);
    }

    public static Task<RequestResult> CheckProcessMethodConfirmation(Process process, string code)
    {
        var quotaId = GetProcessWebCalculationQuotaId(process.Type);
        var executeParameters = new ExecuteParameters { QuotaId = quotaId };

        return WebServiceHelper.ExecuteLong<RequestResult>("WMS.CHECKPROCESSMETHODCONFIRM",
            new {Process = process, Code = code},
            executeParameters);
    }

    public static Task<RequestResult> CheckProcessMultyMethodConfirmation(List<Process> processes, string code)
    {
        var quotaId = GetProcessWebCalculationQuotaId(processes?.FirstOrDefault()?.Type);
        var executeParameters = new ExecuteParameters { QuotaId = quotaId };

        return WebServiceHelper.ExecuteLong<RequestResult>("WMS.CHECKPROCMULTMETHODCONFIRM",
            new {Processes = processes, Code = code},
            executeParameters);
    }

    /// <summary>
    /// This is the process-list overload. The compiler picks between it and the List&lt;Item&gt;
    /// overload by the element type, and the two target different operation codes. A bare null
    /// first argument would be ambiguous and fail to compile.
    /// </summary>
    public static Task<AvailableMethodsRequestResult> GetItemAvailableMultyMethods(List<Process> processes, List<string> methodCodes)
    {
        var quotaId = GetProcessWebCalculationQuotaId(processes?.FirstOrDefault()?.Type);
        var executeParameters = new ExecuteParameters { QuotaId = quotaId };

        return WebServiceHelper.ExecuteLong<AvailableMethodsRequestResult>("WMS.GETPROCAVAILABLEMULTMETH",
            new {Processes = processes, MethodCodes = methodCodes},
            executeParameters);
    }

    public static Task<RequestResult> CheckProcessScanConfirmation(Process process, string scannedQrCode)
    {
        var quotaId = GetProcessWebCalculationQuotaId(process.Type);
        var executeParameters = new ExecuteParameters {QuotaId = quotaId};

        return WebServiceHelper.Execute<RequestResult>("WMS.CHECKPROCESSSCANCONFIRM",
            new {Process = process, ScannedQrCode = scannedQrCode},
            executeParameters);
    }

    public static Task<RequestResult> CheckProcessSaveConfirmation(Process process, string code = "")
    {
        // When code is omitted it defaults to an empty string, not null.
        var quotaId = GetProcessWebCalculationQuotaId(process.Type);
        var executeParameters = new ExecuteParameters {QuotaId = quotaId};

        return WebServiceHelper.Execute<RequestResult>("WMS.CHECKPROCESSSAVECONFIRM",
            new {Process = process, Code = code},
            executeParameters);
    }

    public static Task<RequestResult> CheckItemMethodConfirmation(Item item, string code)
    {
        var quotaId = GetProcessWebCalculationQuotaId(item.ProcessType);
        var executeParameters = new ExecuteParameters {QuotaId = quotaId};

        return WebServiceHelper.ExecuteLong<RequestResult>("WMS.CHECKITEMMETHODCONFIRM",
            new {Item = item, Code = code},
            executeParameters);
    }

    public static Task<RequestResult> CheckItemMultyMethodConfirmation(List<Item> items, string code)
    {
        var quotaId = GetProcessWebCalculationQuotaId(items?.FirstOrDefault()?.ProcessType);
        var executeParameters = new ExecuteParameters { QuotaId = quotaId };

        return WebServiceHelper.ExecuteLong<RequestResult>("WMS.CHECKITEMMULTMETHODCONFIRM",
            new {Items = items, Code = code},
            executeParameters);
    }

    /// <summary>
    /// This is the item-list overload of the same name; its quota comes from the first item's
    /// ProcessType.
    /// </summary>
    public static Task<AvailableMethodsRequestResult> GetItemAvailableMultyMethods(List<Item> items,
        List<string> methodCodes)
    {
        var quotaId = GetProcessWebCalculationQuotaId(items?.FirstOrDefault()?.ProcessType);
        var executeParameters = new ExecuteParameters { QuotaId = quotaId };
        return WebServiceHelper.ExecuteLong<AvailableMethodsRequestResult>("WMS.GETITEMAVAILABLEMULTMETH",
            new {Items = items, MethodCodes = methodCodes},
            executeParameters);
    }

    public static Task<RequestResult> CheckItemScanConfirmation(Item item, string scannedQrCode)
    {
        var quotaId = GetProcessWebCalculationQuotaId(item.ProcessType);
        var executeParameters = new ExecuteParameters { QuotaId = quotaId };

        return WebServiceHelper.Execute<RequestResult>("WMS.CHECKITEMSCANCONFIRM",
            new {Item = item, ScannedQrCode = scannedQrCode},
            executeParameters);
    }

    public static Task<RequestResult> CheckItemSaveConfirmation(Item item, string code = "")
    {
        var quotaId = GetProcessWebCalculationQuotaId(item.ProcessType);
        var executeParameters = new ExecuteParameters { QuotaId = quotaId };

        return WebServiceHelper.Execute<RequestResult>("WMS.CHECKITEMSAVECONFIRM", new {Item = item, Code = code},
            executeParameters);
    }

    public static Task<ItemFieldValueRequestResult> CheckItemFieldValue(Item item, string itemFieldCode)
    {
        var quotaId = GetProcessWebCalculationQuotaId(item.ProcessType);
        var executeParameters = new ExecuteParameters { QuotaId = quotaId };

        // Asks the server about the single item field named by itemFieldCode.
        return WebServiceHelper.Execute<ItemFieldValueRequestResult>("WMS.CHECKITEMFIELDVALUE",
            new {Item = item, ItemFieldCode = itemFieldCode}, executeParameters);
    }

    public static Task<ProcessFieldValueRequestResult> CheckProcessFieldValue(Process process, string processFieldCode)
    {
        var quotaId = GetProcessWebCalculationQuotaId(process.Type);
        var executeParameters = new ExecuteParameters { QuotaId = quotaId };

        return WebServiceHelper.Execute<ProcessFieldValueRequestResult>("WMS.CHECKPROCESSFIELDVALUE",
            new {Process = process, ProcessFieldCode = processFieldCode}, executeParameters);
    }

    public static Task<IntentActionSettings> GetIntentActionSettings()
    {
        // This is the only call with neither a payload nor ExecuteParameters.
        return WebServiceHelper.Execute<IntentActionSettings>("WMS.GETINTENTACTIONSETTINGS");
    }

    /// <summary>
    /// The result has three cases. A null processType gives string.Empty, a registered type gives
    /// its quota, and an unregistered type gives null, because TryGetValue sets its out argument to
    /// default on a miss. Example: after registering A→Q1, "A" gives Q1, "B" gives null and null
    /// gives an empty string.
    /// </summary>
    public static string GetProcessWebCalculationQuotaId(string processType)
    {
        var quotaId = string.Empty;
        if (processType != null) _processesWithWebCalculationQuotaId.TryGetValue(processType, out quotaId);

        return quotaId;
    }

    public static void SetProcessesQuota(List<ProcessType> types)
    {
        // A null list returns early and leaves the previous map in place.
        if (types == null) return;
        // Any non-null list replaces the whole map, so a type missing from the new list loses its
        // quota, and an empty list clears all of them.
        _processesWithWebCalculationQuotaId.Clear();
        // Types whose ProcessProperties or quota are null or whitespace are skipped. A repeated Id
        // keeps the last quota because the indexer overwrites. Example: [A→Q1, B→" ", A→Q2] leaves
        // only A→Q2.
        foreach (var processType in types)
            if (!string.IsNullOrWhiteSpace(processType.ProcessProperties?.WebCalculationQuotaId))
                _processesWithWebCalculationQuotaId[processType.Id] =
                    processType.ProcessProperties.WebCalculationQuotaId;
    }
}

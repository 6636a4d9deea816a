// Stand-in for the ERP host's types (the host is not on these machines).
using System.Collections.Generic;
using Sage.PL.Common.Metadata.API.DTO;
using Sage.PL.Common.Metadata.API.Enums;

namespace Sage.PL.Common.Interfaces;

public enum MessageResult { OK, Cancel, Yes, No }

public interface IShowMessage
{
    void ShowWarning(string message);
    MessageResult ShowError(string message, string caption = null);
    MessageResult ShowQuestion(string message);
}

public interface IExport
{
    void ExportGridDataToExcel();
}

public interface IOperationProgressService
{
    bool IsOperationInProgress { get; set; }
    string Text { get; set; }
    int Minimum { get; set; }
    int Maximum { get; set; }
    void SetProgress();
    void CloseOnIdle(string message);
}

public interface IValidationInfoUIService
{
    void Show(IEnumerable<DataFieldMessage> messages, object arg2, object arg3, MessagesSortOrder sortOrder = MessagesSortOrder.BySeverity);
}

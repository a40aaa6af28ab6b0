using System;
using SELLELIN.Tools.ViewModels;

namespace SELLELIN.Tools.Services
{
    /// <summary>
    /// Kind of question put to the user. Names used by the callers for the same kind share a value:
    /// ERROR/Warning/ERROR_CONFIRM (error icon, default yes), IMPORTANT/Attention (warning icon,
    /// default no), YesNo/YESNO/YES_NO.
    /// </summary>
    public enum QueryType
    {
        Generic,
        YesNo,
        YESNO = YesNo,
        YES_NO = YesNo,
        REGULAR_CONFIRM,
        INFO,
        OK,
        OKCancel,
        ERROR,
        Warning = ERROR,
        ERROR_CONFIRM = ERROR,
        IMPORTANT,
        Attention = IMPORTANT
    }

    /// <summary>
    /// Asks the user a yes/no question; true means yes.
    /// </summary>
    public interface IQueryService
    {
        bool Query(QueryType type, string reason, string message);
    }

    /// <summary>
    /// An object that can put questions through a query service.
    /// </summary>
    public interface ICanQuery
    {
        IQueryService QueryService { get; set; }
    }

    /// <summary>
    /// An object that tells of successes and failures.
    /// </summary>
    public interface INotify
    {
        event EventHandler<NotifyEventArgs> Notify;
    }

    /// <summary>
    /// Shows a view model (in a pane or a window); closedCallback is called with the view model and
    /// the container when it is closed. Returns the container.
    /// </summary>
    public interface IDisplayContentService
    {
        object DisplayContent(ViewModelBase content);

        object DisplayContent(ViewModelBase content, DisplayArgs args);

        object DisplayContent(ViewModelBase content, Action<ViewModelBase, object> closedCallback);

        object DisplayContent(ViewModelBase content, Action<ViewModelBase, object> closedCallback, DisplayArgs args);
    }
}

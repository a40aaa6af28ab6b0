namespace SELLELIN.Tools.ViewModels
{
    /// <summary>
    /// A behaviour plugged into a view model; Parent is the view model it belongs to.
    /// </summary>
    public interface IViewModelBehavior
    {
        ViewModelBase Parent { get; }
    }
}

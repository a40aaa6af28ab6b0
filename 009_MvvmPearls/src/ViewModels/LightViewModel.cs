/*
 * An abstract base view model with optional validation, closable and selectable behaviors, a
 * display name that raises change notification, and hooks for the view's lifetime. Error and the
 * column indexer pass through to ValidationBehavior when a derived class has set one, and return
 * null otherwise. When the view unloads, the model disposes itself unless DisposeOnUnload has been
 * turned off. Dispose only forwards to the overridable OnDispose.
 */
namespace MvvmPearls.ViewModels {
  using System;
  using System.ComponentModel;
  using System.Linq.Expressions;

  using MvvmPearls.ViewModels.Behaviors;

  using SELLELIN.Tools;
  
  public abstract class LightViewModel : ObservableUIObject, IDisposable, IViewLifetime {

    private static PropertyChangedEventArgs displayNameArgs;

    static LightViewModel() {
      // The DisplayName event args are built once and shared by every instance's setter.
      displayNameArgs = ObservableHelper.CreateArgs<LightViewModel>(x => x.DisplayName);
    }

    public LightViewModel() {
      this.DisposeOnUnload = true;
    }

    #region Validation

    public bool HasValidationBehavior { get { return this.ValidationBehavior != null; } }
    public IValidationBehavior ValidationBehavior {
      get;
      protected set;
    }

    public string Error {
      get { return this.ValidationBehavior != null ? this.ValidationBehavior.Error : null; }
    }

    /// <summary>
    /// Returns null for every column while no validation behavior is set.
    /// </summary>
    public string this[string columnName] {
      get { return this.ValidationBehavior != null ? this.ValidationBehavior[columnName] : null; }
    }

    #endregion

    #region Closable

    public bool HasClosableBehavior { get { return this.ClosableBehavior != null; } }
    public IClosableBehavior ClosableBehavior {
      get;
      protected set;
    }

    #endregion

    #region Selectable

    public bool HasSelectableBehavior { get { return this.SelectableBehavior != null; } }
    public ISelectableBehavior SelectableBehavior {
      get;
      protected set;
    }

    #endregion

    #region DisplayName

    private string displayName = string.Empty;
    public string DisplayName {
      get {
        return this.displayName;
      }
      set {
        // The change is raised on every set, even when the new name equals the old one.
        this.displayName = value;
        RaisePropertyChanged(LightViewModel.displayNameArgs);
      }
    }

    #endregion

    #region IViewLifetime Members

    public bool ViewWired {
      get;
      set;
    }

    /// <summary>
    /// The associated View has been Initialized.
    /// </summary>
    public virtual void ViewInitialized() {
    }

    /// <summary>
    /// The associated View has been Loaded.
    /// </summary>
    public virtual void ViewLoaded() {
    }

    /// <summary>
    /// The associated View has been Unloaded.
    /// </summary>
    public virtual void ViewUnloaded() {
      // Disposal is on by default from the constructor. A derived model that must outlive an
      // unload of its view has to clear DisposeOnUnload.
      if (this.DisposeOnUnload) {
        Dispose();
      }
    }

    /// <summary>
    /// The associated View has been Focused.
    /// </summary>
    public virtual void ViewFocused() {
    }

    /// <summary>
    /// The associated View lost focus.
    /// </summary>
    public virtual void ViewLostFocus() {
    }

    #endregion

    #region IDisposable Members

    public bool DisposeOnUnload {
      get;
      set;
    }

    /// <summary>
    /// Nothing records that disposal happened, so OnDispose runs again on each call, for example
    /// once per unload.
    /// </summary>
    public void Dispose() {
      OnDispose();
    }

    protected virtual void OnDispose() {
    }

    #endregion

  }

}

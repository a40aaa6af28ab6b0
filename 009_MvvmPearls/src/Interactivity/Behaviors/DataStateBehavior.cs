using System;
using System.Linq;
using System.Windows;
using Microsoft.Expression.Interactivity;
using SELLELIN.Tools.Utilities;

namespace MvvmPearls.Interactivity.Behaviors
{
  /// <summary>
  /// Extends the Expression Blend data state behavior so the state is also applied once the element
  /// has finished loading and measuring.
  /// </summary>
  public class DataStateBehavior : Microsoft.Expression.Interactivity.Core.DataStateBehavior
  {
    public DataStateBehavior()
    {
      UseTransitionsOnLoad = false;
      UseGotoElementState = false;
    }

    public bool UseTransitionsOnLoad
    {
      get; set;
    }

    public bool UseGotoElementState
    {
      get;
      set;
    }

    /// <summary>
    /// Loaded is hooked because visual states applied before the template exists cannot be found.
    /// </summary>
    protected override void OnAttached()
    {
      base.OnAttached();
      AssociatedObject.Loaded += AssociatedObject_Loaded;
    }


    protected override void OnDetaching()
    {
      base.OnDetaching();
      AssociatedObject.Loaded -= AssociatedObject_Loaded;
    }

    void AssociatedObject_Loaded(object sender, RoutedEventArgs e)
    {
      // When measure is not yet valid the template may not be applied, so evaluation waits for the
      // next layout pass.
      if (AssociatedObject.IsMeasureValid)
      {
        Evaluate();
      }
      else
      {
        AssociatedObject.LayoutUpdated += OnLayoutUpdated;
      }

    }

    void OnLayoutUpdated(object sender, EventArgs e)
    {
      // Unsubscribes first so the state is evaluated only once per load rather than on every
      // layout pass.
      AssociatedObject.LayoutUpdated -= OnLayoutUpdated;
      Evaluate();
    }

    /// <summary>
    /// Evaluates whether or not the Value and Expression properties are equal, and whether or not
    /// to change the View to TrueState or FalseState, as appropriate.
    /// </summary>
    void Evaluate()
    {
      // A null Value matches only a null Binding; this also avoids calling Equals on null below.
      if (Value == null)
      {
        GotoState(Binding == null, AssociatedObject);
        return;
      }
      try
      {
        // Converting Value to the binding's runtime type lets a string set in markup, such as
        // "True", compare equal to a bool.
        if (Binding != null)
          GotoState(TypeConverterUtility.ConvertTo(Value, Binding.GetType()).Equals(Binding), AssociatedObject);
        else
        {
          GotoState(false, AssociatedObject);
        }
      }
      catch (ArgumentException)
      {
        // A conversion that throws ArgumentException falls back to plain equality on the
        // unconverted values.
        GotoState(Value.Equals(Binding), AssociatedObject);
      }
    }

    /// <summary>
    /// Transitions the visual state of the <see cref="FrameworkElement"/> to the current state
    /// that is either the <see cref="TrueState"/> or the <see cref="FalseState"/>, depending on
    /// the bool param.
    /// </summary>
    /// <param name="flag">The flag that dictates which state should be shown.</param>
    void GotoState(bool flag, FrameworkElement element)
    {
      string stateName = flag ? TrueState : FalseState;

      // The state is searched for up the logical parent chain, because states are usually declared
      // on the template root or an ancestor rather than on the element itself.
      if (HasState(element, stateName))
      {
        var success = false;

        // GoToElementState targets states defined on the element itself, while GoToState targets
        // states defined in its control template.
        if (UseGotoElementState)
        {
          success = VisualStateManager.GoToElementState(element, stateName, UseTransitionsOnLoad);
        }
        else
        {
          success = VisualStateManager.GoToState(element, stateName, UseTransitionsOnLoad);
        }

        if (!success)
        {
          Console.WriteLine("Failed to trainsition to new visual state in DataStateBehavior");
        }
      }
      else if (element.Parent is FrameworkElement)
      {
        // If the new state is not found in this element, look in its parent
        GotoState(flag, element.Parent as FrameworkElement);
      }
    }

    /// <summary>
    /// Determines whether the specified FrameworkElement has a state with the specified name.
    /// </summary>
    /// <param name="stateName">Name of the state to search for.</param>
    /// <returns>true if that state was found; false otherwise.</returns>
    private bool HasState(FrameworkElement element, string stateName)
    {
      var groups = VisualStateUtilities.GetVisualStateGroups(element).Cast<VisualStateGroup>();
      return groups.Any(p => p.States.Cast<VisualState>().Any(s => s.Name == stateName));
    }
  }
}

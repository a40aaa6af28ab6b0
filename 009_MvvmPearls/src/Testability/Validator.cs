namespace MvvmPearls.Testability {

  using System;
  using System.Reflection;
  using System.Windows;
  using System.Windows.Controls;

  using Utilities;

  /// <summary>
  /// Each factory pairs a binding source with a BoundType, which is built from TArgs or from the
  /// template's DataType.
  /// </summary>
  public static class Validator {

    /// <summary>
    /// Returns a binding reflector on a new instance of the element
    /// </summary>
    /// <typeparam name="TArgs"></typeparam>
    public static BindingValidator<TArgs> For<TElement, TArgs>() where TElement : FrameworkElement {
      // Activator.CreateInstance requires a public parameterless constructor, or it throws.
      return Validator.For<TElement, TArgs>(Activator.CreateInstance<TElement>());
    }

    /// <summary>
    /// Returns a binding reflector on an existing instance of the element
    /// </summary>
    /// <typeparam name="TArgs"></typeparam>
    public static BindingValidator<TArgs> For<TElement, TArgs>(TElement element) where TElement : DependencyObject {
      BoundType type = new BoundType(typeof(TArgs));
      return new BindingValidator<TArgs>(Bound.DependencyObject(element, type));
    }

    /// <summary>
    /// Returns a binding reflector on a DataTemplate, optionally validating against a specific type
    /// </summary>
    public static BindingValidator For(DataTemplate dataTemplate) {
      // dataType is null when DataType is unset or is not a Type, and that null is passed on to
      // BoundType.
      Type dataType = dataTemplate.DataType as Type;
      BoundType type = new BoundType(dataType);
      return new BindingValidator<Type>(Bound.DataTemplate(dataTemplate, type));
    }
    public static BindingValidator<TArgs> For<TArgs>(DataTemplate dataTemplate) {
      BoundType type = new BoundType(typeof(TArgs));

      return new BindingValidator<TArgs>(Bound.DataTemplate(dataTemplate, type));
    }

    /// <summary>
    /// Returns a binding reflector on a Style
    /// </summary>
    /// <typeparam name="TArgs"></typeparam>
    public static BindingValidator<TArgs> For<TArgs>(Style style) {
      BoundType type = new BoundType(typeof(TArgs));

      return new BindingValidator<TArgs>(Bound.Style(style, type));
    }

    /// <summary>
    /// Returns a binding reflector using a new instance of the resource Resource to which the binding targets
    /// </summary>
    /// <typeparam name="TArgs"></typeparam>
    public static BindingValidator<TArgs> For<TResource, TArgs>(Object resourceKey)
      where TResource : ResourceDictionary {
      // The dictionary type needs a public parameterless constructor.
      TResource resource = Activator.CreateInstance<TResource>();

      return Validator.For<TArgs>(resource, resourceKey);
    }

    /// <summary>
    /// Returns a binding reflector in the context of the specified resource dictionary
    /// </summary>
    /// <typeparam name="TArgs"></typeparam>
    public static BindingValidator<TArgs> For<TArgs>(ResourceDictionary resourceDictionary, Object resourceKey) {
      // initialize the component
      MethodInfo method = resourceDictionary.GetType().GetMethod("InitializeComponent");
      if (method != null)
        method.Invoke(resourceDictionary, null);

      BoundType type = new BoundType(typeof(TArgs));
      // A missing key yields null, which matches no branch, so element.GetType() in the else
      // branch throws NullReferenceException.
      object element = resourceDictionary[resourceKey];

      if (element is DataTemplate) {
        return new BindingValidator<TArgs>(Bound.DataTemplate(element as DataTemplate, type));
      }
      else if (element is Style) {
        return new BindingValidator<TArgs>(Bound.Style(element as Style, type));
      }
      else if (element is GroupStyle) {
        return new BindingValidator<TArgs>(Bound.GroupStyle(element as GroupStyle, type));
      }
      else if (element is DependencyObject) {
        return new BindingValidator<TArgs>(Bound.DependencyObject(element as DependencyObject, type));
      }
      else {
        throw new NotSupportedException(string.Format("Resources of type '{0}' are not supported", element.GetType().FullName));
      }
    }

  }

}

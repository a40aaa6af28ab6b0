namespace MvvmPearls.Utilities.Reflection {

  using System;
  using System.Reflection;

  public static class DelegateUtility {

    /// <summary>
    /// Creates a <see cref="Delegate"/> from the type of the delegate and the method info.
    /// This method deals with static methods.
    /// </summary>
    /// <param name="type">The type of the Delegate</param>
    /// <param name="owner">The instance of the object on which the method lives</param>
    /// <param name="method">The MethodInfo describing the Method</param>
    /// <returns>The newly created delegate</returns>
    public static Delegate CreateDelegate(Type type, object owner, MethodInfo method) {
      // For a static method, owner is ignored. For an instance method, owner must be compatible
      // with it, or Delegate.CreateDelegate throws ArgumentException.
      if (method.IsStatic) {
        return Delegate.CreateDelegate(type, method);
      }

      return Delegate.CreateDelegate(type, owner, method);
    }

  }

}

namespace MvvmPearls {

  using System;
  using System.Linq.Expressions;
  using System.Reflection;

  /// <summary>
  /// Reads the property that a lambda such as x => x.Name names.
  /// </summary>
  public static class ReflectOn<T> {

    /// <summary>
    /// The property at the end of the expression; a value-type property boxed to object
    /// (x => x.Count as Func&lt;T, object&gt;) is unwrapped first.
    /// </summary>
    public static PropertyInfo GetProperty<TResult>(Expression<Func<T, TResult>> property) {
      Expression body = property.Body;
      if (body.NodeType == ExpressionType.Convert || body.NodeType == ExpressionType.ConvertChecked) {
        body = ((UnaryExpression)body).Operand;
      }

      var member = body as MemberExpression;
      var info = member != null ? member.Member as PropertyInfo : null;
      if (info == null) {
        throw new ArgumentException("The expression does not name a property: " + property, "property");
      }
      return info;
    }

  }

}

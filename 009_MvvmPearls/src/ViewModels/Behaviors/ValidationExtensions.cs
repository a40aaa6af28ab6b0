/*
 * Extension methods that register common rules on an IValidationBehavior, each in two forms: a
 * property name plus a getter, or a single expression naming the property. Email, integer, host
 * name and custom pattern checks are each built as a validator and passed to AddRule.
 */
using System;
using System.Linq.Expressions;
using System.Text.RegularExpressions;
using SELLELIN.Tools.Validators;
using SELLELIN.Tools.ValidationRules;

namespace MvvmPearls.ViewModels.Behaviors
{
  public static class ValidationExtensions
  {
    public const String EMAIL_REGEX
      = @"^(?<name>[^\s@;,]+)@(?<domain>[^\s@;,]+)\s*;?\s*$";

    /// <summary>
    /// Matches addresses separated by a semicolon or comma with optional spaces: "a@b, c@d;"
    /// matches, but "a@b; c@d," fails, and a space alone does not separate two addresses.
    /// </summary>
    public const String EMAIL_LIST_REGEX
      = @"^([^\s@;,]+@[^\s@;,]+\s*[;,]\s*)*([^\s@;,]+)@([^\s@;,]+)\s*;?\s*$";

    public static void ValidateAsEmail<TOwner>(this IValidationBehavior<TOwner> behavior,
      String property, Func<TOwner, String> getProp,
      bool required = true,
      String errMsg = null)
    {
      // Compiled makes repeated matching faster at the cost of building the regex up front;
      // Required and ErrorMessage pass straight through from the arguments.
      behavior.AddRule(property, getProp, new RegexValidator(EMAIL_REGEX)
      {
        Options = RegexOptions.Compiled,
        Required = required,
        ErrorMessage = errMsg,
      });
    }

    /// <summary>
    /// The same rule as above, with the name and getter taken from one expression.
    /// </summary>
    public static void ValidateAsEmail<TOwner>(this IValidationBehavior<TOwner> behavior,
      Expression<Func<TOwner, String>> property,
      bool required = true,
      String errMsg = null)
    {
      behavior.AddRule(property, new RegexValidator(EMAIL_REGEX)
      {
        Options = RegexOptions.Compiled,
        Required = required,
        ErrorMessage = errMsg,
      });
    }

    public static void ValidateAsEmailList<TOwner>(this IValidationBehavior<TOwner> behavior,
      String property, Func<TOwner, String> getProp,
      bool required = true,
      String errMsg = null)
    {
      behavior.AddRule(property, getProp, new RegexValidator(EMAIL_LIST_REGEX)
      {
        Options = RegexOptions.Compiled,
        Required = required,
        ErrorMessage = errMsg,
      });
    }

    public static void ValidateAsEmailList<TOwner>(this IValidationBehavior<TOwner> behavior,
      Expression<Func<TOwner, String>> property,
      bool required = true,
      String errMsg = null)
    {
      behavior.AddRule(property, new RegexValidator(EMAIL_LIST_REGEX)
      {
        Options = RegexOptions.Compiled,
        Required = required,
        ErrorMessage = errMsg,
      });
    }

    public static void ValidateAsInt<TOwner>(this IValidationBehavior<TOwner> behavior,
      String property, Func<TOwner, String> getProp)
    {
      behavior.AddRule(property, getProp, new IntValidator());
    }

    public static void ValidateAsInt<TOwner>(this IValidationBehavior<TOwner> behavior,
      Expression<Func<TOwner, String>> property)
    {
      behavior.AddRule(property, new IntValidator());
    }

    public static void ValidateAsInt<TOwner>(this IValidationBehavior<TOwner> behavior,
      String property, Func<TOwner, String> getProp,
      int lowBound, int highBound, bool required = true)
    {
      // The validator's third argument is !required, so required: true passes false and required:
      // false passes true.
      behavior.AddRule(property, getProp, new IntValidator(lowBound, highBound, !required));
    }

    public static void ValidateAsInt<TOwner>(this IValidationBehavior<TOwner> behavior,
      Expression<Func<TOwner, String>> property,
      int lowBound, int highBound, bool required = true)
    {
      behavior.AddRule(property, new IntValidator(lowBound, highBound, !required));
    }

    public static void ValidateAsHost<TOwner>(this IValidationBehavior<TOwner> behavior,
      String property, Func<TOwner, String> getProp)
    {
      behavior.AddRule(property, getProp, new HostNameValidator ());
    }

    public static void ValidateAsHost<TOwner>(this IValidationBehavior<TOwner> behavior,
      Expression<Func<TOwner, String>> property)
    {
      behavior.AddRule(property, new HostNameValidator ());
    }

    public static void ValidateWithRegex<TOwner>(this IValidationBehavior<TOwner> behavior,
      String property, Func<TOwner, String> getProp,
      String regex,
      RegexOptions options = RegexOptions.None,
      String errMsg = null)
    {
      // Unlike the email rules, Required is not set here, so the validator keeps its own default;
      // options default to RegexOptions.None.
      behavior.AddRule(property, getProp, new RegexValidator(regex)
      {
        Options = options,
        ErrorMessage = errMsg,
      });
    }

    public static void ValidateWithRegex<TOwner>(this IValidationBehavior<TOwner> behavior,
      Expression<Func<TOwner, String>> property,
      String regex,
      RegexOptions options = RegexOptions.None,
      String errMsg = null)
    {
      behavior.AddRule(property, new RegexValidator (regex)
      {
        Options = options,
        ErrorMessage = errMsg,
      });
    }
  }
}

/*
 * Registers rules that validate an owner object, on top of the non-generic validation state and
 * IDataErrorInfo. Rules can target one property, named by an expression or by a name plus a
 * getter, or the whole owner.
 */
using System;
using SELLELIN.Validations;
using System.Linq.Expressions;

namespace MvvmPearls.ViewModels.Behaviors
{
    /// <summary>
    /// Returns whether the value passes, and hands back a message through the out parameter.
    /// </summary>
    public delegate bool ValidationFunction<T>(T validationObject, out string message);
    public interface IValidationBehavior<TOwner> : IValidationBehavior, System.ComponentModel.IDataErrorInfo
    {
        TOwner Owner { get; set; }
        /// <summary>
        /// Rules take four forms: a predicate with a fixed message, a ValidationFunction, a
        /// function returning a message string, or an IValidator.
        /// </summary>
        void AddRule<TProperty>(Expression<Func<TOwner, TProperty>> property, Func<TProperty, bool> rule, string errorMessage);
        void AddRule<TProperty>(string propertyName, Func<TOwner, TProperty> property, Func<TProperty, bool> rule, string errorMessage);
        void AddRule(Func<TOwner, bool> rule, string errorMessage);

        void AddRule<TProperty>(Expression<Func<TOwner, TProperty>> property, ValidationFunction<TProperty> rule);
        void AddRule<TProperty>(string propertyName, Func<TOwner, TProperty> property, ValidationFunction<TProperty> rule);

        void AddRule<TProperty>(Expression<Func<TOwner, TProperty>> property, Func<TProperty, string> rule);
        void AddRule(ValidationFunction<TOwner> rule);
        void AddRule(Func<TOwner, string> rule);

        void AddRule<TProperty>(string propertyName, Func<TOwner, TProperty> property, IValidator<TProperty> validator);
        void AddRule<TProperty>(Expression<Func<TOwner, TProperty>> property, IValidator<TProperty> validator);
        void AddRule(IValidator<TOwner> validator);

        void ClearRules();
    }
}

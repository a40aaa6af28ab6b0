using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using SELLELIN.Validations;
using SELLELIN.Tools;
using MvvmPearls.Exceptions;

namespace MvvmPearls.ViewModels.Behaviors
{
	/// <summary>
	/// A validation rule that is run on demand and then cached until a reset is requested.
	/// </summary>
	public class OnDemandValidationBehavior<TOwner> : IValidationBehavior<TOwner>, IValidationBehavior, IDataErrorInfo
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="OnDemandValidationBehavior{TOwner}" /> class.
		/// </summary>
		public OnDemandValidationBehavior()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="OnDemandValidationBehavior{TOwner}" /> class.
		/// </summary>
		/// <param name="owner">The owner that serves as the root validation object and owner of the validation behavior.</param>
		public OnDemandValidationBehavior(TOwner owner)
		{
			// The parameterless constructor leaves Owner unset, and every query then throws
			// through VerifyOwner until Owner is assigned.
			Owner = owner;
		}

		/// <summary>
		/// Gets or sets the owner of this validation behavior.
		/// </summary>
		public TOwner Owner { get; set; }

		/// <summary>
		/// Gets the list of property rules.
		/// </summary>
		/// <remarks>
		/// A listing of property rules.
		/// </remarks>
		protected ListDictionary<string, Tuple<Func<TOwner, object>, ValidationRule<object>>> PropertyRules
		{
			get
			{
				// Created on first access. Each property name maps to a list of getter and rule
				// pairs, so several rules can share one name.
				if (m_propRules == null)
					m_propRules = new ListDictionary<string, Tuple<Func<TOwner, object>, ValidationRule<object>>>();
				return m_propRules;
			}
		}

		private ListDictionary<string, Tuple<Func<TOwner, object>, ValidationRule<object>>> m_propRules;

		/// <summary>
		/// Gets the rules.
		/// </summary>
		/// <value>
		/// The rules.
		/// </value>
		protected IList<ValidationRule<TOwner>> Rules
		{
			get
			{
				// Created on first access. These rules take the whole owner rather than one
				// property value.
				if (m_rules == null)
					m_rules = new List<ValidationRule<TOwner>>();
				return m_rules;
			}
		}

		private List<ValidationRule<TOwner>> m_rules;



		/// <summary>
		/// msg is set to errorMessage whether the rule passes or fails; only the returned bool
		/// decides validity.
		/// </summary>
		private ValidationFunction<object> BuildRule<TProperty>(Func<TProperty, bool> rule, string errorMessage)
		{
			return (object value, out string msg) =>
			{
				msg = errorMessage;
				return rule((TProperty)value);
			};
		}


		private ValidationFunction<TOwner> BuildRule(Func<TOwner, bool> rule, string errorMessage)
		{
			return (TOwner value, out string msg) =>
			{
				msg = errorMessage;
				return rule(value);
			};
		}

		/// <summary>
		/// Adds a rule.
		/// </summary>
		/// <param name="property">The property being validated.</param>
		/// <param name="rule">The rule being validated against.</param>
		/// <param name="errorMessage">The message to show if the property is not validated.</param>
		public void AddRule<TProperty>(Expression<Func<TOwner, TProperty>> property, Func<TProperty, bool> rule, string errorMessage)
		{
			// The key comes from the expression, so x => x.Title files the rule under "Title",
			// which is the name the indexer receives.
			var name = ReflectOn<TOwner>.GetProperty(property).Name;
			// The expression is compiled once here, not on every validation.
			var getProperty = property.Compile();

			// Boxes the value to object so that rules for properties of different types can share
			// one dictionary.
			var getPropertyValue = new Func<TOwner, object>(owner => getProperty(owner));
			var function = BuildRule<TProperty>(rule, errorMessage);
			var valRule = new ValidationRule<object>(function);

			var item = Tuple.Create(getPropertyValue, valRule);
			PropertyRules.AddItem(name, item);
		}

		/// <summary>
		/// Adds a rule.
		/// </summary>
		/// <param name="propertyName">Name of the property.</param>
		/// <param name="property">The property to validate against.</param>
		/// <param name="rule">The rule to validate against.</param>
		/// <param name="errorMessage">The message to show if the property is not validated.</param>
		public void AddRule<TProperty>(string propertyName, Func<TOwner, TProperty> property, Func<TProperty, bool> rule, string errorMessage)
		{
			// propertyName is not checked against the getter; the rule is found only under the
			// name given here.
			var getPropertyValue = new Func<TOwner, object>(owner => property(owner));
			var function = BuildRule<TProperty>(rule, errorMessage);
			var valRule = new ValidationRule<object>(function);

			var item = Tuple.Create(getPropertyValue, valRule);
			PropertyRules.AddItem(propertyName, item);
		}

		/// <summary>
		/// Adds an on-demand rule to the validation for the root object.
		/// </summary>
		/// <param name="rule">The rule to add.</param>
		/// <param name="errorMessage">The error message to show should the property not be validated.</param>
		public void AddRule(Func<TOwner, bool> rule, string errorMessage)
		{
			Rules.Add(new ValidationRule<TOwner>(BuildRule(rule, errorMessage)));
		}

		/// <summary>
		/// Adds a rule to the validation for the given property.
		/// </summary>
		/// <typeparam name="TProperty">The type of the property being validated.</typeparam>
		/// <param name="property">The property part of the owner being validated.</param>
		/// <param name="rule">The rule to validate against.</param>
		public void AddRule<TProperty>(Expression<Func<TOwner, TProperty>> property, ValidationFunction<TProperty> rule)
		{
			var name = ReflectOn<TOwner>.GetProperty(property).Name;
			var getProperty = property.Compile();
			var getPropertyValue = new Func<TOwner, object>(owner => getProperty(owner));

			// Casts the boxed value back to TProperty and passes the rule's own message through
			// unchanged.
			ValidationFunction<object> propValRule = (object value, out string msg) => rule((TProperty)value, out msg);
			var valRule = new ValidationRule<object>(propValRule);

			var item = Tuple.Create(getPropertyValue, valRule);
			PropertyRules.AddItem(name, item);
		}


		/// <summary>
		/// Adds a rule to the validation for the given property.
		/// </summary>
		/// <typeparam name="TProperty">The type of the property being validated.</typeparam>
		/// <param name="propertyName">The name of the property being validated.</param>
		/// <param name="property">The property being validated.</param>
		/// <param name="rule">The rule to validate against.</param>
		public void AddRule<TProperty>(string propertyName, Func<TOwner, TProperty> property, ValidationFunction<TProperty> rule)
		{
			var getPropertyValue = new Func<TOwner, object>(owner => property(owner));

			ValidationFunction<object> propValRule = (object value, out string msg) => rule((TProperty)value, out msg);
			var valRule = new ValidationRule<object>(propValRule);

			var item = Tuple.Create(getPropertyValue, valRule);
			PropertyRules.AddItem(propertyName, item);
		}


		/// <summary>
		/// Adds a rule to the validation for the given property.
		/// </summary>
		/// <typeparam name="TProperty">The type of the property being validated.</typeparam>
		/// <param name="property">The property being validated.</param>
		/// <param name="rule">The rule being validated against.  A null response from the rule will be seen as valid.</param>
		public void AddRule<TProperty>(Expression<Func<TOwner, TProperty>> property, Func<TProperty, string> rule)
		{
			var name = ReflectOn<TOwner>.GetProperty(property).Name;
			var getProperty = property.Compile();

			var getPropertyValue = new Func<TOwner, object>(owner => getProperty(owner));
			ValidationFunction<object> propValRule = (object value, out string msg) =>
			{
				// Only null counts as valid; any other string, including an empty one, fails the
				// rule and becomes its message.
				msg = rule((TProperty)value);
				return msg == null;
			};

			var valRule = new ValidationRule<object>(propValRule);
			var item = Tuple.Create(getPropertyValue, valRule);
			PropertyRules.AddItem(name, item);
		}

		/// <summary>
		/// Adds a new rule for the validation for the root object.
		/// </summary>
		/// <param name="rule">The rule being validated against.</param>
		public void AddRule(ValidationFunction<TOwner> rule)
		{
			Rules.Add(new ValidationRule<TOwner>(rule));
		}

		/// <summary>
		/// Adds a new rule for the validation for the root object.
		/// </summary>
		/// <param name="rule">The rule being validated against.  A null response will be seen as valid.</param>
		public void AddRule(Func<TOwner, string> rule)
		{
			ValidationFunction<TOwner> valRule = (TOwner owner, out string msg) =>
			{
				msg = rule(owner);
				return msg == null;
			};

			AddRule(valRule);
		}


		/// <summary>
		/// Adds a rule to the validation for the given property.
		/// </summary>
		/// <typeparam name="TProperty">The type of the property being validated.</typeparam>
		/// <param name="propertyName">The property value's name.</param>
		/// <param name="property">The property value's getter.</param>
		/// <param name="validator">The validator for the property value.</param>
		public void AddRule<TProperty>(string propertyName, Func<TOwner, TProperty> property, IValidator<TProperty> validator)
		{
			// Throws ValidationBehaviorException when Owner is not set yet. With the parameterless
			// constructor, set Owner before adding validator rules.
			VerifyOwner();
			// The culture is read each time the rule runs, not when the rule is added.
			ValidationFunction<object> propRule = (object value, out string msg) => validator.Validate((TProperty)value, out msg, CultureInfo.CurrentUICulture);
			var valRule = new ValidationRule<object>(propRule);
			var item = Tuple.Create(new Func<TOwner, object>(owner => property(owner)), valRule);
			PropertyRules.AddItem(propertyName, item);
		}

		/// <summary>
		/// Adds a rule to the validation for the given property.
		/// </summary>
		/// <typeparam name="TProperty">The type of the property being validated.</typeparam>
		/// <param name="property">The property for which to add the validation rule.</param>
		/// <param name="validator">The object that contains logic for validation.</param>
		public void AddRule<TProperty>(Expression<Func<TOwner, TProperty>> property, IValidator<TProperty> validator)
		{
			VerifyOwner();
			var name = ReflectOn<TOwner>.GetProperty(property).Name;
			var getProperty = property.Compile();

			var getPropertyValue = new Func<TOwner, object>(owner => getProperty(owner));
			ValidationFunction<object> propValRule = (object value, out string msg) => validator.Validate((TProperty)value, out msg, CultureInfo.CurrentUICulture);
			var valRule = new ValidationRule<object>(propValRule);
			var item = Tuple.Create(getPropertyValue, valRule);
			PropertyRules.AddItem(name, item);
		}


		/// <summary>
		/// Adds a new rule for the validation for the root object.
		/// </summary>
		/// <param name="validator">The object that contains logic for validation.</param>
		public void AddRule(IValidator<TOwner> validator)
		{
			ValidationFunction<TOwner> valRule = (TOwner owner, out string msg) => validator.Validate(owner, out msg, CultureInfo.CurrentUICulture);
			AddRule(valRule);
		}

		/// <summary>
		/// Removes all rules from this validation behavior.  Including rules from both
		/// the class and properties.
		/// </summary>
		public void ClearRules()
		{
			// Removes both property rules and root rules.
			PropertyRules.Clear();
			Rules.Clear();
		}


		/// <summary>
		/// Updates all the rules.
		/// </summary>
		protected void UpdateAllRules()
		{
			// Root rules run before property rules. Nothing is cached between queries, so every
			// validity query runs this again.
			UpdateRules();
			UpdateAllPropertyRules();
		}

		/// <summary>
		/// Updates the rules for the root object.
		/// </summary>
		protected void UpdateRules()
		{
			Rules.ForEach(rule => rule.Update(Owner));
		}

		/// <summary>
		/// Updates all the rules for all the properties.
		/// </summary>
		protected void UpdateAllPropertyRules()
		{
			PropertyRules.Items.ForEach(rule => UpdatePropertyRule(rule));
		}


		/// <summary>
		/// Updates the property rules for the given property and its rules.
		/// </summary>
		/// <param name="property">The property to update rules for.</param>
		protected void UpdatePropertyRules(string property)
		{
			IList<Tuple<Func<TOwner, object>, ValidationRule<object>>> rules;
			if (PropertyRules.TryGetValue(property, out rules))
				rules.ForEach(rule => UpdatePropertyRule(rule));
		}


		/// <summary>
		/// Updates a property rule as necessary.
		/// </summary>
		/// <param name="rule">The rule to be updated.</param>
		protected void UpdatePropertyRule(Tuple<Func<TOwner, object>, ValidationRule<object>> rule)
		{
			// Reads the current value from Owner on each update, so results reflect the owner's
			// state at query time.
			var value = rule.Item1(Owner);
			rule.Item2.Update(value);
		}


		/// <summary>
		/// Gets a value indicating whether the root object has an error or not.
		/// </summary>
		/// <value>
		///   <c>true</c> if this instance has error; otherwise, <c>false</c>.
		/// </value>
		public bool HasError
		{
			get
			{
				// Re-runs every rule on each read, so costly rules run again for HasError, IsValid
				// and Error alike.
				VerifyOwner();
				UpdateAllRules();
				if (Rules.Any(rule => !rule.Valid))
					return true;
				else
					return PropertyRules.Items.Any(rule => !rule.Item2.Valid);
			}
		}

		/// <summary>
		/// Gets a value indifferent as to whether this instance is valid or not.
		/// </summary>
		/// <value>
		///   <c>true</c> if this instance is valid; otherwise, <c>false</c>.
		/// </value>
		public bool IsValid
		{
			get
			{
				VerifyOwner();
				UpdateAllRules();
				if (Rules.All(rule => rule.Valid))
					return PropertyRules.Items.All(rule => rule.Item2.Valid);
				else
					return false;
			}
		}

		/// <summary>
		/// Gets a value indifferent as to whether this maintains a property with an error or not.
		/// </summary>
		/// <param name="property">The property to verify.</param>
		/// <returns>A value that indicates whether this instance has an error with some property.</returns>
		public bool HasPropertyError(string property)
		{
			VerifyOwner();
			UpdatePropertyRules(property);
			IList<Tuple<Func<TOwner, object>, ValidationRule<object>>> rules;
			if (PropertyRules.TryGetValue(property, out rules))
			{
				return rules.Any(rule => !rule.Item2.Valid);
			}

			return false;
		}

		/// <summary>
		/// Gets the error messages of all failing rules, separated by new lines.
		/// </summary>
		public string Error
		{
			get 
			{
				VerifyOwner();
				// HasError has just re-run every rule, so the Valid flags read below are current.
				if (HasError)
				{
					var roots = Rules.Where(rule => !rule.Valid).Select(rule => rule.Error);
					var props = PropertyRules.Items.Where(rule => !rule.Item2.Valid).Select(rule => rule.Item2.Error);
					// Root messages come first, then property messages. For example, failing rules
					// with messages "A" and "B" give "A\nB".
					var msgs = roots.Concat(props);
					return String.Join("\n", msgs);
				}

				// Returns null, not an empty string, when every rule passes.
				return null;
			}
		}

		/// <summary>
		/// Gets the error messages of the failing rules for the given property, separated by new lines.
		/// </summary>
		/// <param name="columnName">The name of the property.</param>
		public string this[string columnName]
		{
			get
			{
				VerifyOwner();
				// A name with no rules returns null without running anything. Otherwise only that
				// property's rules are re-run.
				if (!PropertyRules.ContainsKey(columnName))
					return null;

				UpdatePropertyRules(columnName);
				var rules = PropertyRules[columnName].Where(rule => !rule.Item2.Valid).Select(rule => rule.Item2.Error);
				if (rules.Any())
					return String.Join("\n", rules);
				else
					return null;
			}
		}

		private void VerifyOwner()
		{
			// For a value-type TOwner this comparison is always false, so no exception is thrown.
			if (Owner == null)
				throw new ValidationBehaviorException("No owner specified for validation behavior.");
		}
	}
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Linq.Expressions;
using SELLELIN.Tools;
using SELLELIN.Validations;

namespace MvvmPearls.ViewModels.Behaviors
{
    /// <summary>
    /// Validation behavior that holds property rules and general rules for an owner (typically the view model)
    /// and reports their errors through IDataErrorInfo.
    /// </summary>
    /// <typeparam name="TOwner">Type of the object whose data is validated.</typeparam>
    public class OnChangeValidationBehavior<TOwner> : IValidationBehavior<TOwner>, IDataErrorInfo
    {
        /// <summary>
        /// Property rules are keyed by property name, and each name maps to a list of rules. Both
        /// fields start null and are created on first use, so code reads them through PropertyRules
        /// and Rules.
        /// </summary>
        ListDictionary<String, ValidationRule<Object>> m_propRules;
        List<ValidationRule<TOwner>> m_rules;
        
        /// <summary>
        /// Default constructor
        /// </summary>
        public OnChangeValidationBehavior()
        {
        }
    
        /// <summary>
        /// Constructor that accepts an owner.
        /// </summary>
        /// <param name="owner"></param>
        public OnChangeValidationBehavior(TOwner owner)
        {
            // Every AddRule hands the current Owner to the new rule and throws if none is set, so
            // the owner must exist before rules are added.
            Owner = owner;
        }
    
        /// <summary>
        /// Validation behavior owner (typically the viewmodel instance)
        /// </summary>
        public TOwner Owner
        {
            // Reassigning Owner does not retarget property rules already added, since each
            // received the owner when created. UpdateRules does pass the current Owner to the
            // general rules.
            get;
            set;
        }
        
        /// <summary>
        /// Container holding the property rules
        /// </summary>
        protected ListDictionary<String, ValidationRule<Object>> PropertyRules
        {
            get
            {
                // Created lazily, so an instance built with the default constructor works without
                // further setup.
                if (m_propRules == null)
                {
                    m_propRules = new ListDictionary<string, ValidationRule<Object>>();
                }
                return m_propRules;
            }
        }
    
        /// <summary>
        /// Container holding the general rules
        /// </summary>
        protected IList<ValidationRule<TOwner>> Rules
        {
            get
            {
                if (m_rules == null)
                {
                    m_rules = new List<ValidationRule<TOwner>>();
                }
                return m_rules;
            }
        }
    
        /// <summary>
        /// The message is assigned even when the rule passes. Error and the indexer only read
        /// messages of failing rules. The cast expects the boxed value from a getter typed
        /// TProperty.
        /// </summary>
        ValidationFunction<Object> BuildRule<TProperty>( Func<TProperty,bool> rule, string errorMessage )
        {
            return ( object value, out string msg ) =>
            {
                msg = errorMessage;
                return rule( (TProperty)value );
            };
        }
    
        /// <summary>
        /// Owner-level counterpart of the wrapper above; the message is likewise set on every
        /// evaluation.
        /// </summary>
        ValidationFunction<TOwner> BuildRule( Func<TOwner, bool> rule, string errorMessage )
        {
            return ( TOwner value, out string msg ) =>
            {
                msg = errorMessage;
                return rule( value );
            };
        }
    
        /// <summary>
    	/// AddRule allows you to add a property validation rule with a strongly typed getProperty function and a rule and its
    	/// error message.
    	/// </summary>
    	/// <typeparam name="TProperty">Type of property to evaluate.</typeparam>
    	/// <param name="property">Function to access the property on the specified owner for validation.</param>
    	/// <param name="rule">Function that defines the validation rule to perform.</param>
    	/// <param name="errorMessage">Error message that is shown when this rule fails.</param>
        public void AddRule<TProperty>( Expression<Func<TOwner, TProperty>> property, Func<TProperty,bool> rule, string errorMessage )
        {
            VerifyOwner();
            
            // The name taken from the expression keys the rule. It must equal the name a binding
            // passes to the indexer, or the rule's errors never reach that control.
            string propertyName = ReflectOn<TOwner>.GetProperty( property ).Name;
            // The expression is compiled once here rather than on each evaluation.
            Func<TOwner,TProperty> getProperty = property.Compile();
            // Boxing to Object lets rules for properties of any type share one
            // ValidationRule<Object> container.
            Func<TOwner, Object> outGet = (TOwner owner) =>
            {
                return getProperty( owner );
            };
            
            var rule2 = new ValidationRule<TOwner,Object>( Owner,
                propertyName, outGet, BuildRule<TProperty>( rule, errorMessage ) );
            // Update runs before the rule is stored. If it throws, the rule is not registered.
            rule2.Update();
            
            PropertyRules.AddItem( propertyName, rule2 );
        }
    
        /// <summary>
    	/// AddRule allows you to add a property validation rule with a strongly typed getProperty function and a rule and its
    	/// error message.
    	/// </summary>
    	/// <typeparam name="TProperty">Type of property to evaluate.</typeparam>
        /// <param name="propertyName">Name of the property that is being evaluated with this rule.</param>
    	/// <param name="property">Function to access the property on the specified owner for validation.</param>
    	/// <param name="rule">Function that defines the validation rule to perform.</param>
    	/// <param name="errorMessage">Error message that is shown when this rule fails.</param>
        public void AddRule<TProperty>( String propertyName, Func<TOwner, TProperty> property, Func<TProperty,bool> rule, string errorMessage )
        {
            // The given name is never checked against the getter. A mismatch files the errors
            // under a name no binding asks for.
            VerifyOwner();

            Func<TOwner, Object> outProp = (TOwner owner) =>
            {
                return property( owner );
            };

            var rule2 = new ValidationRule<TOwner, Object>( Owner,
                propertyName, outProp, BuildRule<TProperty>( rule, errorMessage ) );
            rule2.Update();

            PropertyRules.AddItem(propertyName, rule2);
        }
    
        /// <summary>
        /// Adds a general validation rule to the rule set.  Use this function if you need to define a validation rule that
        /// is not tied directly to a specific property.
        /// </summary>
        /// <param name="rule">General rule function for validation.</param>
        /// <param name="errorMessage">Error message to report when validation fails.</param>
        public void AddRule( Func<TOwner,bool> rule, String errorMessage )
        {
            VerifyOwner();
            // General rules are not updated when added, unlike property rules. UpdateRules
            // refreshes them.
            Rules.Add( new ObjectValidationRule<TOwner>( Owner, BuildRule( rule, errorMessage ) ) );
        }
    
        /// <summary>
        /// Add a property validation rule with a strongly typed getProperty function and ValidationFunction.
        /// The ValidationFunction provides the implementation of validation as well as the error message to report
        /// when validation fails.
        /// </summary>
        /// <typeparam name="TProperty">Type of property being evaluated.</typeparam>
        /// <param name="property">Function to access the property to be evaluated.</param>
        /// <param name="rule">Function that defines the validation rule to perform.</param>
        public void AddRule<TProperty>( Expression<Func<TOwner, TProperty>> property, ValidationFunction<TProperty> rule )
        {
            VerifyOwner();
    
            string propertyName = ReflectOn<TOwner>.GetProperty( property ).Name;
            
            Func<TOwner, TProperty> getProperty = property.Compile();
            
            Func<TOwner, Object> outGetProperty = ( TOwner owner ) => { return getProperty( owner ); };
            
            // Here the supplied function sets the message itself; the wrapper only unboxes the
            // value.
            ValidationFunction<Object> outRule = (object value, out string msg) =>
                {
                    return rule((TProperty)value, out msg);
                };
            
            var addRule = new ValidationRule<TOwner, Object>( Owner,
                    propertyName, outGetProperty, outRule );
            addRule.Update();
            
            PropertyRules.AddItem( propertyName, addRule );
        }
        
        /// <summary>
        /// Add a property validation rule with a strongly typed getProperty function and ValidationFunction.
        /// The ValidationFunction provides the implementation of validation as well as the error message to report
        /// when validation fails.
        /// </summary>
        /// <typeparam name="TProperty">Type of property being evaluated.</typeparam>
        /// <param name="propertyName">Name that identifies the property being evaluated.</param>
        /// <param name="property">Function to access the property to be evaluated.</param>
        /// <param name="rule">Function that defines the validation rule to perform.</param>
    	public void AddRule<TProperty>( String propertyName, Func<TOwner, TProperty> property, ValidationFunction<TProperty> rule )
    	{
            VerifyOwner();
            
            Func<TOwner, Object> outProp = (TOwner owner) => { return property(owner); };
            ValidationFunction<Object> outRule = (Object value, out String msg) =>
                    {
                        return rule((TProperty)value, out msg);
                    };

            var addRule = new ValidationRule<TOwner,Object>( Owner, propertyName, outProp, outRule );
            addRule.Update();
            
            PropertyRules.AddItem(propertyName, addRule);
    	}

        /// <summary>
        /// Adds a property validation rule whose function returns null if there is no error, otherwise
        /// the error message to report when validation fails.
        /// </summary>
        /// <typeparam name="TProperty">Type of property being evaluated.</typeparam>
        /// <param name="property">Function to access the property to be evaluated.</param>
        /// <param name="rule">Rule function that returns the error message if validation fails.</param>
        public void AddRule<TProperty>( Expression<Func<TOwner, TProperty>> property, Func<TProperty, String> rule )
        {
            VerifyOwner();

            string propertyName = ReflectOn<TOwner>.GetProperty( property ).Name;

            Func<TOwner, TProperty> getProperty = property.Compile();

            Func<TOwner, Object> outGetProperty = ( TOwner owner ) => { return getProperty( owner ); };

            ValidationFunction<Object> outRule = (object value, out string msg) =>
                {
                    // Null means valid. Any other string fails the rule and becomes its message,
                    // including an empty one.
                    msg = rule((TProperty)value);
                    return msg == null;
                };

            var addRule = new ValidationRule<TOwner, Object>( Owner,
                    propertyName, outGetProperty, outRule );
            addRule.Update();

            PropertyRules.AddItem( propertyName, addRule );
        }
    	
        /// <summary>
        /// <para>ValidationFunction is all about self contained validation, with all of the
        /// implementation plus the type it validates all inside of a tidy little function.  In this
        /// overload, we are referring to a ValidationFunction with no type that it acts on, but that
        /// it evaluates the current owner of the validation behavior directly.</para>
        /// <para>
        /// <example>
        ///         public ValidationFunction<TOwner> SimpleValidation = ( TOwner owner, out String msg ) =>
        ///             {
        ///                 msg = "Model data is empty";
        ///                 return owner != null;
        ///             };
        ///
        ///         // Simple example uses ValidationFunction having no specific property type
        ///         // Operates on the current owner rather than a specified property.
        ///         m_validationBehavior.AddRule( SimpleValidation );
        /// </example>
        /// </para>
        /// </summary>
        /// <param name="rule">Rule that validates the owner and provides the error message.</param>
        public void AddRule( ValidationFunction<TOwner> rule )
        {
            VerifyOwner();
            Rules.Add( new ObjectValidationRule<TOwner>( Owner, rule ) );
        }
        
        /// <summary>
        /// Adds a general validation rule to the rule set.  Use this function if you need to define a validation rule that
        /// is not tied directly to a specific property.  This function is different from the AddRule( Func<TOwner,bool>, String )
        /// implementation such that the rule returns null if there is no error, otherwise it is assumed that the rule fails
        /// and error reporting is expected. In this case, the function returns the error message string when validation fails.
        /// </summary>
        /// <param name="rule">General rule function for validation that returns the error message if validation fails.</param>
        public void AddRule( Func<TOwner, String> rule )
        {
            // The owner check happens in the AddRule overload this delegates to.
            var verifyRule = new ValidationFunction<TOwner>(( TOwner owner, out string msg) =>
                {
                    msg = rule(owner);
                    return msg == null;
                } );

            AddRule( verifyRule );
        }
        /// <summary>
        /// AddRule allows you to add a property validation rule with a strongly typed getProperty function and a predefined
        /// IValidator implementation and its accompanying error message generated by the Validate function.  You may use the
        /// predefined set of validators or added your own as you see fit.
        /// </summary>
        /// <typeparam name="TProperty">Type of property to evaluate.</typeparam>
        /// <param name="propertyName">Name of the property that is being evaluated with this rule.</param>
        /// <param name="property">Function to access the property on the specified owner for validation.</param>
        /// <param name="validator">Predefined implementation of IValidator who's job it is to validate a property and generate a useful error message.</param>
        public void AddRule<TProperty>( String propertyName, Func<TOwner, TProperty> property, IValidator<TProperty> validator )
        {
            VerifyOwner();
    
            // CurrentUICulture is read each time the rule runs, so messages follow the culture of
            // the running thread at that moment.
            var outValidator = new ValidationFunction<Object>( (object value, out String msg) => 
                { return validator.Validate( (TProperty)value, out msg, CultureInfo.CurrentUICulture ); } );
            var addRule = new ValidationRule<TOwner, Object>( Owner, propertyName, (TOwner owner) => { return property(owner); }, outValidator );
            addRule.Update();
            PropertyRules.AddItem( propertyName, addRule );
        }

        /// <summary>
        /// AddRule allows you to add a property validation rule with a strongly typed getProperty function and a predefined
        /// IValidator implementation and its accompanying error message generated by the Validate function.  You may use the
        /// predefined set of validators or added your own as you see fit.
        /// </summary>
        /// <typeparam name="TProperty">Type of property to evaluate.</typeparam>
        /// <param name="property">Function to access the property on the specified owner for validation.</param>
        /// <param name="validator">Predefined implementation of IValidator who's job it is to validate a property and generate a useful error message.</param>
        public void AddRule<TProperty>( Expression<Func<TOwner, TProperty>> property, IValidator<TProperty> validator )
        {
            VerifyOwner();

            string propertyName = ReflectOn<TOwner>.GetProperty( property ).Name;
            Func<TOwner, TProperty> getProperty = property.Compile();
            var outValidator = new ValidationFunction<Object>( (object value, out String msg) =>
                    { return validator.Validate( (TProperty)value, out msg, CultureInfo.CurrentUICulture ); } );
            var addRule = new ValidationRule<TOwner, Object>( Owner, propertyName, (TOwner owner) => { return getProperty(owner); }, outValidator );
            addRule.Update();

            PropertyRules.AddItem( propertyName, addRule );
        }

        /// <summary>
        /// Adds a general validation rule that uses an IValidator implementation to validate the current owner.
        /// </summary>
        /// <param name="validator">Predefined implementation of IValidator who's job it is to validate the owner and generate a useful error message.</param>
        public void AddRule( IValidator<TOwner> validator )
        {
            // Wraps the validator as an owner-level rule; the culture is read on each evaluation,
            // as above.
            var rule = new ValidationFunction<TOwner>(( TOwner owner, out string msg) =>
                { return validator.Validate( owner, out msg, CultureInfo.CurrentUICulture ); } );

            AddRule( rule );
        }

        /// <summary>
        /// Clear out any validation rules that have been added to the validation behavior.
        /// </summary>
        public void ClearRules()
        {
            // Only rules are removed; Owner stays set, so new rules can be added at once.
            PropertyRules.Clear();
            Rules.Clear();
        }

        /// <summary>
        /// This method updates the validation for all general rules.  This is a potentially very expensive call
        /// to make, however it is always useful to want to update all validation when there is a significant
        /// change such as when a new file is loaded from disk.
        /// </summary>
        public void UpdateRules()
        {
            // Only general rules are refreshed, each with the current Owner. Property rules keep
            // their state.
            Rules.ForEach( (rule) => { rule.Update( Owner ); });
        }

        //------------------ Validity Check APIs -------------------

        void VerifyOwner()
        {
            // For a value-type TOwner the boxed owner is never null, so this check never throws.
            if ( Object.Equals( Owner, null ) )
            {
                throw new Exceptions.ValidationBehaviorException("No owner specified for validation behavior.");
            }
        }

        /// <summary>
        /// The HasError property is a very simple method to determine if all rules have passed or not
        /// for validation of the model's data.  This is very useful at the model/viewmodel level to
        /// determine if something should be done or not before taking any further action.
        /// </summary>
        public bool HasError
        {
            get
            {
                // With no rules at all this is false. HasError is always the negation of IsValid.
                return Rules.Any( (rule) => { return !rule.Valid; } ) ||
                       PropertyRules.Items.Any( (rule) => { return !rule.Valid; } );
            }
        }


        /// <summary>
        /// True when every general and property rule is valid, including when there are no rules.
        /// </summary>
        public bool IsValid
        {
            get
            {
                return Rules.All( (rule) => { return rule.Valid; } ) &&
                       PropertyRules.Items.All( (rule) => { return rule.Valid; } );
            }
        }

        /// <summary>
        /// This routine specifically checks the rules registered for an individual property.
        /// </summary>
        /// <param name="property"></param>
        /// <returns></returns>
        public bool HasPropertyError( string property )
        {
            IList<ValidationRule<Object>> rules;
            if ( PropertyRules.TryGetValue( property, out rules ) )
            {
                return rules.Any( (rule) => { return !rule.Valid; } );
            }
            return false;
        }
        
        /// <summary>
        /// <para>Error is a part of the requirement of IDataErrorInfo, and as such is useful in being
        /// a potential check for whether we have any errors in our current validators.</para>
        /// <para>This feature is also useful for situations where your UI may have gone out of sync with
        /// your viewmodel and you need an additional safety level in place to determine if you have
        /// any errors.</para>
        /// </summary>
        public string Error
        {
            get
            {
                if ( HasError )
                {
                    // General rule messages come first, then property rule messages, one per line.
                    IEnumerable<String> errorMessages = Rules.Where( (rule) => { return !rule.Valid; } ).Select( (rule) => { return rule.Error; } );
                    IEnumerable<String> errorMessages2 = PropertyRules.Items.Where( (rule) => { return !rule.Valid; } ).Select( (rule) => { return rule.Error; } );
                    
                    errorMessages = errorMessages.Concat( errorMessages2 );

                    return String.Join("\n", errorMessages );
                }
                // Null rather than an empty string signals no errors to IDataErrorInfo consumers.
                return null;
            }
        }

        /// <summary>
        /// One of the useful features of IDataErrorInfo is that it is able to return an error
        /// depending on the data that is requested.  It has dependency also on the binding
        /// in your XAML settings ( ValidatesOnDataErrors="True" ) in which the specified property
        /// has specific rules to validate against.  Any binding usage of property
        /// type validation requires this indexer to be implemented to work.
        /// </summary>
        /// <param name="columnName"></param>
        /// <returns></returns>
        public string this[ string columnName ]
        {
            get
            {
                // Throws when no owner is set, even for a name that has no rules.
                VerifyOwner();

                // If there isn't a binding property requested, we are out of luck and there is no error.
                if ( !PropertyRules.ContainsKey( columnName ) ) return null;

                // Several failing rules on one property are reported together, one message per
                // line.
                IEnumerable<String> errorMessages = PropertyRules[ columnName ].Where( (rule) => { return !rule.Valid; } ).Select( (rule) => { return rule.Error; } );
                
                if ( errorMessages.Any() )
                {
                    return String.Join("\n", errorMessages );
                }
                
                // Null when every rule for the property passes.
                return null;
            }
        }
    }
}

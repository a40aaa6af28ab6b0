/*
 * Supplies IDataErrorInfo for a view model from registered functions. Property validators are
 * keyed by property name and answer the indexer for that name, while object-level validators are
 * consulted only by Error. Error returns the first non-empty message, checking the OnValidate
 * override first, then object-level validators in registration order, then property validators in
 * the dictionary's enumeration order. Warning functions form a separate list; each takes a display
 * flag and the parent and returns true when it passes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace SELLELIN.Tools.ViewModels
{
    public interface IValidationBehavior : IViewModelBehavior, IDataErrorInfo
    {
        bool HasError { get; }

        bool HasWarnings { get; }

        void RegisterValidation( string property, Func<ViewModelBase, string> function );

        void UnregisterValidation( string property );

        void RegisterValidation( Func<ViewModelBase, string> function );

        void UnregisterValidation( Func<ViewModelBase, string> function );

        void RegisterValidationWarning( Func<bool, ViewModelBase, bool> validationFunction );

        void UnregisterValidationWarning( Func<bool, ViewModelBase, bool> validationFunction );

        bool DisplayWarnings( );
    }

    public class ValidationBehavior : IValidationBehavior
    {
        private Dictionary<string, Func<ViewModelBase, string>> m_propValidation = new Dictionary<string, Func<ViewModelBase, string>>( );
        private List<Func<ViewModelBase, string>> m_validation = new List<Func<ViewModelBase, string>>( );

        public ViewModelBase Parent { get; private set; }

        public ValidationBehavior( ViewModelBase parent )
        {
            this.Parent = parent;
        }

        public void RegisterValidation( string property, Func<ViewModelBase, string> function )
        {
            // One validator per property: registering a second one for the same name throws
            // ArgumentException from Dictionary.Add.
            m_propValidation.Add( property, function );
        }

        public void UnregisterValidation( string property )
        {
            m_propValidation.Remove( property );
        }

        public void RegisterValidation( Func<ViewModelBase, string> function )
        {
            m_validation.Add( function );
        }

        public void UnregisterValidation( Func<ViewModelBase, string> function )
        {
            m_validation.Remove( function );
        }

        public bool HasError
        {
            get
            {
                // Recomputes Error on every read, running validators until the first message is
                // found.
                return !String.IsNullOrEmpty( this.Error );
            }
        }

        public string Error
        {
            get
            {
                string str = OnValidate( );
                if ( !string.IsNullOrEmpty( str ) )
                    return str;

                foreach ( Func<ViewModelBase, string> validator in m_validation )
                {
                    str = validator( this.Parent );
                    if ( !string.IsNullOrEmpty( str ) )
                        return str;
                }

                foreach ( Func<ViewModelBase, string> validator in m_propValidation.Values )
                {
                    string output = validator( this.Parent );
                    if ( !string.IsNullOrEmpty( output ) )
                        return output;
                }

                return null;
            }
        }

        /// <summary>
        /// The default adds no object check; a derived class can override it to put a message ahead
        /// of all registered validators.
        /// </summary>
        protected virtual string OnValidate( )
        {
            return null;
        }

        public string this[string columnName]
        {
            get
            {
                Func<ViewModelBase, string> function;
                if ( m_propValidation.TryGetValue( columnName, out function ) )
                    return function( this.Parent );

                // A name with no validator is accepted only if the parent exposes a property by
                // that name; otherwise this message comes back instead of null.
                if ( TypeDescriptor.GetProperties( Parent )[columnName] == null )
                    return "The specified property does not exist for this object.";

                return null;
            }
        }

        private List<Func<bool, ViewModelBase, bool>> m_validationWarnings = new List<Func<bool, ViewModelBase, bool>>( );

        public void RegisterValidationWarning( Func<bool, ViewModelBase, bool> validationFunction )
        {
            m_validationWarnings.Add( validationFunction );
        }

        public void UnregisterValidationWarning( Func<bool, ViewModelBase, bool> function )
        {
            m_validationWarnings.Remove( function );
        }

        public bool HasWarnings
        {
            get
            {
                // Warnings are checked with display false, and HasWarnings is true as soon as any
                // function returns false.
                return !IterateWarnings( false );
            }
        }

        public bool DisplayWarnings( )
        {
            // Runs the same loop with display true, so functions may show their warning; the
            // result is true only if all of them pass.
            return IterateWarnings( true );
        }

        private bool IterateWarnings( bool display )
        {
            foreach ( Func<bool, ViewModelBase, bool> function in m_validationWarnings )
            {
                // Stops at the first failing function, so later ones are not called on that pass.
                if ( !function( display, this.Parent ) )
                    return false;
            }

            return true;
        }
    }
}

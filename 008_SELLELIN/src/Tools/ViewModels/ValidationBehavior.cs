/*
 * Supplies IDataErrorInfo-style error strings and pass/fail warnings for a parent view model from
 * registered delegates, each called with Parent. Error is recomputed on every read, and the
 * indexer answers per property from the keyed validators.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace SELLELIN.Tools.ViewModels
{
    public class ValidationBehavior : IValidationBehavior
    {
        public ViewModelBase Parent { get; private set; }

        public ValidationBehavior(ViewModelBase parent)
        {
            Parent = parent;
        }

        #region IDataErrorInfo Members
        /// <summary>
        /// Keyed validators answer the indexer for their own property and also feed Error; unkeyed
        /// ones feed only Error.
        /// </summary>
        private Dictionary<string, Func<ViewModelBase, string>> m_propValidation = new Dictionary<string, Func<ViewModelBase, string>>();
        private List<Func<ViewModelBase, string>> m_validation = new List<Func<ViewModelBase, string>>();

        public void RegisterValidation(string property, Func<ViewModelBase, string> function)
        {
            // Dictionary.Add throws on a second validator for the same property name, so
            // unregister the old one first.
            m_propValidation.Add(property, function);
        }

        public void UnregisterValidation(string property)
        {
            m_propValidation.Remove(property);
        }


        public void RegisterValidation(Func<ViewModelBase, string> function)
        {
            m_validation.Add(function);
        }

        public void UnregisterValidation(Func<ViewModelBase, string> function)
        {
            m_validation.Remove(function);
        }


        public bool HasError
        {
            // Runs the whole Error chain on each read.
            get { return !String.IsNullOrEmpty(Error); }
        }


        public string Error 
        {
            get 
            {
                // Checks run in a fixed order, OnValidate, then unkeyed validators in registration
                // order, then keyed ones in dictionary order, and the first non-empty message
                // wins; null means every check passed.
                string error = OnValidate();

                if (!String.IsNullOrEmpty(error))
                    return error;

                foreach (var validation in m_validation)
                {
                    error = validation(Parent);
                    if (!String.IsNullOrEmpty(error))
                        return error;
                }

                foreach (var validation in m_propValidation.Values)
                {
                    error = validation(Parent);
                    if (!String.IsNullOrEmpty(error))
                        return error;
                }


                return null;
            }
        }

        /// <summary>
        /// Override to add a check that runs before every registered one.
        /// </summary>
        protected virtual string OnValidate()
        {
            return null;
        }


        public string this[string columnName]
        {
            get
            {
                if (m_propValidation.ContainsKey(columnName))
                    return m_propValidation[columnName](Parent);

                // Properties with no validator pass, but a name the Parent does not expose gets an
                // error message.
                if (TypeDescriptor.GetProperties(Parent)[columnName] == null)
                    return "The specified property does not exist for this object.";

                return null;
            }
        }
        #endregion

        #region IValidationWarningDataErrorInfo Members
        private List<Func<bool, ViewModelBase, bool>> m_validationWarnings = new List<Func<bool, ViewModelBase, bool>>();

        public void RegisterValidationWarning(Func<bool, ViewModelBase, bool> validationFunction)
        {
            m_validationWarnings.Add(validationFunction);
        }

        public void UnregisterValidationWarning(Func<bool, ViewModelBase, bool> function)
        {
            m_validationWarnings.Remove(function);
        }

        public bool HasWarnings
        {
            get
            {
                // True when some warning check fails with display off.
                return !IterateWarnings(false);
            }
        }

        public bool DisplayWarnings()
        {
            // Returns true only when every warning check passes with display on.
            return IterateWarnings(true);
        }

        private bool IterateWarnings(bool display)
        {
            foreach (var warning in m_validationWarnings)
            {
                // Each warning receives the display flag and the parent and returns false to
                // signal a warning; iteration stops at the first false, so later functions are not
                // called.
                bool temp = warning(display, Parent);
                if (!temp)
                    return false;

            }

            return true;
        }
        #endregion
    }
}

using System.Collections.Generic;
using System.Linq;

namespace MvvmPearls.Testability
{
    /// <summary>
    /// The errors a validation found; valid when there are none.
    /// </summary>
    public class ValidationResult
    {
        private readonly List<IError> _errors = new List<IError>();

        public IEnumerable<IError> Errors
        {
            get { return _errors; }
        }

        public bool IsValid
        {
            get { return !_errors.Any(); }
        }

        public void Add(IError error)
        {
            _errors.Add(error);
        }

        public void Add(ValidationResult result)
        {
            _errors.AddRange(result._errors);
        }
    }
}

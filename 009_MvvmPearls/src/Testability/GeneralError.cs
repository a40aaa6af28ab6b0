/*
 * Holds one error report that pairs an element, its bound type and a message. All three are set by
 * the constructor and cannot be changed from outside the class.
 */
namespace MvvmPearls.Testability
{
    public class GeneralError : IError
    {
        #region Constructors (1) 

        public GeneralError(IElement item, BoundType type, string message)
        {
            Element = item;
            Type = type;
            Message = message;
        }

        #endregion Constructors 

        #region Properties (3) 

        public IElement Element { get; private set; }

        public string Message { get; private set; }

        public BoundType Type { get; private set; }

        #endregion Properties 
    }
}

/*
 * Wraps a bound sequence so that each of its items becomes a child element with the same bound
 * type and name. GetChildren is lazy and walks the sequence only as its result is enumerated.
 */
namespace MvvmPearls.Testability {

  using System.Collections;
  using System.Collections.Generic;
  
  public class EnumerableElement : IBoundElement {

    readonly IEnumerable _enumerable;
    readonly BoundType _type;
    readonly string _name;

    internal EnumerableElement(IEnumerable enumerable, BoundType boundType, string name) {
      _enumerable = enumerable;
      this._type = boundType;
      this._name = name;
    }

    public string Name {
      get { return _name; }
    }

    public BoundType Type {
      get { return _type; }
    }

    public IEnumerable<IElement> GetChildren(ElementEnumeratorSettings settings) {
      foreach (object item in _enumerable) {
        // Items for which the settings return no element (null) are skipped.
        IElement element = settings.GetBoundProperty(item, Type, Name);

        if (element != null) {
          yield return element;
        }
      }
    }

    public void Accept(IElementVisitor visitor) {
    }
  
  }

}

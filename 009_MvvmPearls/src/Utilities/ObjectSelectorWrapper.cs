/*
 * Holds one selector entry: an object, or the none or create entry.
 */
namespace MvvmPearls.Utilities
{
  public class ObjectSelectorWrapper<ObjectType>
  {
    public ObjectType Object { get; set; }

    public bool Create { get; set; }

    public bool None
    {
      get { return (Object == null) && (!Create); }
    }
  }
}

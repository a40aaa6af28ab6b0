/*
 * Wraps a ControlTemplate as a DependencyObjectElement built from a fresh tree loaded from the
 * template, and passes itself to element visitors.
 */
using System.Windows.Controls;

namespace MvvmPearls.Testability
{
public class ControlTemplateElement : DependencyObjectElement
{
  
  private readonly ControlTemplate _controlTemplate;

  /// <summary>
  /// Uses an empty baseName.
  /// </summary>
  internal ControlTemplateElement(ControlTemplate controlTemplate, BoundType boundType) 
    : this (controlTemplate, boundType, string.Empty) {}

  internal ControlTemplateElement(ControlTemplate controlTemplate, BoundType boundType, string baseName) 
    : base(controlTemplate.LoadContent(), boundType)
  {
    _controlTemplate = controlTemplate;
    // Example: baseName "Root" with a Button target gives "Root [ControlTemplate Button] ".
    if (_controlTemplate.TargetType != null)
      BaseName = baseName + " [ControlTemplate " + _controlTemplate.TargetType.Name + "] ";
    else
      BaseName = baseName + " [ControlTemplate] ";
  }

  public ControlTemplate ControlTemplate
  {
    get { return _controlTemplate; }
  }

  public override void Accept(IElementVisitor visitor)
  {
    visitor.Visit(this);
  }
}
}

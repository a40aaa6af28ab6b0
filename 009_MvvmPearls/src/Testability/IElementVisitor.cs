/*
 * Visitor over element trees, with one Visit overload per element kind and a Prepare step that
 * receives the enumeration settings.
 */
using System.Windows;
using System.Windows.Controls;

namespace MvvmPearls.Testability
{
    public interface IElementVisitor
    {
        /// <summary>
        /// Lets a visitor end the walk early.
        /// </summary>
        bool ShouldStopVisiting { get; }
        void Prepare(ElementEnumeratorSettings settings);
        void Visit(DependencyObjectElement element);
        void Visit(StyleElement element);
        void Visit(GroupStyleElement element);
        void Visit(DataTemplateElement element);
        void Visit(ControlTemplateElement element);
    }
}

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Effects;

namespace SELLELIN.Controls
{
	/// <summary>
	/// Content host that also holds the content shown while there is none (TemporaryContent) and
	/// the effect drawn over a change (TransitionEffect). It shows Content, or TemporaryContent
	/// while Content is null; the effect is not drawn (see WipeEffect).
	/// </summary>
	public class TransitionContent : ContentControl
	{
		static TransitionContent()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(TransitionContent), new FrameworkPropertyMetadata(typeof(TransitionContent)));
		}

		public static readonly DependencyProperty TemporaryContentProperty =
			DependencyProperty.Register("TemporaryContent", typeof(object), typeof(TransitionContent));

		public static readonly DependencyProperty TransitionEffectProperty =
			DependencyProperty.Register("TransitionEffect", typeof(ShaderEffect), typeof(TransitionContent));

		public object TemporaryContent
		{
			get { return GetValue(TemporaryContentProperty); }
			set { SetValue(TemporaryContentProperty, value); }
		}

		public ShaderEffect TransitionEffect
		{
			get { return (ShaderEffect)GetValue(TransitionEffectProperty); }
			set { SetValue(TransitionEffectProperty, value); }
		}
	}

	/// <summary>
	/// Slider with the settings of a labelled slider: Max is the Maximum, ShowLabels and Placement
	/// say whether and where the value label goes, the two templates draw the selected tick and
	/// the graduation marks. The plain slider template is used.
	/// </summary>
	public class SliderWithLabel : Slider
	{
		public static readonly DependencyProperty ShowLabelsProperty =
			DependencyProperty.Register("ShowLabels", typeof(bool), typeof(SliderWithLabel), new FrameworkPropertyMetadata(true));

		public static readonly DependencyProperty PlacementProperty =
			DependencyProperty.Register("Placement", typeof(Dock), typeof(SliderWithLabel), new FrameworkPropertyMetadata(Dock.Right));

		public static readonly DependencyProperty TickSelectedTemplateProperty =
			DependencyProperty.Register("TickSelectedTemplate", typeof(DataTemplate), typeof(SliderWithLabel));

		public static readonly DependencyProperty GraduationMarkTemplateProperty =
			DependencyProperty.Register("GraduationMarkTemplate", typeof(DataTemplate), typeof(SliderWithLabel));

		public double Max
		{
			get { return Maximum; }
			set { Maximum = value; }
		}

		public bool ShowLabels
		{
			get { return (bool)GetValue(ShowLabelsProperty); }
			set { SetValue(ShowLabelsProperty, value); }
		}

		public Dock Placement
		{
			get { return (Dock)GetValue(PlacementProperty); }
			set { SetValue(PlacementProperty, value); }
		}

		public DataTemplate TickSelectedTemplate
		{
			get { return (DataTemplate)GetValue(TickSelectedTemplateProperty); }
			set { SetValue(TickSelectedTemplateProperty, value); }
		}

		public DataTemplate GraduationMarkTemplate
		{
			get { return (DataTemplate)GetValue(GraduationMarkTemplateProperty); }
			set { SetValue(GraduationMarkTemplateProperty, value); }
		}
	}

	/// <summary>
	/// Commands for the help system: ContextHelp is the application's Help command (F1).
	/// </summary>
	public static class HelpCommands
	{
		public static RoutedUICommand ContextHelp
		{
			get { return ApplicationCommands.Help; }
		}
	}
}

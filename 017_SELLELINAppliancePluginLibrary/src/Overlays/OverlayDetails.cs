using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using SELLELIN.AppliancePluginLibrary.LayoutTranslators;

namespace SELLELIN.AppliancePluginLibrary.Overlays
{
    /// <summary>
    /// This object describes when and how a notification should be shown.
    /// </summary>
    public class OverlayDetails
    {
        /// <summary>
        /// Initializes an OverlayDetails object to center an overlay relative to
        /// the current view.
        /// </summary>
        /// <param name="content">Content to show.</param>
        public OverlayDetails(object content)
        {
            // The default places the overlay at the centre of the current view, with Origin as the
            // reference.
            m_useOrigin = true;
            m_translators = new ILayoutTranslator[] {new AbsoluteCenter()};
            m_flexibleLayouts = false;
            Init(content);
        }

        /// <summary>
        /// Initializes an OverlayDetails object to move an overlay according
        /// to the given translators using the current view as the origin.
        /// </summary>
        /// <param name="content">Content to show.</param>
        /// <param name="translators">Translations that should be applied
        /// depending on how the overlay is moved around.</param>
        public OverlayDetails(object content, params ILayoutTranslator[] translators)
        {
            m_useOrigin = true;
            m_translators = translators;
            m_flexibleLayouts = false;
            Init(content);
        }

        /// <summary>
        /// Initializes an OverlayDetails object to move an overlay according
        /// to the given translators using the the given elements for size and
        /// position.
        /// </summary>
        /// <param name="content">Content to show.</param>
        /// <param name="translators">Elements and translations that should be
        /// applied depending on how the overlay is moved around.</param>
        public OverlayDetails(object content,
                              params Tuple<FrameworkElement, ILayoutTranslator>[] translators)
        {
            // With explicit elements, Origin is not paired with the translators, so SetContainer
            // has no effect on where they are placed.
            m_useOrigin = false;
            m_elemTranslators = translators;
            m_flexibleLayouts = false;
            Init(content);
        }

        /// <summary>
        /// Initializes an OverlayDetails object to move an overlay according
        /// to the given flexible layout translators using the current view as
        /// the origin.
        /// </summary>
        /// <param name="content">Content to show.</param>
        /// <param name="translators">Translations that should be applied
        /// depending on how the overlay is moved around.</param>
        public OverlayDetails(object content,
                              params IFlexibleLayoutTranslator[] translators)
        {
            m_useOrigin = true;
            m_flexTranslators = translators;
            // Exactly one of the four translator fields is set by a constructor; m_flexibleLayouts
            // and m_useOrigin record which one, and the Translators and FlexibleTranslators
            // getters read only that field.
            m_flexibleLayouts = true;
            Init(content);
        }

        /// <summary>
        /// Initializes an OverlayDetails object to move an overlay according
        /// to the given flexible layout translators using the given elements for size and
        /// position.
        /// </summary>
        /// <param name="content">Content to show.</param>
        /// <param name="translators">Elements and translations that should be
        /// applied depending on how the overlay is moved around.</param>
        public OverlayDetails(object content,
                              params Tuple<FrameworkElement, IFlexibleLayoutTranslator>[] translators)
        {
            m_useOrigin = false;
            m_elemFlexTranslators = translators;
            m_flexibleLayouts = true;
            Init(content);
        }

        private void Init(object content)
        {
            Content = content;
            // Origin stays null until SetContainer or a caller sets it; translators that use the
            // origin pair with whatever Origin holds when the sequence is enumerated.
            Origin = null;

            // Size limits come from attached properties set on the content element. Non-UIElement
            // content, such as a view model shown through a template, has every size at NaN,
            // meaning no limit was given.
            var uiElem = content as UIElement;
            if(uiElem != null)
            {
                MinWidth = GetMinWidth(uiElem);
                MinHeight = GetMinHeight(uiElem);
                Width = GetStartWidth(uiElem);
                Height = GetStartHeight(uiElem);
                MaxWidth = GetMaxWidth(uiElem);
                MaxHeight = GetMaxHeight(uiElem);
            }
            else
            {
                MinHeight = double.NaN;
                MinWidth = double.NaN;
                Width = double.NaN;
                Height = double.NaN;
                MaxHeight = double.NaN;
                MaxWidth = double.NaN;
            }
        }

        /// <summary>
        /// The minimum width of the view, used to prevent the
        /// overlay from shrinking too much.
        /// </summary>
        public static readonly DependencyProperty MinWidthProperty =
            DependencyProperty.RegisterAttached("MinWidth", typeof (double),
                                                typeof (OverlayDetails),
                                                new PropertyMetadata(double.NaN));

        /// <summary>
        /// Sets the minimum width of the view, used to prevent the
        /// overlay from shrinking too much.
        /// </summary>
        /// <param name="element">UIElement to set the min-width of.</param>
        /// <param name="value">Value to set.</param>
        public static void SetMinWidth(UIElement element, double value)
        {
            element.SetValue(MinWidthProperty, value);
        }

        /// <summary>
        /// Gets the minimum width of the view, used to prevent the
        /// overlay from shrinking too much.
        /// </summary>
        /// <param name="element">UIElement to get the min-width of.</param>
        /// <returns>Min width to use for the view.</returns>
        public static double GetMinWidth(UIElement element)
        {
            return (double) element.GetValue(MinWidthProperty);
        }

        /// <summary>
        /// The starting width of the view, used to make sure that the view
        /// covers as much space as it can.
        /// </summary>
        public static readonly DependencyProperty StartWidthProperty =
            DependencyProperty.RegisterAttached("StartWidth", typeof (double),
                                                typeof (OverlayDetails),
                                                new PropertyMetadata(double.NaN));

        /// <summary>
        /// Sets the starting width of the view, used to make sure that the view
        /// covers as much space as it can.
        /// </summary>
        /// <param name="element">UIElement to set the source-width of.</param>
        /// <param name="value">Value to set.</param>
        public static void SetStartWidth(UIElement element, double value)
        {
            element.SetValue(StartWidthProperty, value);
        }

        /// <summary>
        /// Gets the starting width of the view, used to make sure that the view
        /// covers as much space as it can.
        /// </summary>
        /// <param name="element">UIElement to get the source-width of.</param>
        /// <returns>Source width to use for the view.</returns>
        public static double GetStartWidth(UIElement element)
        {
            return (double) element.GetValue(StartWidthProperty);
        }

        /// <summary>
        /// The maximum width of the view, used to prevent the
        /// overlay from growing too much.
        /// </summary>
        public static readonly DependencyProperty MaxWidthProperty =
            DependencyProperty.RegisterAttached("MaxWidth", typeof (double),
                                                typeof (OverlayDetails),
                                                new PropertyMetadata(double.NaN));

        /// <summary>
        /// Sets the maximum width of the view, used to prevent the
        /// overlay from growingt too much.
        /// </summary>
        /// <param name="element">UIElement to set the max-width of.</param>
        /// <param name="value">Value to set.</param>
        public static void SetMaxWidth(UIElement element, double value)
        {
            element.SetValue(MaxWidthProperty, value);
        }

        /// <summary>
        /// Gets the maximum width of the view, used to prevent the
        /// overlay from growingt too much.
        /// </summary>
        /// <param name="element">UIElement to get the max-width of.</param>
        /// <returns>Max width to use for the view.</returns>
        public static double GetMaxWidth(UIElement element)
        {
            return (double) element.GetValue(MaxWidthProperty);
        }

        /// <summary>
        /// The minimum height of the view, used to prevent the
        /// overlay from shrinking too much.
        /// </summary>
        public static readonly DependencyProperty MinHeightProperty =
            DependencyProperty.RegisterAttached("MinHeight", typeof (double),
                                                typeof (OverlayDetails),
                                                new PropertyMetadata(double.NaN));

        /// <summary>
        /// Sets the minimum height of the view, used to prevent the
        /// overlay from shrinking too much.
        /// </summary>
        /// <param name="element">UIElement to set the min-height of.</param>
        /// <param name="value">Value to set.</param>
        public static void SetMinHeight(UIElement element, double value)
        {
            element.SetValue(MinHeightProperty, value);
        }

        /// <summary>
        /// Gets the minimum height of the view, used to prevent the
        /// overlay from shrinking too much.
        /// </summary>
        /// <param name="element">UIElement to get the min-height of.</param>
        /// <returns>Min height to use for the view.</returns>
        public static double GetMinHeight(UIElement element)
        {
            return (double) element.GetValue(MinHeightProperty);
        }

        /// <summary>
        /// The starting height of the view, used to make sure that the view
        /// covers as much space as it can.
        /// </summary>
        public static readonly DependencyProperty StartHeightProperty =
            DependencyProperty.RegisterAttached("StartHeight", typeof (double),
                                                typeof (OverlayDetails),
                                                new PropertyMetadata(double.NaN));

        /// <summary>
        /// Sets the starting height of the view, used to make sure that the view
        /// covers as much space as it can.
        /// </summary>
        /// <param name="element">UIElement to set the source-height of.</param>
        /// <param name="value">Value to set.</param>
        public static void SetStartHeight(UIElement element, double value)
        {
            element.SetValue(StartHeightProperty, value);
        }

        /// <summary>
        /// Gets the starting height of the view, used to make sure that the view
        /// covers as much space as it can.
        /// </summary>
        /// <param name="element">UIElement to get the source-height of.</param>
        /// <returns>Source height to use for the view.</returns>
        public static double GetStartHeight(UIElement element)
        {
            return (double) element.GetValue(StartHeightProperty);
        }

        /// <summary>
        /// The maximum height of the view, used to prevent the
        /// overlay from growing too much.
        /// </summary>
        public static readonly DependencyProperty MaxHeightProperty =
            DependencyProperty.RegisterAttached("MaxHeight", typeof (double),
                                                typeof (OverlayDetails),
                                                new PropertyMetadata(double.NaN));

        /// <summary>
        /// Sets the maximum height of the view, used to prevent the
        /// overlay from growingt too much.
        /// </summary>
        /// <param name="element">UIElement to set the max-height of.</param>
        /// <param name="value">Value to set.</param>
        public static void SetMaxHeight(UIElement element, double value)
        {
            element.SetValue(MaxHeightProperty, value);
        }

        /// <summary>
        /// Gets the maximum height of the view, used to prevent the
        /// overlay from growingt too much.
        /// </summary>
        /// <param name="element">UIElement to get the max-height of.</param>
        /// <returns>Max height to use for the view.</returns>
        public static double GetMaxHeight(UIElement element)
        {
            return (double) element.GetValue(MaxHeightProperty);
        }

        /// <summary>
        /// Gets the translators to use when handling non-flexible views.
        /// </summary>
        public IEnumerable<Tuple<FrameworkElement, ILayoutTranslator>> Translators
        {
            get
            {
                // Each instance serves one layout kind only; asking for the other kind throws
                // instead of returning an empty list.
                if(m_flexibleLayouts)
                {
                    throw new NotSupportedException("This OverlayDetails object has been setup to use flexible layouts but is being called for standard layouts.");
                }

                if(m_useOrigin)
                {
                    // Select is lazy, so Origin is read at enumeration time; calling SetContainer
                    // after this getter still takes effect.
                    return m_translators.Select(t => Tuple.Create(Origin, t));
                }
                else
                {
                    return m_elemTranslators;
                }
            }
        }

        /// <summary>
        /// Gets the translators to use when handling flexible views.
        /// </summary>
        public IEnumerable<Tuple<FrameworkElement, IFlexibleLayoutTranslator>> FlexibleTranslators
        {
            get
            {
                if(!m_flexibleLayouts)
                {
                    throw new NotSupportedException("This OverlayDetails object has been setup to use standard layouts but is being called for flexible layouts.");
                }

                if(m_useOrigin)
                {
                    return m_flexTranslators.Select(t => Tuple.Create(Origin, t));
                }
                else
                {
                    return m_elemFlexTranslators;
                }
            }
        }
        
        private string m_identifier;
        private bool m_useOrigin = true;
        private IEnumerable<ILayoutTranslator> m_translators;
        private IEnumerable<Tuple<FrameworkElement, ILayoutTranslator>> m_elemTranslators;
        public bool m_flexibleLayouts;
        private IEnumerable<IFlexibleLayoutTranslator> m_flexTranslators;
        private IEnumerable<Tuple<FrameworkElement, IFlexibleLayoutTranslator>> m_elemFlexTranslators;

        /// <summary>
        /// Gets the content to show.
        /// </summary>
        public object Content { get; private set; }

        /// <summary>
        /// Gets or sets the view model to use with either the
        /// Content or Template properties to determine the content
        /// of the overlay.
        /// </summary>
        public object ViewModel { get; set; }

        /// <summary>
        /// Gets or sets the template to use with the ViewModel to
        /// determine the content of the overlay.
        /// </summary>
        public DataTemplate Template { get; set; }

        /// <summary>
        /// Gets or sets the element that is used as the origin.
        /// </summary>
        public FrameworkElement Origin { get; set; }

        /// <summary>
        /// Gets or sets the identifier for the overlay being requested.
        /// </summary>
        public string Identifier
        {
            get
            {
                // Never returns null, so callers can compare identifiers without a null check.
                return m_identifier ?? "";
            }
            set
            {
                m_identifier = value;
            }
        }

        /// <summary>
        /// Gets or sets the minimum width that the view must be placed in.
        /// </summary>
        public double MinWidth { get; set; }

        /// <summary>
        /// Gets or sets the minimum height that the view must be placed in.
        /// </summary>
        public double MinHeight { get; set; }

        /// <summary>
        /// Gets or sets the desired width for the view.
        /// </summary>
        public double Width { get; set; }

        /// <summary>
        /// Gets or sets the desired height for the view.
        /// </summary>
        public double Height { get; set; }

        /// <summary>
        /// Gets or sets the maximum width that the view is allowed to take.
        /// </summary>
        public double MaxWidth { get; set; }

        /// <summary>
        /// Gets or sets the maximum height that the view is allowed to take.
        /// </summary>
        public double MaxHeight { get; set; }

        /// <summary>
        /// This method is used to set the default container to use if
        /// one wasn't specified during the design phase of things.
        /// </summary>
        /// <param name="container">Container to use if one isn't currently
        /// specified.</param>
        public void SetContainer(FrameworkElement container)
        {
            // A container only fills in a missing origin; an Origin that is already set is kept.
            Origin = Origin ?? container;
        }
    }
}

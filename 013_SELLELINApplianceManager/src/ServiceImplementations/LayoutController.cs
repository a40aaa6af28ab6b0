/*
 * Positions overlays inside a container by asking layout translators, in order, for a rectangle
 * relative to a host area. The first successful result is applied; if none succeeds, the first
 * translator's result is applied anyway. Flexible layouts pass a minimum, desired and maximum size
 * and make the overlay resizable, while fixed layouts pass a single target size. The public entry
 * points turn host elements into container-relative rectangles, re-run the layout whenever the
 * container is resized until the overlay closes, and then lay out once. Overlays with automatic
 * width or height also re-lay out on their own size changes, tracked per overlay in a weak table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using SELLELIN.AppliancePluginLibrary;
using SELLELIN.AppliancePluginLibrary.LayoutTranslators;
using SELLELIN.AppliancePluginLibrary.Overlays;
using SELLELIN.Tools;

namespace SELLELIN.ApplianceManager.ServiceImplementations
{
    public class LayoutController : ILayoutController
    {
        /// <summary>
        /// Per overlay, the latest limits and translators for its content-size handler. The weak
        /// keys do not keep overlays alive, and the StrongBox lets the one registered handler pick
        /// up replaced values.
        /// </summary>
        private readonly ConditionalWeakTable<IOverlay, StrongBox<Tuple<Size, IEnumerable<Tuple<Rect, ILayoutTranslator>>>>> contentLayouts = new ConditionalWeakTable<IOverlay, StrongBox<Tuple<Size, IEnumerable<Tuple<Rect, ILayoutTranslator>>>>>();
        public Rect GetArea(FrameworkElement container, FrameworkElement element)
        {
            // TranslatePoint maps the element's origin into container coordinates. For example, an
            // element at (10,20) in the container with an actual size of 100x40 yields
            // Rect(10,20,100,40).
            Point hostTopLeft = element.TranslatePoint(new Point(0, 0), container);
            return new Rect(hostTopLeft, new Size(element.ActualWidth, element.ActualHeight));
        }

        public void LayoutFlexibleContent(FrameworkElement container, FrameworkElement host, IEnumerable<IFlexibleLayoutTranslator> translators, IOverlay overlay)
        {
            Rect hostArea = GetArea(container, host);

            // Every translator gets the same host area, which is measured once here and captured
            // for later re-layouts.
            IEnumerable<Tuple<Rect, IFlexibleLayoutTranslator>> areaTranslators = translators.Select(t => Tuple.Create(hostArea, t));

            RegisterForContainerSizeChanges(container, areaTranslators, overlay);

            Size limits = new Size(container.ActualWidth, container.ActualHeight);
            LayoutFlexibleContent(limits, areaTranslators, overlay);
        }

        public void LayoutFlexibleContent(FrameworkElement container, IEnumerable<Tuple<FrameworkElement, IFlexibleLayoutTranslator>> translators, IOverlay overlay)
        {
            // The Select is deferred, so GetArea runs again each time the sequence is enumerated;
            // re-layouts after container resizes therefore measure the host elements afresh.
            IEnumerable<Tuple<Rect, IFlexibleLayoutTranslator>> areaTranslators = translators.Select(tuple => Tuple.Create(GetArea(container, tuple.Item1), tuple.Item2));

            RegisterForContainerSizeChanges(container, areaTranslators, overlay);

            Size limits = new Size(container.ActualWidth, container.ActualHeight);
            LayoutFlexibleContent(limits, areaTranslators, overlay);
        }


        /// <summary>
        /// Minimum and maximum sizes are first constrained to the container limits. A NaN width or
        /// height in the desired size falls back to the minimum, and the desired size is then kept
        /// between the minimum and the maximum.
        /// </summary>
        private void LayoutFlexibleContent(Size limits, IEnumerable<Tuple<Rect, IFlexibleLayoutTranslator>> areaTranslators, IOverlay overlay)
        {
            bool success;
            Rect results;

            Size minSize = new Size(overlay.MinWidth, overlay.MinHeight);
            Size maxSize = new Size(overlay.MaxWidth, overlay.MaxHeight);
            minSize = minSize.ConstrainWithin(limits);
            maxSize = maxSize.ConstrainWithin(limits);

            Size desiredSize = new Size(overlay.Width, overlay.Height);
            if (double.IsNaN(desiredSize.Width))
                desiredSize.Width = minSize.Width;
            if (double.IsNaN(desiredSize.Height))
                desiredSize.Height = minSize.Height;
            desiredSize = desiredSize.ConstrainAbove(minSize);
            desiredSize = desiredSize.ConstrainWithin(maxSize);

            // Translators are tried in sequence order, and the first one reporting success is
            // applied and ends the layout.
            foreach (var t in areaTranslators)
            {
                results = t.Item2.Layout(limits, t.Item1, minSize, desiredSize, maxSize, out success);
                if (success)
                {
                    ConfigureOverlay(overlay, results, autoSize: false, flexible: true, limits: limits);
                    return;
                }
            }

            {
                // Fallback: the first translator is asked again and its result is applied whatever
                // its success flag. With no translators, the overlay is left untouched.
                var t = areaTranslators.FirstOrDefault();
                if (t != null)
                {
                    results = t.Item2.Layout(limits, t.Item1, minSize, desiredSize, maxSize, out success);
                    ConfigureOverlay(overlay, results, autoSize: false, flexible: true, limits: limits);
                }
            }
        }

        private void RegisterForContainerSizeChanges(FrameworkElement container, IEnumerable<Tuple<Rect, IFlexibleLayoutTranslator>> areaTranslators, IOverlay overlay)
        {
            // Each call adds a new handler that re-lays out with the container's current size; it
            // is detached when the overlay raises Closed.
            SizeChangedEventHandler handler = (sender, args) =>
            {
                Size limits = new Size(container.ActualWidth, container.ActualHeight);
                LayoutFlexibleContent(limits, areaTranslators, overlay);
            };

            container.SizeChanged += handler;

            overlay.Closed += (sender, args) =>
            {
                container.SizeChanged -= handler;
            };
        }

        public void Layout(FrameworkElement container, FrameworkElement host, IEnumerable<ILayoutTranslator> translators, IOverlay overlay)
        {
            var hostArea = GetArea(container, host);

            var areaTranslators = translators.Select(translator => Tuple.Create(hostArea, translator));

            RegisterForContainerSizeChanges(container, areaTranslators, overlay);

            Size limits = new Size(container.ActualWidth, container.ActualHeight);
            Layout(limits, areaTranslators, overlay);
        }

        public void Layout(FrameworkElement container, IEnumerable<Tuple<FrameworkElement, ILayoutTranslator>> translators, IOverlay overlay)
        {
            var hostAreaTranslatorGroups = translators.Select(tuple => Tuple.Create(GetArea(container, tuple.Item1), tuple.Item2));

            RegisterForContainerSizeChanges(container, hostAreaTranslatorGroups, overlay);

            Size limits = new Size(container.ActualWidth, container.ActualHeight);
            Layout(limits, hostAreaTranslatorGroups, overlay);
        }

        public void Layout(Size limits, IEnumerable<Tuple<Rect, ILayoutTranslator>> translators, IOverlay overlay)
        {
            // A NaN width or height means the overlay sizes itself. The content handler is
            // registered, and layout runs now only if the overlay already has a nonzero actual
            // size; otherwise it waits for the overlay's SizeChanged. With explicit sizes, those
            // become the target and are written back.
            if (double.IsNaN(overlay.Width) || double.IsNaN(overlay.Height))
            {
                RegisterForContentSizeChanges(limits, translators, overlay);

                if (overlay.ActualWidth != 0 && overlay.ActualHeight != 0)
                {
                    Layout(limits, translators, overlay, new Size(overlay.ActualWidth, overlay.ActualHeight), true);
                }
            }
            else
            {
                Layout(limits, translators, overlay, new Size(overlay.Width, overlay.Height), false);
            }
        }

        private void Layout(Size limits, IEnumerable<Tuple<Rect, ILayoutTranslator>> translators, IOverlay overlay, Size targetSize, bool autoSize)
        {
            Size oldTargetSize = targetSize;
            // If constraining to the limits changed the target, autoSize is switched off so that
            // the constrained size is written into Width and Height.
            targetSize = targetSize.ConstrainWithin(limits);
            if(targetSize != oldTargetSize)
            {
                autoSize = false;
            }

            bool success;
            Rect results;

            // Translators are tried in order, and the first one reporting success is applied.
            foreach (Tuple<Rect, ILayoutTranslator> hostAreaTranslator in translators)
            {
                results = hostAreaTranslator.Item2.Layout(limits, hostAreaTranslator.Item1, targetSize, out success);
                if (success)
                {
                    ConfigureOverlay(overlay, results, autoSize, flexible: false, limits: limits);
                    return;
                }
            }

            {
                // Fallback when no translator succeeds: the first one's result is applied anyway,
                // and an empty sequence leaves the overlay unchanged.
                var hostAreaTranslator = translators.FirstOrDefault();
                if (hostAreaTranslator != null)
                {
                    results = hostAreaTranslator.Item2.Layout(limits, hostAreaTranslator.Item1, targetSize, out success);
                    ConfigureOverlay(overlay, results, autoSize, flexible: false, limits: limits);
                }
            }
        }

        private void RegisterForContainerSizeChanges(FrameworkElement container, IEnumerable<Tuple<Rect, ILayoutTranslator>> areaTranslators, IOverlay overlay)
        {
            // Fixed-size counterpart of the flexible registration; it re-runs the public Layout,
            // which again chooses between auto and explicit sizing.
            SizeChangedEventHandler handler = (sender, args) =>
                {
                    Size limits = new Size(container.ActualWidth, container.ActualHeight);
                    Layout(limits, areaTranslators, overlay);
                };

            container.SizeChanged += handler;

            overlay.Closed += (sender, args) =>
            {
                container.SizeChanged -= handler;
            };
        }


        private void RegisterForContentSizeChanges(Size limits, IEnumerable<Tuple<Rect, ILayoutTranslator>> areaTranslators, IOverlay overlay)
        {
            // One handler per overlay; later calls only update the limits and translators it uses.
            StrongBox<Tuple<Size, IEnumerable<Tuple<Rect, ILayoutTranslator>>>> box;
            // A repeat call for the same overlay only replaces the stored limits and translators,
            // so no second handler is attached.
            if (contentLayouts.TryGetValue(overlay, out box))
            {
                box.Value = Tuple.Create(limits, areaTranslators);
                return;
            }
            box = new StrongBox<Tuple<Size, IEnumerable<Tuple<Rect, ILayoutTranslator>>>>(Tuple.Create(limits, areaTranslators));
            contentLayouts.Add(overlay, box);
            // The handler reads box.Value on each resize, so it uses the latest stored values and
            // lays out with the new size in auto mode.
            overlay.SizeChanged += (sender, args) => Layout(box.Value.Item1, box.Value.Item2, overlay, args.NewSize, true);
        }

        /// <summary>
        /// Position is always set. Size is written only when not auto-sized, so auto-sized overlays
        /// keep their NaN Width/Height. AllowResize is true only for flexible layouts.
        /// </summary>
        private void ConfigureOverlay(IOverlay overlay, Rect results, bool autoSize, bool flexible, Size limits)
        {
            overlay.X = results.X;
            overlay.Y = results.Y;

            if (!autoSize)
            {
                overlay.Width = results.Width;
                overlay.Height = results.Height;
            }

            overlay.AllowResize = flexible;
        }
    }
}

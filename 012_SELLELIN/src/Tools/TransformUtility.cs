/*
 * Combines and splits WPF transforms: AddTransform wraps an existing transform and a new one in a
 * TransformGroup, and RemoveTransform takes one back out, collapsing the group when little is
 * left.
 */
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace SELLELIN.Tools
{
    public static class TransformUtility
    {
        public static Transform AddTransform(Transform original, Transform addition)
        {
            if (original == null)
                return addition;
            else
            {
                // The original is applied first, then the addition; adding to an existing group
                // nests that group inside a new one.
                return new TransformGroup { Children = { original, addition } };
            }
        }

        public static Transform RemoveTransform(Transform transform, Transform remove)
        {
            if (transform != null)
            {
                TransformGroup grp = transform as TransformGroup;
                if (grp != null)
                {
                    grp.Children.Remove(remove);
                    // The group is edited in place; when it empties the result is null, and when
                    // LessThan(2) holds, the group's first child replaces it.
                    if (!grp.Children.Any())
                        transform = null;
                    else if (grp.Children.LessThan(2))
                        transform = grp.Children.First();
                }
                else if (transform == remove)
                    transform = null;
            }

            return transform;
        }
    }
}

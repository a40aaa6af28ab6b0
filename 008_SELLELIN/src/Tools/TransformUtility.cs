using System.Linq;
using System.Windows.Media;

namespace SELLELIN.Tools
{
    /// <summary>
    /// Add or remove transform from existing ones as needed.
    /// </summary>
    public static class TransformUtility
    {
        /// <summary>
        /// Add transform to specified list of transforms,
        /// may create a transform group if necessary.
        /// </summary>
        public static Transform AddTransform(Transform original, Transform addition)
        {
            // Always wraps in a new group, even when original is already a group, so repeated adds
            // nest groups.
            if (null != original)
            {
                return new TransformGroup()
                {
                    Children = { original, addition }
                };
            }
            return addition;
        }

        /// <summary>
        /// Remove transform from existing transform,
        /// will ungroup single transform in group.
        /// </summary>
        public static Transform RemoveTransform(Transform transform, Transform remove)
        {
            // The result may be a different object from the argument, or null, so callers must
            // store it back.
            if (null != transform)
            {
                TransformGroup group = transform as TransformGroup;
                if (null != group)
                {
                    // Only a direct child is removed, and the group passed in is changed in place.
                    group.Children.Remove(remove);
                    if (!group.Children.Any())
                    {
                        transform = null;
                    }
                    else if (group.Children.LessThan(2))
                    {
                        transform = group.Children.First();
                    }
                }
                else
                {
                    // A single transform is cleared only when it is the same instance.
                    if (transform == remove)
                    {
                        transform = null;
                    }
                }
            }
            return transform;
        }
    }
}

/*
 * Marks a method as a command. Update defaults to true. An optional Preview name is resolved by
 * GetPreview against an owner type into getter and method infos.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace MvvmPearls.Metadata
{
    [AttributeUsage( AttributeTargets.Method, AllowMultiple=false )]
    public class CommandAttribute : Attribute
    {
        /// <summary>
        /// Covers instance and static members, public and non-public. FlattenHierarchy adds only
        /// public and protected static members inherited from base types.
        /// </summary>
        private const BindingFlags AllMembers = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy;

        public CommandAttribute()
        {
            Update = true;
        }

        public bool Update { get; set; } // load data again or use data stored at local variables
        public string Preview { get; set; }

        /// <summary>
        /// Returns null, not an empty sequence, when Preview is blank. Otherwise the getters of
        /// readable bool properties named Preview come first, using GetGetMethod(true) so
        /// non-public getters count. Methods of that name follow: public before non-public, and
        /// within each group instance before static, since false sorts before true. Example: a
        /// private instance Foo and a public static Foo come out with the public static one first.
        /// </summary>
        public IEnumerable<System.Reflection.MethodInfo> GetPreview(Type owner)
        {
            if (string.IsNullOrWhiteSpace(Preview))
            {
                return null;
            }

            IEnumerable<System.Reflection.MethodInfo> methods = 
                                                owner.GetMethods(AllMembers)
                                                .Where(m => m.Name == Preview)
                                                .OrderByDescending(m => m.IsPublic) // first publics, then private
                                                .ThenBy(m => m.IsStatic);

            var properties = owner.GetProperties(AllMembers).
                                            Where(p => p.Name == Preview).
                                            Where(p => p.CanRead).
                                            Where(p => p.PropertyType == typeof(bool)).
                                            Select(p => p.GetGetMethod(true));

            return properties.Concat(methods);                                           
        }
    }
}

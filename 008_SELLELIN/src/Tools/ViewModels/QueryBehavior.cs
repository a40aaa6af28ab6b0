using System;

using SELLELIN.Tools.Services;

namespace SELLELIN.Tools.ViewModels
{
    /// <summary>
    /// Behavior bound to one ViewModelBase parent. QueryService stays null until it is assigned.
    /// </summary>
    public class QueryBehavior : IQueryBehavior, IViewModelBehavior, ICanQuery
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="QueryBehavior"/> class.
        /// </summary>
        /// <param name="parent">The parent object.</param>
        /// <exception cref="ArgumentNullException">If <c>parent</c> is <c>null</c></exception>
        public QueryBehavior(ViewModelBase parent)
        {
            // Parent has a private setter, so after construction it is never null.
            if (parent == null) { throw new ArgumentNullException("parent"); }

            this.Parent = parent;
        }

        #endregion

        #region public ViewModelBase Parent

        /// <summary>
        /// Gets the parent object of this behavior.
        /// </summary>
        /// <remarks>
        ///		<para>
        ///		It is recommended that queries are only exposed as behaviors, and not as separate
        ///		properties of the parent.  This property is implemented so that the behavior
        ///		has a type-safe reference to its parent.
        ///		</para>
        /// </remarks>
        public ViewModelBase Parent { get; private set; }

        #endregion

        /// <summary>
        /// Gets or sets the query service to use.
        /// </summary>
        /// <value>The query service.</value>
        public IQueryService QueryService { get; set; }
    }
}

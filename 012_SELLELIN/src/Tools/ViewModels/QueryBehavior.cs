/*
 * Gives a view model a query service slot: it holds the required non-null parent and a
 * QueryService that callers assign after construction.
 */
using System;
using SELLELIN.Tools.Services;

namespace SELLELIN.Tools.ViewModels
{
    public interface IQueryBehavior : IViewModelBehavior, ICanQuery
    {
    }

    public class QueryBehavior : IQueryBehavior
    {
        public ViewModelBase Parent { get; private set; }

        public IQueryService QueryService { get; set; }

        public QueryBehavior( ViewModelBase parent )
        {
            if ( parent == null )
            {
                throw new ArgumentNullException( nameof(parent) );
            }

            Parent = parent;
        }
    }
}

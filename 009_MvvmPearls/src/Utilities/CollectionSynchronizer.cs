using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using MvvmPearls.ViewModels;

namespace MvvmPearls.Utilities
{
    /// <summary>
    /// Keeps screen-side wrappers in step with the model list. A wrapper added through the
    /// view-model Add or Insert is held as pending until its model arrives through the model Add or
    /// Insert. The existing wrapper is then reused instead of building a second one.
    /// </summary>
    public class CollectionSynchronizer<ParentModelType, ViewModelType, ModelType> : WrappedCollection<ParentModelType, ViewModelType, ModelType>
        where ViewModelType : IModelWrapper<ModelType>, new()
    {
        /// <summary>
        /// Pending wrappers whose model has not yet been reported by the model list. IsNew relies
        /// on this list for wrappers that do not implement INew.
        /// </summary>
        IList<ViewModelType> m_newWrappers = new List<ViewModelType>();

        public CollectionSynchronizer(IModelWrapper<ParentModelType> container,
                                      Func<ParentModelType, IEnumerable<ModelType>> getModels,
                                      IList<ViewModelType> viewModelCol,
                                      Action<ViewModelType> initViewModels,
                                      Action<ViewModelType> cleanupViewModels)
                : base(container, getModels, viewModelCol, initViewModels, cleanupViewModels)
        {
        }

        public CollectionSynchronizer(ParentModelType parent,
                                      Func<ParentModelType, IEnumerable<ModelType>> getModels,
                                      IList<ViewModelType> viewModelCol,
                                      Action<ViewModelType> initViewModels,
                                      Action<ViewModelType> cleanupViewModels)
                : base(parent, getModels, viewModelCol, initViewModels, cleanupViewModels)
        {
        }

        public void Add(ViewModelType viewModel)
        {
            // Set before the wrapper enters the collection, so anything reacting to the addition
            // already sees it as new.
            if (viewModel is INew)
                ((INew)viewModel).New = true;
            WrapperCollection.Add(viewModel);
            // Keep our own list of new wrappers we are holding for the sync operation
            m_newWrappers.Add(viewModel);
        }

        public void Insert(int index, ViewModelType viewModel)
        {
            if (viewModel is INew)
                ((INew)viewModel).New = true;
            WrapperCollection.Insert(index, viewModel);
            // Keep our own list of new wrappers we are holding for the sync operation
            m_newWrappers.Add(viewModel);
        }

        public bool Remove(ViewModelType viewModel)
        {
            // Only pending wrappers can be removed here; a wrapper already matched to a model
            // returns false and has to be removed through its model.
            if(IsNew(viewModel))
            {
                m_newWrappers.Remove(viewModel);
                return WrapperCollection.Remove(viewModel);
            }
            return false;
        }

        //For non-synch view models this does the same as the original wrapped collection
        //but for view models generated on the add command we check the new wrappers collections
        //to determine if this view model needs to be removed from
        public override void Add(ModelType item)
        {
            // Matching uses Model.Equals only, so with value equality the first equal pending
            // wrapper is taken.
            var meMatching = m_newWrappers.FirstOrDefault(newWrapper => newWrapper.Model.Equals(item));


            if (meMatching != null)
            {
                if (meMatching is INew)
                    ((INew)meMatching).New = false;
                m_newWrappers.Remove(meMatching);
                // if it's its not at the end of the list - move it to bring it in order
                // This would be in the case where the model was added to the end of the list but
                // the it was actually inserted before the newlly created wrappers
                int index = WrapperCollection.IndexOf(meMatching);
                // The model was appended, so the matched wrapper must end up last; e.g. a count of
                // 4 with the wrapper at index 1 moves it to index 3.
                if (index < WrapperCollection.Count - 1)
                {
                    WrapperCollection.Remove(meMatching);
                    WrapperCollection.Add(meMatching);
                }
            }
            else
            {
                // No pending wrapper matched, so the model came from outside the screen and gets a
                // fresh wrapper.
                var newMatching = BuildWrapper(item);
                WrapperCollection.Add(newMatching);
            }
        }

        //for new synchronized view models find the already existing wrapper and remove the IsNew flag and make sure it index properly
        public override void Insert(int index, ModelType item)
        {
            // Unlike Add, Insert lets a wrapper implementing IContainsMatchingModel decide the
            // match itself.
            var meMatching = m_newWrappers.FirstOrDefault(newWrapper =>
                newWrapper is IContainsMatchingModel<ModelType> ? ((IContainsMatchingModel<ModelType>)newWrapper).ContainsMatchingModel(item) :
                                                                                       newWrapper.Model.Equals(item));
          
            if (meMatching != null)
            {
                if (meMatching is INew)
                    ((INew)meMatching).New = false;
                m_newWrappers.Remove(meMatching);

                // need to fix the index here, because lists are generally sorted by some sorting filter
                // which will place the new wrappers where they are suppose to go.
                // when the new wrappers are removed the model wrappers should be positioned right next
                // to where the new wrappers are - so if IndexOf is comming into play then were going to try and insert 
                // it the the right place in the list 
                int newItemsIndex = GenerateCompositeIndex(index);
                // Moves the target in front of any run of pending wrappers directly before it, so
                // matched models sit ahead of the still-new ones.
                newItemsIndex = MoveBackToFirstAdjacentNew(newItemsIndex);

                int currentIndex = WrapperCollection.IndexOf(meMatching);

                if (ExistingWrapperBetween(currentIndex, newItemsIndex))
                {
                    // Remove shifts later items down by one; e.g. a wrapper at 2 moving to 5 must
                    // be reinserted at 4.
                    if (currentIndex < newItemsIndex)
                        newItemsIndex--;
                    WrapperCollection.Remove(meMatching);
                    WrapperCollection.Insert(newItemsIndex, meMatching);
                }
            }
            else
            {
                var newMatching = BuildWrapper(item);

                // need to fix the index here, because lists are generally sorted by some sorting filter
                // which will place the new wrappers where they are suppose to go.
                // when the new wrappers are removed the model wrappers should be positioned right next
                // to where the new wrappers are - so if IndexOf is comming into play then were going to try and insert 
                // it the the right place in the list 
                index = GenerateCompositeIndex(index);
                index = MoveBackToFirstAdjacentNew(index);

                WrapperCollection.Insert(index, newMatching);
            }
        }

        /// <summary>
        /// Moving forward always counts as a move. Moving back counts only if a wrapper that is not
        /// new lies from curIndex down to, but not including, newIndex. Equal indexes return false.
        /// </summary>
        private bool ExistingWrapperBetween(int curIndex, int newIndex)
        {
            if(curIndex < newIndex)
                return true;
            //Note: Intentionally ignore index at newIndex - since this is new or existing wrapper at that point is being cared abotu
            for(int i = curIndex; i > newIndex; i--)
            {
                if(!IsNew(WrapperCollection[i]))
                    return true;
            }
            return false;
        }

        public override void Remove(int index)
        {
            // The incoming index is mapped through GenerateCompositeIndex before the base removal,
            // as Insert does.
            base.Remove(GenerateCompositeIndex(index));
        }

        public override bool Remove(ModelType model)
        {
            // Searches all wrappers, pending or not. The wrapper is also dropped from the pending
            // list so a later model Add cannot match a wrapper no longer shown.
            var vmToRemove = this.WrapperCollection.FirstOrDefault(vm => vm.Model.Equals(model));
            if(vmToRemove != null)
            {
                m_newWrappers.Remove(vmToRemove);
                return this.WrapperCollection.Remove(vmToRemove);
            }
            return false;
        }

        /// <summary>
        /// The INew flag wins when present; other wrappers count as new only while they are in the
        /// pending list.
        /// </summary>
        public bool IsNew(ViewModelType viewModel)
        {
            if (viewModel is INew)
                return ((INew)viewModel).New;
            else
                return m_newWrappers.Contains(viewModel);
        }

        /// <summary>
        /// E.g. index 5 with new wrappers at 4 and 3 but not at 2 returns 3; index 0 stays 0.
        /// </summary>
        private int MoveBackToFirstAdjacentNew(int index)
        {
            while (index - 1 >= 0 && IsNew(WrapperCollection[index - 1])) index--;
            return index;
        }
    }
}

using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

using MvvmPearls.ViewModels;

namespace MvvmPearls.Utilities
{
    /// <summary>
    /// Keeps a list of wrappers (view models) in step with the models a parent holds: Update builds
    /// one wrapper per model, and while the model collection reports changes
    /// (INotifyCollectionChanged) each change is applied to the wrappers through Add, Insert and
    /// Remove. Wrappers get their model, then the init action; a wrapper taken out gets the
    /// cleanup action.
    /// </summary>
    public class WrappedCollection<ParentModelType, ViewModelType, ModelType> : IUpdate, IUnload
        where ViewModelType : IModelWrapper<ModelType>, new()
    {
        readonly IModelWrapper<ParentModelType> m_container;
        readonly ParentModelType m_parent;
        readonly Func<ParentModelType, IEnumerable<ModelType>> m_getModels;
        readonly Action<ViewModelType> m_init;
        readonly Action<ViewModelType> m_cleanup;

        /// <summary>
        /// The models in the order last seen, so an index reported by a change can be matched to
        /// its wrapper.
        /// </summary>
        readonly List<ModelType> m_models = new List<ModelType>();
        INotifyCollectionChanged m_observed;

        /// <summary>
        /// The models are read from the container's current model at each Update.
        /// </summary>
        public WrappedCollection(IModelWrapper<ParentModelType> container,
                                 Func<ParentModelType, IEnumerable<ModelType>> getModels,
                                 IList<ViewModelType> viewModelCol,
                                 Action<ViewModelType> initViewModels = null,
                                 Action<ViewModelType> cleanupViewModels = null)
        {
            m_container = container;
            m_getModels = getModels;
            WrapperCollection = viewModelCol;
            m_init = initViewModels;
            m_cleanup = cleanupViewModels;
        }

        public WrappedCollection(ParentModelType parent,
                                 Func<ParentModelType, IEnumerable<ModelType>> getModels,
                                 IList<ViewModelType> viewModelCol,
                                 Action<ViewModelType> initViewModels = null,
                                 Action<ViewModelType> cleanupViewModels = null)
        {
            m_parent = parent;
            m_getModels = getModels;
            WrapperCollection = viewModelCol;
            m_init = initViewModels;
            m_cleanup = cleanupViewModels;
        }

        /// <summary>
        /// The wrappers, one per model.
        /// </summary>
        public IList<ViewModelType> WrapperCollection { get; private set; }

        /// <summary>
        /// Rebuilds the wrappers from the parent's current models.
        /// </summary>
        public void Update()
        {
            Unload();

            var parent = m_container != null ? m_container.Model : m_parent;
            if (Object.Equals(parent, null))
                return;

            var models = m_getModels(parent);
            if (models == null)
                return;

            foreach (var model in models)
            {
                m_models.Add(model);
                WrapperCollection.Add(BuildWrapper(model));
            }

            m_observed = models as INotifyCollectionChanged;
            if (m_observed != null)
                m_observed.CollectionChanged += OnModelsChanged;
        }

        /// <summary>
        /// Stops following the models and takes every wrapper out.
        /// </summary>
        public void Unload()
        {
            if (m_observed != null)
            {
                m_observed.CollectionChanged -= OnModelsChanged;
                m_observed = null;
            }

            foreach (var wrapper in WrapperCollection.ToList())
                Cleanup(wrapper);
            WrapperCollection.Clear();
            m_models.Clear();
        }

        void OnModelsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    for (int i = 0; i < e.NewItems.Count; i++)
                    {
                        var item = (ModelType)e.NewItems[i];
                        int index = e.NewStartingIndex < 0 ? m_models.Count : e.NewStartingIndex + i;
                        if (index >= m_models.Count)
                            Add(item);
                        else
                            Insert(index, item);
                        m_models.Insert(Math.Min(index, m_models.Count), item);
                    }
                    break;

                case NotifyCollectionChangedAction.Remove:
                    for (int i = 0; i < e.OldItems.Count; i++)
                    {
                        var item = (ModelType)e.OldItems[i];
                        int index = e.OldStartingIndex < 0 ? m_models.IndexOf(item) : e.OldStartingIndex;
                        if (index < 0)
                            continue;
                        Remove(index);
                        m_models.RemoveAt(index);
                    }
                    break;

                default:
                    // Replace, Move and Reset: the wrappers are built again.
                    Update();
                    break;
            }
        }

        /// <summary>
        /// Adds a wrapper for a model appended to the models.
        /// </summary>
        public virtual void Add(ModelType item)
        {
            WrapperCollection.Add(BuildWrapper(item));
        }

        /// <summary>
        /// Inserts a wrapper for a model inserted at the given index of the models.
        /// </summary>
        public virtual void Insert(int index, ModelType item)
        {
            WrapperCollection.Insert(GenerateCompositeIndex(index), BuildWrapper(item));
        }

        /// <summary>
        /// Takes out the wrapper at the given index of the wrappers.
        /// </summary>
        public virtual void Remove(int index)
        {
            var wrapper = WrapperCollection[index];
            WrapperCollection.RemoveAt(index);
            Cleanup(wrapper);
        }

        /// <summary>
        /// Takes out the wrapper of the given model; false if no wrapper holds it.
        /// </summary>
        public virtual bool Remove(ModelType model)
        {
            var wrapper = WrapperCollection.FirstOrDefault(vm => Object.Equals(vm.Model, model));
            if (Object.Equals(wrapper, null))
                return false;

            WrapperCollection.Remove(wrapper);
            Cleanup(wrapper);
            return true;
        }

        /// <summary>
        /// A new wrapper holding the model, after the init action.
        /// </summary>
        protected ViewModelType BuildWrapper(ModelType item)
        {
            var wrapper = new ViewModelType();
            wrapper.Model = item;
            if (m_init != null)
                m_init(wrapper);
            return wrapper;
        }

        /// <summary>
        /// Maps an index of the models to an index of the wrappers, which may also hold wrappers
        /// of no model (such as new ones not yet saved): the index of the wrapper of the model now
        /// at that index, or the end of the wrappers when there is none.
        /// </summary>
        protected int GenerateCompositeIndex(int index)
        {
            if (index >= 0 && index < m_models.Count)
            {
                var model = m_models[index];
                for (int i = 0; i < WrapperCollection.Count; i++)
                {
                    if (Object.Equals(WrapperCollection[i].Model, model))
                        return i;
                }
            }
            return WrapperCollection.Count;
        }

        void Cleanup(ViewModelType wrapper)
        {
            if (m_cleanup != null)
                m_cleanup(wrapper);
        }
    }

    /// <summary>
    /// Keeps a target list in step with a source collection, one new item per source item, filled
    /// by the init action from its source item: Update builds them all, and each change the source
    /// reports (INotifyCollectionChanged) builds them again.
    /// </summary>
    public class WrappedCollection<ViewModelType, ModelType> : IUpdate, IUnload
        where ViewModelType : new()
    {
        readonly IEnumerable<ModelType> m_models;
        readonly IList<ViewModelType> m_wrappers;
        readonly Action<ViewModelType, ModelType> m_init;
        bool m_observing;

        public WrappedCollection(IEnumerable<ModelType> models, IList<ViewModelType> wrappers, Action<ViewModelType, ModelType> init)
        {
            m_models = models;
            m_wrappers = wrappers;
            m_init = init;
        }

        public void Update()
        {
            m_wrappers.Clear();
            foreach (var model in m_models.ToList())
            {
                var wrapper = new ViewModelType();
                m_init(wrapper, model);
                m_wrappers.Add(wrapper);
            }

            var observed = m_models as INotifyCollectionChanged;
            if (observed != null && !m_observing)
            {
                observed.CollectionChanged += OnModelsChanged;
                m_observing = true;
            }
        }

        public void Unload()
        {
            var observed = m_models as INotifyCollectionChanged;
            if (observed != null && m_observing)
            {
                observed.CollectionChanged -= OnModelsChanged;
                m_observing = false;
            }
            m_wrappers.Clear();
        }

        void OnModelsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Update();
        }
    }
}

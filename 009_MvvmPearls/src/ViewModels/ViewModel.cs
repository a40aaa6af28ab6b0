using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Dynamic;
using System.Linq.Expressions;
using MvvmPearls.Utilities;
using SELLELIN.Tools;

namespace MvvmPearls.ViewModels
{
	/// <summary>
	/// A view model of one model object. Setting Model unloads the old model (OnClearModel), loads
	/// the new one (OnLoadModel) and rebuilds the wrapped collections and properties. Property
	/// changes of the model are raised again by the view model under the same names, so dirty
	/// tracking, validation rules and bindings follow them.
	/// </summary>
	/// <remarks>
	/// <para>With ProtectModel set, the model given is kept as SavedModel and Model is an editable
	/// copy of it (ICopyForEdit, else ICloneable); RevertModel goes back to a fresh copy.</para>
	/// <para>While UpdatingModel is set, changes of the model are not raised again, so a change the
	/// view model makes itself while sending the model is not taken for a user edit.</para>
	/// <para>Wrapped collections and properties are bound by name through the dynamic members of
	/// the view model (the name of the model property they wrap).</para>
	/// </remarks>
	public class ViewModel<TModel> : ViewModelBase, IModelWrapper<TModel>
	{
		private TModel m_model;
		private TModel m_savedModel;
		private bool m_protectModel;

		private readonly Dictionary<string, object> m_wrapped = new Dictionary<string, object>();
		private readonly List<IUpdate> m_wrappedCollections = new List<IUpdate>();
		private readonly Dictionary<string, Action> m_wrappedProperties = new Dictionary<string, Action>();

		public ViewModel()
		{
		}

		/// <summary>
		/// A view model loaded with the given model (null: none yet).
		/// </summary>
		public ViewModel(TModel model)
		{
			Model = model;
		}

		#region Model

		/// <summary>
		/// The model this view model shows and edits.
		/// </summary>
		public TModel Model
		{
			get { return m_model; }
			set
			{
				m_savedModel = value;
				LoadModel(m_protectModel ? CopyForEdit(value) : value);
			}
		}

		/// <summary>
		/// The model as it was given (and last saved); the same as Model unless ProtectModel is set.
		/// </summary>
		public TModel SavedModel
		{
			get { return m_savedModel; }
		}

		/// <summary>
		/// To the collections that wrap models (WrappedCollection, CollectionSynchronizer) a view
		/// model stands for the model it was given, SavedModel, also while it edits a copy.
		/// </summary>
		TModel IModelWrapper<TModel>.Model
		{
			get { return m_savedModel; }
			set { Model = value; }
		}

		/// <summary>
		/// Whether Model is an editable copy of the model given. Setting it while a model is loaded
		/// loads a copy of the current model (on) or keeps the current copy as the model (off).
		/// </summary>
		public bool ProtectModel
		{
			get { return m_protectModel; }
			set
			{
				if (m_protectModel != value)
				{
					m_protectModel = value;
					if (!Object.Equals(m_model, null))
					{
						if (value)
							Model = m_model;
						else
							m_savedModel = m_model;
					}
				}
			}
		}

		/// <summary>
		/// Whether the view model is writing to the model (see remarks).
		/// </summary>
		public bool UpdatingModel
		{
			get;
			set;
		}

		/// <summary>
		/// Drops the edits: loads a fresh copy of SavedModel (or loads the model again when it is not
		/// protected) and leaves the view model clean.
		/// </summary>
		public void RevertModel()
		{
			LoadModel(m_protectModel ? CopyForEdit(m_savedModel) : m_model);
			IsDirty = false;
		}

		private static TModel CopyForEdit(TModel model)
		{
			var copyable = model as ICopyForEdit<TModel>;
			if (copyable != null)
				return copyable.CopyForEdit();

			var cloneable = model as ICloneable;
			if (cloneable != null)
				return (TModel)cloneable.Clone();

			return model;
		}

		private void LoadModel(TModel model)
		{
			if (!Object.Equals(m_model, null))
			{
				var oldNotifier = m_model as INotifyPropertyChanged;
				if (oldNotifier != null)
					oldNotifier.PropertyChanged -= OnModelPropertyChanged;
				OnClearModel();
			}

			m_model = model;

			var notifier = m_model as INotifyPropertyChanged;
			if (notifier != null)
				notifier.PropertyChanged += OnModelPropertyChanged;

			foreach (var collection in m_wrappedCollections)
				collection.Update();
			foreach (var property in m_wrappedProperties.Values)
				property();

			RaisePropertyChanged(_modelArgs);
			RaisePropertyChanged(_savedModelArgs);
			OnLoadModel();
		}

		private void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			Action updateProperty;
			if (!String.IsNullOrEmpty(e.PropertyName) && m_wrappedProperties.TryGetValue(e.PropertyName, out updateProperty))
				updateProperty();

			if (!UpdatingModel)
				RaisePropertyChanged(e.PropertyName);
		}

		/// <summary>
		/// Called after a model has been set (also a null one).
		/// </summary>
		protected virtual void OnLoadModel()
		{
		}

		/// <summary>
		/// Called before the current model is replaced.
		/// </summary>
		protected virtual void OnClearModel()
		{
		}

		#endregion

		#region Wrapping

		/// <summary>
		/// Wraps each model of a collection of the model in a view model, into a new collection read
		/// by GetWrappedCollection (or bound) under the name of the model's collection property.
		/// </summary>
		protected WrappedCollection<TModel, ViewModelType, ModelType> WrapCollection<ViewModelType, ModelType>(
			Expression<Func<TModel, IEnumerable<ModelType>>> getModels,
			Action<ViewModelType> init = null,
			Action<ViewModelType> cleanup = null)
			where ViewModelType : IModelWrapper<ModelType>, new()
		{
			return WrapCollection(getModels, new ObservableCollection<ViewModelType>(), init, cleanup);
		}

		/// <summary>
		/// Wraps each model of a collection of the model in a view model, into the given collection.
		/// </summary>
		protected WrappedCollection<TModel, ViewModelType, ModelType> WrapCollection<ViewModelType, ModelType>(
			Expression<Func<TModel, IEnumerable<ModelType>>> getModels,
			IList<ViewModelType> wrappers,
			Action<ViewModelType> init = null,
			Action<ViewModelType> cleanup = null)
			where ViewModelType : IModelWrapper<ModelType>, new()
		{
			var collection = new WrappedCollection<TModel, ViewModelType, ModelType>(this, ModelsOfModel(getModels), wrappers, init, cleanup);
			AddWrappedCollection(MemberName(getModels.Body), collection, wrappers);
			return collection;
		}

		/// <summary>
		/// As WrapCollection, with a CollectionSynchronizer: view models added to the collection
		/// before their model exists are kept and matched with it when it arrives.
		/// </summary>
		protected CollectionSynchronizer<TModel, ViewModelType, ModelType> WrapSynchronizedCollection<ViewModelType, ModelType>(
			Expression<Func<TModel, IEnumerable<ModelType>>> getModels,
			IList<ViewModelType> wrappers,
			Action<ViewModelType> init = null,
			Action<ViewModelType> cleanup = null)
			where ViewModelType : IModelWrapper<ModelType>, new()
		{
			var collection = new CollectionSynchronizer<TModel, ViewModelType, ModelType>(this, ModelsOfModel(getModels), wrappers, init, cleanup);
			AddWrappedCollection(MemberName(getModels.Body), collection, wrappers);
			return collection;
		}

		/// <summary>
		/// The collection is read from Model, the copy being edited when the model is protected
		/// (as a container this view model gives SavedModel).
		/// </summary>
		private Func<TModel, IEnumerable<ModelType>> ModelsOfModel<ModelType>(Expression<Func<TModel, IEnumerable<ModelType>>> getModels)
		{
			var get = getModels.Compile();
			return parent => get(m_model);
		}

		private void AddWrappedCollection(string name, IUpdate collection, IEnumerable wrappers)
		{
			m_wrappedCollections.Add(collection);
			m_wrapped[name] = wrappers;
			collection.Update();
		}

		/// <summary>
		/// The collection of view models that WrapCollection made for the model's collection
		/// property of the given name; null if there is none.
		/// </summary>
		protected IEnumerable GetWrappedCollection(string name)
		{
			object wrappers;
			m_wrapped.TryGetValue(name, out wrappers);
			return wrappers as IEnumerable;
		}

		/// <summary>
		/// Wraps a property of the model in a view model, bound under the property's name; the view
		/// model gets the property's value again whenever the model or the property changes.
		/// </summary>
		protected ViewModelType WrapProperty<ViewModelType, ModelType>(Expression<Func<TModel, ModelType>> getModel)
			where ViewModelType : IModelWrapper<ModelType>, new()
		{
			string name = MemberName(getModel.Body);
			var get = getModel.Compile();
			var wrapper = new ViewModelType();

			m_wrapped[name] = wrapper;
			m_wrappedProperties[name] = () =>
			{
				wrapper.Model = Object.Equals(m_model, null) ? default(ModelType) : get(m_model);
				RaisePropertyChanged(name);
			};
			m_wrappedProperties[name]();

			return wrapper;
		}

		private static string MemberName(Expression body)
		{
			if (body.NodeType == ExpressionType.Convert)
				body = ((UnaryExpression)body).Operand;

			var member = body as MemberExpression;
			return member != null ? member.Member.Name : body.ToString();
		}

		/// <summary>
		/// Wrapped collections and properties are members of the view model under their names;
		/// other names are looked up as commands.
		/// </summary>
		public override bool TryGetMember(GetMemberBinder binder, out object result)
		{
			if (m_wrapped.TryGetValue(binder.Name, out result))
				return true;

			return base.TryGetMember(binder, out result);
		}

		#endregion

		/// <summary>
		/// Stops following the model and unloads the wrapped collections.
		/// </summary>
		protected override void OnDispose()
		{
			var notifier = m_model as INotifyPropertyChanged;
			if (notifier != null)
				notifier.PropertyChanged -= OnModelPropertyChanged;

			foreach (IUnload collection in m_wrappedCollections)
				collection.Unload();

			base.OnDispose();
		}

		private static readonly PropertyChangedEventArgs _modelArgs = ObservableHelper.CreateArgs<ViewModel<TModel>>(x => x.Model);
		private static readonly PropertyChangedEventArgs _savedModelArgs = ObservableHelper.CreateArgs<ViewModel<TModel>>(x => x.SavedModel);
	}
}

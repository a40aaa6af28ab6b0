using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Dynamic;
using System.Linq;
using System.Reflection;
using System.Windows.Input;
using MvvmPearls.Commands;
using MvvmPearls.Exceptions;
using MvvmPearls.Metadata;
using MvvmPearls.Utilities;
using MvvmPearls.Utilities.Reflection;
using SELLELIN.Tools;
using MvvmPearls.ViewModels.Behaviors;

namespace MvvmPearls.ViewModels
{
	/// <summary>
	/// An object that can be manipulated by a ViewModel. The model provides common functionality for data binding, validation, and
	/// commands.
	/// </summary>
	/// <remarks>
	/// <para>To add validation to the view model, you can add an IValidationBehavior to the ValidationBehavior property</para>
	/// <para>This class also provides support for the IDataErrorInfo interface.</para>
	/// </remarks>
	public class ViewModelBase : DynamicObservable, IDisposable, ICommandProvider, IViewLifetime, IDataErrorInfo, IValidationBehaviorProvider, ISelectableBehaviorProvider, IClosableBehaviorProvider, IDirty
	{
		/// <summary>
		/// Gets or sets a value indicating whether this view model has a behavior that supports validation. 
		/// </summary>
		/// <value>
		/// <c>true</c> if this view model has a class that implements the IValidationBehavior interface; otherwise, <c>false</c>.
		/// </value>
		public bool HasValidationBehavior
		{
			get
			{
				return (this.ValidationBehavior != null);	// If we have a validation behavior, then we have a validation behavior
			}
		}

		/// <summary>
		/// Gets or sets the validation behavior.
		/// </summary>
		/// <value>
		/// A class that implements the IValidationBehavior interface.
		/// </value>
		public IValidationBehavior ValidationBehavior
		{
			get;
			// The setter is protected, so only derived classes can attach or replace the
			// validation behavior. While it is null, Error and the indexer report no errors.
			protected set;
		}

		#region IDataErrorInfo Members

		/// <summary>
		/// Gets an error message indicating what is wrong with this object.
		/// </summary>
		/// <returns>
		/// An error message indicating what is wrong with this object. The default is an empty string ("").
		/// </returns>
		public string Error
		{
			get
			{
				// If we don't have a validation behavior, then we are error-free and skip validation
				if (this.ValidationBehavior == null)
					return null;

				// Ask the validation behavior about the error.
				return this.ValidationBehavior.Error;
			}
		}

		/// <summary>
		/// Gets the Item[System.String], the indexer for this object.
		/// </summary>
		/// <value></value>
		public string this[string columnName]
		{
			get
			{
				// If we don't have a validation behavior, then we are error-free and skip validation
				if (this.ValidationBehavior == null)
					return null;

				// Ask the validation behavior about the error for this column.
				return this.ValidationBehavior[columnName];
			}
		}

		#endregion

		/// <summary>
		/// Gets or sets a value indicating whether this view model has a closable behavior. 
		/// </summary>
		/// <value>
		/// <c>true</c> if this view model has a class that implements the IClosableBehavior interface; otherwise, <c>false</c>.
		/// </value>
		public bool HasClosableBehavior
		{
			get
			{
				return (this.ClosableBehavior != null);	// If we have a closable behavior, then we have a closable behavior
			}
		}

		/// <summary>
		/// Gets or sets the closable behavior.
		/// </summary>
		/// <value>
		/// A class that implements the IClosableBehavior interface.
		/// </value>
		public IClosableBehavior ClosableBehavior
		{
			get;
			// A derived class attaches the closable behavior. HasClosableBehavior stays false
			// until it does.
			protected set;
		}

		/// <summary>
		/// Gets or sets a value indicating whether this view model has a selectable behavior. 
		/// </summary>
		/// <value>
		/// <c>true</c> if this view model has a class that implements the ISelectableBehavior interface; otherwise, <c>false</c>.
		/// </value>
		public bool HasSelectableBehavior
		{
			get
			{
				return (this.SelectableBehavior != null);	// If we have a selectable behavior, then we have a selectable behavior
			}
		}

		/// <summary>
		/// Gets or sets the selectable behavior.
		/// </summary>
		/// <value>
		/// A class that implements the ISelectableBehavior interface.
		/// </value>
		public ISelectableBehavior SelectableBehavior
		{
			get;
			// A derived class attaches the selectable behavior. HasSelectableBehavior stays false
			// until it does.
			protected set;
		}

		#region Dynamic Object

		/// <summary>
		/// Overrides this function to detect requests for commands.
		/// </summary>
		/// <param name="binder">Provides information about the getting operation.</param>
		/// <param name="result">The result of the get operation. For example, if the method is called for a property, you
		/// can assign the property value to 'result'.</param>
		/// <returns>
		/// True if the operation is successful; otherwise, false.' if the result can be determined by run-time binding; otherwise, 'false'.
		/// </returns>
		public override bool TryGetMember(GetMemberBinder binder, out object result)
		{
			// Get the member's name.
			string name = binder.Name;

			// We may have attached a dynamic command.
			ICommand command;

			// Commands are exposed as dynamic members named after their method. For example, a
			// method Save marked with CommandAttribute can be bound as "Save". Any name not in the
			// dictionary makes the dynamic lookup fail.
			if (Commands.TryGetValue(name, out command))
			{
				result = command;
				return true;
			}

			result = null;
			return false;
		}

		#endregion

		#region Notifiable Properties

		/// <summary>
		/// The name of this view model
		/// </summary>
		private string displayName = String.Empty;

		/// <summary>
		/// Properties that are registered as significant for the dirty state.
		/// </summary>
		private List<string> m_significantProperties;

		/// <summary>
		/// Properties that are registered as insignificant for the dirty state.
		/// </summary>
		private List<string> m_insignificantProperties;

		/// <summary>
		/// Initializes a new instance of the <see cref="ViewModelBase"/> class.
		/// </summary>
		public ViewModelBase()
		{
			// Build all commands.
			this.BuildCommands();
			// BuildCommands runs in the base constructor, before any derived constructor body has
			// executed. Preview and execute delegates are therefore bound to an object whose
			// derived fields are not yet initialised. Commands are also fixed at construction, so
			// methods cannot be added to the set later.
			this.DisposeOnUnload = true;

			// Register for property changed notifications.
			this.PropertyChanged += this.OnPropertyChanged;
		}

		/// <summary>
		/// When the view model is dirty and a property changes, this will reset IsDirty to true.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="System.ComponentModel.PropertyChangedEventArgs"/> instance containing the event data.</param>
		private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (this.UseDirty)
			{
				// IsDirty and UseDirty changes are excluded so the tracker never reacts to its own
				// notifications. Without this, switching UseDirty on would raise PropertyChanged
				// for UseDirty and immediately mark the model dirty. Setting IsDirty would also
				// re-enter this handler.
				if (e.PropertyName != _dirtyArgs.PropertyName && e.PropertyName != _useDirtyArgs.PropertyName)
				{
					// The significant list takes precedence. Once any significant property is
					// registered, the insignificant list is no longer consulted. Only properties
					// on the significant list can then make the model dirty.
					if (this.m_significantProperties != null)
					{
						// if this one is significant...
						if (this.m_significantProperties.Contains(e.PropertyName))
						{
							// Mark model as dirty.
							this.IsDirty = true;
						}
					}
					else if (this.m_insignificantProperties != null)
					{
						// if this one is not insignificant...
						if (this.m_insignificantProperties.Contains(e.PropertyName) == false)
						{
							// Mark model as dirty.
							this.IsDirty = true;
						}
					}
					else
					{
						// Mark model as dirty.
						this.IsDirty = true;
					}
				}
			}
		}

		/// <summary>
		/// Register a property name as being significant for determining if the model has changes.
		/// Use this like a whitelist--any property that changes will be ignored unless it is registered.
		/// </summary>
		/// <param name="property">The property name.</param>
		public void RegisterSignificantProperty(string property)
		{
			// Registering a property turns dirty tracking on as a side effect. Callers don't need
			// to set UseDirty themselves.
			this.UseDirty = true;

			if (this.m_significantProperties == null)
			{
				this.m_significantProperties = new List<string>();
			}

			// Duplicates are not filtered. They are harmless, because the list is only ever tested
			// with Contains.
			this.m_significantProperties.Add(property);
		}

		/// <summary>
		/// Register a property name as being insignificant for determining if the model has changes.
		/// Use this like a blacklist--any property that changes will cause a change, unless it is in this list.
		/// </summary>
		/// <param name="property">The property name.</param>
		public void RegisterInsignificantProperty(string property)
		{
			// As with significant properties, registering one turns tracking on. This list only
			// takes effect while no significant property has been registered.
			this.UseDirty = true;

			if (this.m_insignificantProperties == null)
			{
				this.m_insignificantProperties = new List<string>();
			}

			this.m_insignificantProperties.Add(property);
		}

		/// <summary>
		/// Gets or sets the display name for the model.
		/// </summary>
		/// <value>
		/// The display name.
		/// </value>
		public string DisplayName
		{
			get
			{
				return this.displayName;
			}
			set
			{
				this.displayName = value;
				// The notification is raised even when the value is unchanged. Because DisplayName
				// is not excluded from dirty tracking, setting it can mark the model dirty while
				// tracking is on.
				this.RaisePropertyChanged(displayNameArgs);
			}
		}

		#endregion

		#region IViewLifetime Impl

		/// <summary>
		/// Gets or sets a value indicating whether this <see cref="IViewLifetime"/> has a view wired to it.
		/// </summary>
		/// <value>
		/// <c>true</c> A view is bound to this lifetime; otherwise, <c>false</c>.
		/// </value>
		public bool ViewWired
		{
			get;
			set;
		}

		/// <summary>
		/// Notification that the view has been initialized (corresponds to the FrameworkElement.Initialized callback).
		/// This callback is made just before ViewLoaded or after ViewUnloaded and ViewDeinitialized if this view is reused.
		/// </summary>
		public virtual void ViewInitialized()
		{
		}

		/// <summary>
		/// Notification that the view has been loaded (corresponds to the FrameworkElement.Loaded callback).
		/// This callback is made right after the ViewInitialized callback.
		/// </summary>
		public virtual void ViewLoaded()
		{
		}

		/// <summary>
		/// Notification that the view has been unloaded (corresponds to the FrameworkElement.Unloaded callback)
		/// </summary>
		public virtual void ViewUnloaded()
		{
			// DisposeOnUnload defaults to true in the constructor. A view that is unloaded and
			// later reloaded, such as a tab being switched, will find its view model already
			// disposed unless this is set to false.
			if (this.DisposeOnUnload)
				this.Dispose();
		}

		/// <summary>
		/// Notification that the view has received focus, and is closer to the end user
		/// </summary>
		public virtual void ViewFocused()
		{
		}

		/// <summary>
		/// Notification that the view has lost focus.
		/// </summary>
		public virtual void ViewLostFocus()
		{
		}

		/// <summary>
		/// Gets or sets a value indicating whether this instance should be disposed when unloaded.
		/// </summary>
		/// <value>
		/// 	<c>true</c> if the viewmodel should be disposed when the view is unloaded; otherwise, <c>false</c>.
		/// </value>
		public bool DisposeOnUnload
		{
			get;
			set;
		}

		#endregion

		#region IDisposable Members

		/// <summary>
		/// Releases unmanaged and - optionally - managed resources
		/// </summary>
		public void Dispose()
		{
			// Dispose only forwards to OnDispose and records no disposed state. Each unload can
			// therefore trigger cleanup again, so overrides should tolerate repeated calls.
			this.OnDispose();
		}

		/// <summary>
		/// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
		/// </summary>
		protected virtual void OnDispose()
		{
		}

		#endregion

		#region ICommandProvider Members

		/// <summary>
		/// The dictionary of dynamic commands.
		/// </summary>
		private Dictionary<string, ICommand> m_commands;

		// Builds all commands based on attributes.
		private void BuildCommands()
		{
			// Grab our type.
			Type type = this.GetType();

			// Reflection runs on the runtime type, so attributed methods in derived classes are
			// found. Both instance and static methods of any visibility are included. A method
			// carrying several CommandAttributes yields one entry per attribute. Overloads share a
			// name, so the command registered last for a given method name replaces any earlier
			// one in the dictionary.
			var commandMethods = type.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy)
										.SelectMany(method => method.GetCustomAttributes(typeof(CommandAttribute), true), (method, attr) => new { method, attr })
										.Select(a => new { method = a, cmdAttr = (CommandAttribute)a.attr })
										.Select(a => new { method = a.method.method, Preview = a.cmdAttr.Preview, Update = a.cmdAttr.Update });

			// Iterate over all commands.
			foreach (var command in commandMethods)
			{
				// Delegates we are going to build
				System.Delegate canExecuteDelegate = null;
				Type paramType = null;
				Type executeParamType = null;
				System.Delegate executeDelegateParam = null;

				// The command function must return void, or we have a hard time attaching the command function.
				if (command.method.ReturnType != typeof(void))
				{
					// Throw an exception and whine about the attribute function not returning void.
					throw new BadCommandAttrException(string.Format("Illegal CommandAttribute on method '{0}.' Commands do not support return parameters, but the method has a return parameter of type '{1}.'", command.method.Name, command.method.ReturnType));
				}

				// Get the parameters for the function.
				var parameters = command.method.GetParameters().Select(p => p.ParameterType);

				// More than one parameter is illegal.
				if (parameters.MoreThan(1))
				{
					// Throw an exception and whine about the attribute function having too many parameters.
					throw new BadCommandAttrException(string.Format("Illegal CommandAttribute on method '{0}.' Command functions can't have more than one parameter.", command.method.Name));
				}

				// If the function has a parameter, find it now.
				if (parameters.Any())
				{
					// The execute delegate is typed to the method's single parameter. For example,
					// void Open(string path) becomes an Action<string>, and the command parameter
					// must be convertible to that type.
					executeParamType = parameters.First();
					Type funcType = typeof(Action<>).MakeGenericType(new[] { executeParamType });
					executeDelegateParam = DelegateUtility.CreateDelegate(funcType, this, command.method);
				}
				else
				{
					executeDelegateParam = DelegateUtility.CreateDelegate(typeof(Action), this, command.method);
				}

				// Try to find the function pointer for the canExecuteDelegate.
				if (command.Preview != null)
				{
					// Try to get the preview method from the properties or methods of the type.
					MethodInfo canExecutePreviewMethod = type.GetMethod(command.Preview, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy);

					// If we didn't find the method
					if (canExecutePreviewMethod == null)
					{
						// Try to get the delegate method.
						var pi = type.GetProperty(command.Preview, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy);	
						// When no method matches the Preview name, a property getter of that name
						// is used instead. The getter may be non-public. A bool property is then
						// treated as a parameterless Func<bool>.
						if (pi != null)
							canExecutePreviewMethod = pi.GetGetMethod(true);

						// If we didn't find the property either
						if (canExecutePreviewMethod == null || !pi.CanRead)
						{
							// We've found no matching canExecute method.
							throw new BadCommandAttrException(string.Format("Illegal CommandAttribute on method '{0}.' Command preview does not exist.", command.method.Name));
						}
					}

					// Get the parameters for the function.
					var preview_parameters = canExecutePreviewMethod.GetParameters().Select(p => p.ParameterType);

					// More than one parameter is illegal.
					if (preview_parameters.MoreThan(1))
					{
						// Throw an exception and whine about the attribute function having too many parameters.
						throw new BadCommandAttrException(string.Format("Illegal CommandAttribute on method '{0}.' Command preview function can't have more than one parameter.", command.method.Name));
					}

					// If the function has a parameter, find it now.
					if (preview_parameters.Any())
					{
						// A preview with one parameter becomes Func<T, bool>. Its parameter type
						// may differ from the execute method's parameter type.
						paramType = preview_parameters.First();
						Type funcType = typeof(Func<,>).MakeGenericType(new[] { paramType, typeof(bool) });
						canExecuteDelegate = DelegateUtility.CreateDelegate(funcType, this, canExecutePreviewMethod);
					}
					else
					{
						canExecuteDelegate = DelegateUtility.CreateDelegate(typeof(Func<bool>), this, canExecutePreviewMethod);
					}
				}

				
				ICommand dynamicCommand;
				// The two-type-argument command is chosen only when both the execute method and
				// the preview take a parameter. Its first type argument is the preview's parameter
				// type and its second is the execute method's.
				if (paramType != null && executeParamType != null)
				{
					Type commandType = typeof(DelegateCommand<,>).MakeGenericType(new[] { paramType, executeParamType });
					ConstructorInfo commandConstructor = commandType.GetConstructor(new[] { typeof(Delegate), typeof(Delegate), typeof(bool) });
					dynamicCommand = commandConstructor.Invoke(new object[] { executeDelegateParam, canExecuteDelegate, command.Update }) as ICommand;
				}
				else if (paramType != null || executeParamType != null)
				{
					// Create a delegate command - of type T

					Type t = paramType ?? executeParamType;
					// Exactly one side takes a parameter, so the single generic argument comes
					// from whichever side has it. The constructor lookup then has to match which
					// side that is.
					Type commandType = typeof(DelegateCommand<>).MakeGenericType(new[] { t });
					ConstructorInfo commandConstructor;

					if (executeParamType != null)
					{
						// The execute side carries the parameter here. The preview, if any, is a
						// plain Func<bool>, or null when no Preview was given.
						Type actionType = typeof(Action<>).MakeGenericType(new[] { executeParamType });
						commandConstructor = commandType.GetConstructor(new[] { actionType, typeof(Func<bool>), typeof(bool) });
					}
					else
					{
						// The preview carries the parameter here, while the execute side is a
						// plain Action.
						Type functionType = typeof(Func<,>).MakeGenericType(new[] { paramType, typeof(bool) });
						commandConstructor = commandType.GetConstructor(new[] { typeof(Action), functionType, typeof(bool) });
					}
					
					// Attach the function to the command
					dynamicCommand = commandConstructor.Invoke(new object[] { executeDelegateParam, canExecuteDelegate, command.Update }) as ICommand;
				}
				else
				{
					// Neither function takes a parameter, so create a plain delegate command.
					dynamicCommand = new DelegateCommand(executeDelegateParam, canExecuteDelegate, command.Update);
				}

				// Let's add the command to our list of dynamic commands, if we got one.
				if (dynamicCommand != null)
					this.Commands[command.method.Name] = dynamicCommand;
			}
		}

		/// <summary>
		/// Gets our command dictionary, constructing our command dictionary if it hasn't been constructed yet.
		/// </summary>
		/// <value>The commands.</value>
		private Dictionary<string, ICommand> Commands
		{
			// The dictionary is created lazily on first access. GetCommand and UpdateCommand read
			// the field directly, so before any command is built they treat the dictionary as
			// empty.
			get
			{
				// If we are constructing commands on demand, do so now.
				if (this.m_commands == null)
					this.m_commands = new Dictionary<string, ICommand>();

				return this.m_commands;
			}
		}

		/// <summary>
		/// Get a command by name.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <returns>The command, if one with the given name is present. Null otherwise.</returns>
		public ICommand GetCommand(string name)
		{
			// First, try to get a dynamic command.
			if (this.m_commands != null)
			{
				// A command built from an attributed method takes precedence over an ICommand
				// property of the same name.
				if (m_commands.ContainsKey(name))
					return m_commands[name];
			}

			// If no dynamic command, look in the class definition.
			Type type = this.GetType();

			// This lookup only finds public properties whose type is exactly ICommand, because it
			// uses the default binding flags.
			var pi = type.GetProperty(name, typeof(ICommand));
			if (pi != null && pi.CanRead)
				return pi.GetValue(this, null) as ICommand;

			return null;
		}

		/// <summary>
		/// Updates the given command by name.
		/// </summary>
		/// <param name="name">The name.</param>
		public void UpdateCommand(string name)
		{
			if (m_commands != null)
			{
				// Unknown names are ignored without raising an error.
				if (m_commands.ContainsKey(name))
				{
					// Cast the command to what it really is
					DelegateCommandBase command = m_commands[name] as DelegateCommandBase;

					// And invalidate it
					command.Invalidate();
				}
			}
		}

		#endregion

		#region IDirtyProvider Members

		/// <summary>
		/// Whether the dirty state is tracked.
		/// </summary>
		private bool m_useDirty;

		/// <summary>
		/// Whether something has changed.
		/// </summary>
		private bool m_dirty;

		/// <summary>
		/// This property signals whether the provider updates the IsDirty property.
		/// As a general rule, be sure to call .Save() and set IsDirty to false whenever 
		/// you load a new object or save an object.
		/// </summary>
		public bool UseDirty
		{
			get
			{
				return this.m_useDirty;
			}
			set
			{
				if (m_useDirty != value)
				{
					this.m_useDirty = value;

					// Turning tracking off also clears the dirty flag, so a model that stops
					// tracking never reports unsaved changes. Turning it back on leaves IsDirty
					// false until the next relevant change.
					if (this.m_useDirty == false)
						this.IsDirty = false;

					this.RaisePropertyChanged(_useDirtyArgs);
				}
			}
		}

		#region Dirty Analyzer

		/// <summary>
		/// Gets or sets a value indicating whether something in this object has changed and should be saved.
		/// </summary>
		/// <value>
		/// <c>true</c> if something has changed in this object since it was loaded; otherwise, <c>false</c>.
		/// </value>
		public bool IsDirty
		{
			get
			{
				return this.m_dirty;
			}
			set
			{
				// Notifications fire only on an actual change. PropertyChanged for IsDirty is
				// raised before IsDirtyChanged, so binding listeners see the new value before
				// event subscribers do.
				if (m_dirty != value)
				{
					this.m_dirty = value;
					this.RaisePropertyChanged(_dirtyArgs);
					EventHandlerUtility.Raise(this.IsDirtyChanged, this, EventArgs.Empty);
				}
			}
		}

		#endregion

		#region IObservableChangeProvider Members

		/// <summary>
		/// Gets or sets a value indicating whether this type supports IsDirty change notifications .
		/// </summary>
		/// <value>
		/// 	<c>true</c> if provider supports notifications; otherwise, <c>false</c>.
		/// </value>
		public bool SupportsPropertyChanged
		{
			get
			{
				// This is always true, because IsDirty raises both PropertyChanged and
				// IsDirtyChanged.
				return true;
			}
		}

		#endregion	

		/// <summary>
		/// Occurs when the IsDirty property changes.
		/// </summary>
		public event EventHandler IsDirtyChanged;
		#endregion

		#region ObservableGuids

		/// <summary>
		/// Argument for the notification for the DisplayName property.
		/// </summary>
		private static readonly PropertyChangedEventArgs displayNameArgs = ObservableHelper.CreateArgs<ViewModelBase>(x => x.DisplayName);

		/// <summary>
		/// Argument for the notification for the UseDirty property.
		/// </summary>
		private static readonly PropertyChangedEventArgs _useDirtyArgs = ObservableHelper.CreateArgs<ViewModelBase>(x => x.UseDirty);

		/// <summary>
		/// Argument for the notification for the <see cref="IsDirty">IsDirty</see> property.
		/// </summary>
		private static readonly PropertyChangedEventArgs _dirtyArgs = ObservableHelper.CreateArgs<ViewModelBase>(x => x.IsDirty);

		#endregion
	}
}

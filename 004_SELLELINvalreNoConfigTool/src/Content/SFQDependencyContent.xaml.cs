/*
 * Lists endpoints whose queues still hold messages and keeps each row's counts current while the
 * pane is open. FillSFQDependencyList adds a row for each resolvable path not yet listed and
 * starts server polling for it. Each poll result arrives as an ExtendedData property change, which
 * either updates the row or, once both counts are zero, removes the endpoint. The projects map
 * records, by project and adapter, which endpoints are watched, so handlers on the configuration's
 * adapter and endpoint collections are attached once and detached when the last watched child
 * goes. RemoveEndpoint is the common teardown path and closes the host pane once the list is
 * empty, while the flush buttons send one composite clear command and block the view until the
 * reply.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Collections.Specialized;
using System.Globalization;

using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.Services;
using SELLELIN.Controls.ViewPaneLibrary;

namespace SELLELIN.valreNo.ConfigTool.Content
{
	/// <summary>
	/// Interaction logic for SFQDependencyContent.xaml
	/// </summary>
	public partial class SFQDependencyContent : ConfigToolContent, IPaneContent
	{
		/// <summary>
		/// Pane hosting this content; its Closing event drives the teardown of every watched
		/// endpoint.
		/// </summary>
		private ViewPane m_host;

		/// <summary>
		/// Holds local Project and Adapter objects looked up by name, each containing only the
		/// endpoints this pane watches; an adapter or project left empty is removed, which is how
		/// RemoveEndpoint decides when to detach collection handlers.
		/// </summary>
		private ObsConfigObjCollection<Project> projects = new ObsConfigObjCollection<Project>();//keep track of all projects for which we are monitoring endpoints

		public SFQDependencyContent()
		{
			// Scope is the online project type alone, since every row depends on live polling.
			this.DisplayScope=SELLELIN.valreNo.ConfigTool.Layout.ProjectType.BF_ONLINE;
			this.InitializeComponent();
		}

		private void UserControl_Loaded(object sender,RoutedEventArgs e)
		{
			this.FlushAll.Focus();
		}

		private void Closing(object sender,ClosingEventArgs e)
		{
			// Each pass removes item 0 through RemoveEndpoint, which also stops its polling and
			// drops its handlers. An entry whose path no longer resolves is taken straight out of
			// the list.
			while(this.sfqList.Items.Count>0) //we don't want to modify the collection while itterating through it, so we do this instead
			{
				SFQEntry entry=this.sfqList.Items[0] as SFQEntry;
				if(entry!=null)
				{
					Endpoint endpoint=AppContainer.Config.ResolveEndpoint(entry.EndpointPath);
					if(endpoint!=null)
					{
						this.RemoveEndpoint(endpoint);
					}
					else
					{
						// Without this removal the unresolvable row would stay at index 0 and the
						// loop would never advance past it.
						this.sfqList.Items.RemoveAt(0);
					}
				}
			}
		}

		public ViewPane Host
		{
			get
			{
				return this.m_host;
			}
			set
			{
				// Detaches Closing from a previous, different host so that pane no longer clears
				// this list when it closes.
				if(this.m_host!=null && value!=this.m_host)
				{
					this.m_host.Closing-=new RoutedClosingEventHandler(this.Closing);
				}
				this.m_host=value;
				this.m_host.Closing+=new RoutedClosingEventHandler(this.Closing);
			}
		}

		public void FillSFQDependencyList(IList<string> endpointPaths)
		{
			foreach(string str in endpointPaths)
			{
				Endpoint endpoint=AppContainer.Config.ResolveEndpoint(str);
				// Unresolvable paths are skipped, and a path already in the list is not added
				// again, so overlapping calls subscribe each endpoint once.
				if(endpoint!=null && this.FindEndpointInList(str)== -1)
				{
					this.sfqList.Items.Add(new SFQEntry(str));
					this.SubscribeToEndpointStatus(endpoint);
				}
			}
		}

		private void SubscribeToEndpointStatus(Endpoint endpoint)
		{
			//tell server to monitor this endpoint
			Project proj;
			// The configuration's adapter collection for a project is hooked only when the project
			// first enters the map, and an adapter's endpoint collection only when that adapter
			// first does; RemoveEndpoint detaches both when the last watched endpoint leaves.
			if(!this.projects.TryGetValue(endpoint.Adapter.Project.Name,out proj))
			{
				proj=new Project(endpoint.Adapter.Project.Name);
				this.projects.Add(proj);
				endpoint.Adapter.Project.Adapters.CollectionChanged+=new NotifyCollectionChangedEventHandler(this.adapters_CollectionChanged);
			}

			Adapter adapter;
			if(!proj.Adapters.TryGetValue(endpoint.Adapter.Name,out adapter))
			{
				adapter=new Adapter(proj,endpoint.Adapter.Name);
				proj.Adapters.Add(adapter);
				endpoint.Adapter.Endpoints.CollectionChanged+=new NotifyCollectionChangedEventHandler(this.endpoint_CollectionChanged);
			}
			adapter.Endpoints.Add(endpoint);

			endpoint.PropertyChanged+=new PropertyChangedEventHandler(this.endpoint_PropertyChanged);

			// Polling uses the shared period and is handed this view's Dispatcher; the results are
			// read in endpoint_PropertyChanged from the endpoint's ExtendedData.
			AppContainer.onlineCommandHandler.StartEndpointUpdate(endpoint,AppContainer.pollPeriod,this.Dispatcher);
		}

		/// <summary>
		/// Runs when the configuration drops adapters from a watched project: every watched
		/// endpoint of such an adapter goes through RemoveEndpoint, then the local adapter and, if
		/// empty, the project are dropped.
		/// </summary>
		private void adapters_CollectionChanged(object sender,NotifyCollectionChangedEventArgs e)
		{
			if(e.Action==NotifyCollectionChangedAction.Remove)
			{
				foreach(object obj in e.OldItems)
				{
					Adapter adapter=obj as Adapter;
					Project project;
					Adapter tmpAdapter;
					if(adapter!=null && this.projects.TryGetValue(adapter.Project.Name,out project) && project.Adapters.TryGetValue(adapter.Name,out tmpAdapter))
					{
						while(tmpAdapter.Endpoints.Count>0) //we don't want to modify the collection while itterating through it, so we do this instead
						{
							this.RemoveEndpoint(tmpAdapter.Endpoints[0]);
						}
						project.Adapters.Remove(tmpAdapter.Name);
						if(project.Adapters.Count==0)
						{
							this.projects.Remove(adapter.Project.Name);
						}
					}
				}

				// Closes the pane whenever the list ends up empty, even if the removed adapters
				// held none of its rows.
				if(this.sfqList.Items.Count==0)
				{
					Layout.PaneManager.ClosePane(this.Host);
				}
			}
		}

		/// <summary>
		/// An endpoint deleted from the configuration stops being watched and loses its row.
		/// </summary>
		private void endpoint_CollectionChanged(object sender,NotifyCollectionChangedEventArgs e)
		{
			if(e.Action==NotifyCollectionChangedAction.Remove)
			{
				foreach(object obj in e.OldItems)
				{
					Endpoint endpoint=obj as Endpoint;
					if(endpoint!=null)
					{
						this.RemoveEndpoint(endpoint);
					}
				}
			}
		}

		/// <summary>
		/// Only ExtendedData changes matter here; the poll result is expected as an
		/// EndpointSFQStatus in that property.
		/// </summary>
		private void endpoint_PropertyChanged(object sender,PropertyChangedEventArgs e)
		{
			if(e.PropertyName=="ExtendedData")
			{
				Endpoint endpoint=sender as Endpoint;
				EndpointSFQStatus endpointStatus=endpoint.ExtendedData as EndpointSFQStatus;
				if(endpoint!=null && endpointStatus.SFQStatus!=null)
				{
					// With 0 queued and 0 active the endpoint is dropped; with, say, 3 queued and
					// 0 active the row stays and shows "3" and "0", formatted with the UI culture.
					if(endpointStatus.SFQStatus.NumInSFQ==0 && endpointStatus.SFQStatus.NumActive==0)
					{
						//no more queued messages for this endpoint, so we don't need to monitor it any longer
						this.RemoveEndpoint(endpoint);
					}
					else
					{
						int index=this.FindEndpointInList(endpoint.Path);
						if(index!= -1)
						{
							SFQEntry entry=this.sfqList.Items[index] as SFQEntry;
							if(entry!=null)
							{
								entry.NumInQueue=endpointStatus.SFQStatus.NumInSFQ.ToString(CultureInfo.CurrentUICulture);
								entry.NumActive=endpointStatus.SFQStatus.numActive.ToString(CultureInfo.CurrentUICulture);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Linear search by path, returning the first matching row index or -1 when none matches.
		/// </summary>
		private int FindEndpointInList(string endpointPath)
		{
			for(int i=0;i<this.sfqList.Items.Count;i++)
			{
				SFQEntry entry=this.sfqList.Items[i] as SFQEntry;
				if(entry!=null && entry.EndpointPath==endpointPath)
				{
					return i;
				}
			}
			return -1;
		}

		/// <summary>
		/// Removes the first row with this path, stops polling and the property handler, then
		/// prunes the local maps from adapter up to project, detaching each configuration
		/// collection handler as its last watched child goes.
		/// </summary>
		private void RemoveEndpoint(Endpoint endpoint)
		{
			Project project;
			Adapter adapter;
			int i;
			for(i=0;i<this.sfqList.Items.Count;i++)
			{
				SFQEntry entry=this.sfqList.Items[i] as SFQEntry;
				if(entry!=null && entry.EndpointPath==endpoint.Path)
				{
					this.sfqList.Items.RemoveAt(i);
					break;
				}
			}
			endpoint.PropertyChanged-=new PropertyChangedEventHandler(this.endpoint_PropertyChanged);
			AppContainer.onlineCommandHandler.StopUpdate(endpoint);
			// If the adapter or project is not in the map, the row and polling are still removed
			// but no collection handler is touched.
			if(this.projects.TryGetValue(endpoint.Adapter.Project.Name,out project) && project.Adapters.TryGetValue(endpoint.Adapter.Name,out adapter))
			{
				adapter.Endpoints.Remove(endpoint.Name);
				if(adapter.Endpoints.Count==0)
				{
					endpoint.Adapter.Endpoints.CollectionChanged-=new NotifyCollectionChangedEventHandler(this.endpoint_CollectionChanged);
					project.Adapters.Remove(endpoint.Adapter.Name);
				}
				if(project.Adapters.Count==0)
				{
					endpoint.Adapter.Project.Adapters.CollectionChanged-=new NotifyCollectionChangedEventHandler(this.adapters_CollectionChanged);
					this.projects.Remove(endpoint.Adapter.Project.Name);
				}
			}

			if(this.sfqList.Items.Count==0)
			{
				Layout.PaneManager.ClosePane(this.Host);
			}
		}

		private void OnFlush(object sender,RoutedEventArgs e)
		{
			// Refuses with a message when nothing is selected; all selected rows are flushed, not
			// only the focused one.
			if(this.sfqList.SelectedItem==null)
			{
				AppContainer.ShowMessageBox("No queue selected, select queue to flush.");
				return;
			}

			if(AppContainer.onlineCommandHandler==null)
				return;
			List<SFQEntry> selectedEntries=new List<SFQEntry>();
			for(int i=0;i<this.sfqList.SelectedItems.Count;i++)
			{
				SFQEntry entry=this.sfqList.SelectedItems[i] as SFQEntry;
				if(entry!=null)
				{
					selectedEntries.Add(entry);
				}
			}

			CompositeCommand compCommand=new CompositeCommand();
			foreach(SFQEntry entry in selectedEntries)
			{
				ClearSFQCommand clearSFQ=new ClearSFQCommand(entry.EndpointPath);
				compCommand.AddCommand(clearSFQ);
			}
			// Count is zero when no selected item is an SFQEntry; then nothing is sent and the
			// busy overlay never starts.
			if(compCommand.Count>0)
			{
				this.busy.StartBlocking("Flushing Messages...");
				// The callback only ends the busy overlay and changes no rows; counts change only
				// through later polls.
				AppContainer.commClient.SendCommandAsync(compCommand,null,new CommCallback(this.FlushCompleteCallback),this.Dispatcher);
			}
		}

		private void FlushCompleteCallback(CommandResponse resp,object contextObj)
		{
			this.busy.StopBlocking();
		}

		/// <summary>
		/// Same as OnFlush but clears every listed path regardless of selection, and needs no
		/// selection check.
		/// </summary>
		private void OnFlushAll(object sender,RoutedEventArgs e)
		{
			if(AppContainer.onlineCommandHandler==null)
				return;

			CompositeCommand compCommand=new CompositeCommand();
			for(int i=0;i<this.sfqList.Items.Count;i++)
			{
				SFQEntry entry=this.sfqList.Items[i] as SFQEntry;
				if(entry!=null)
				{
					ClearSFQCommand clearSFQ=new ClearSFQCommand(entry.EndpointPath);
					compCommand.AddCommand(clearSFQ);
				}
			}
			if(compCommand.Count>0)
			{
				this.busy.StartBlocking("Flushing Messages...");
				AppContainer.commClient.SendCommandAsync(compCommand,null,new CommCallback(this.FlushCompleteCallback),this.Dispatcher);
			}
		}
	}

	/// <summary>
	/// Row model for the list: counts are strings starting as "?" until the first poll, and each
	/// setter raises PropertyChanged with its own property name so bound cells refresh.
	/// </summary>
	public class SFQEntry : INotifyPropertyChanged
	{
		private string numInQueue;
		private string numActive;
		private string endpointPath;

		public event PropertyChangedEventHandler PropertyChanged;

		public SFQEntry(string endpointPath)
		{
			this.numInQueue="?";
			this.numActive="?";
			this.endpointPath=endpointPath;
		}

		public string NumInQueue
		{
			get
			{
				return this.numInQueue;
			}
			set
			{
				this.numInQueue=value;
				if(this.PropertyChanged!=null)
				{
					this.PropertyChanged(this,new PropertyChangedEventArgs("NumInQueue"));
				}
			}
		}

		public string NumActive
		{
			get
			{
				return this.numActive;
			}
			set
			{
				this.numActive=value;
				if(this.PropertyChanged!=null)
				{
					this.PropertyChanged(this,new PropertyChangedEventArgs("NumActive"));
				}
			}
		}

		public string EndpointPath
		{
			get
			{
				return this.endpointPath;
			}
			set
			{
				this.endpointPath=value;
				if(this.PropertyChanged!=null)
				{
					this.PropertyChanged(this,new PropertyChangedEventArgs("EndpointPath"));
				}
			}
		}
	}
}

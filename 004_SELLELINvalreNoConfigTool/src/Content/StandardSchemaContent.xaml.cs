/*
 * Shows one UI schema, found by its path in the loaded configuration, as a tree grid, and lets the
 * user drag selected schema entries out as a copy. InitializeContent resolves the path and binds
 * the grid; Export writes only the path and Import feeds it back through InitializeContent, so a
 * saved layout is restored by resolving it again. Loading registers the grid with the shared drag
 * manager using CreateDragData, and unloading unregisters it. Context help opens a page chosen by
 * the schema's type and logs the request as a system message through the appliance's edit handler.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.Controls.ViewPaneLibrary;

using UISchemas=SELLELIN.valreNo.EditModel.UISchemas;

namespace SELLELIN.valreNo.ConfigTool.Content
{
	//-------------------------------------------------
	// StandardSchemaContent
	public partial class StandardSchemaContent : ConfigToolContent,IKeyContent,SELLELIN.Tools.IXMLConvertable,SELLELIN.Tools.IXMLExportable
	{
		/// <summary>
		/// Kept even when resolution fails, so GetKeyContent and Export still report the requested
		/// path.
		/// </summary>
		private string m_schemaPath;
		/// <summary>
		/// Null when the path does not resolve; InitializeContent then leaves the grid's source as
		/// it was.
		/// </summary>
		private UISchemas.UISchema m_schema;

		public StandardSchemaContent()
		{
			// Available in both offline and online projects.
			this.DisplayScope=SELLELIN.valreNo.ConfigTool.Layout.ProjectType.BF_OFFLINE|SELLELIN.valreNo.ConfigTool.Layout.ProjectType.BF_ONLINE;
			this.InitializeComponent();
		}

		private void UserControl_Loaded(object sender,RoutedEventArgs e)
		{
			AppContainer.dragDropManager.SubscribeDrag(this.schemaGrid,
				new SELLELIN.Tools.DragDropUtility.CreateData(this.CreateDragData));

			this.schemaGrid.Focus();
		}

		private void UserControl_Unloaded(object sender,RoutedEventArgs e)
		{
			AppContainer.dragDropManager.UnsubscribeDrag(this.schemaGrid);
		}

		public void InitializeContent(string schemaPath)
		{
			this.m_schemaPath=schemaPath;
			this.m_schema=AppContainer.Config.ResolveUISchema(schemaPath);
			if(this.m_schema!=null)
			{
				// Binds the schema's children, so the root schema itself is not a row.
				this.schemaGrid.HierarchalItemsSource=this.m_schema.Children;
			}
		}

		public void ClearSchema()
		{
			this.schemaGrid.HierarchalItemsSource=null;
		}

		/// <summary>
		/// Walks up the visual tree from the hit element to its TreeListViewItem; reaching null,
		/// the TreeListView or a TreeExpander first means the press was on empty space or an
		/// expander, so no drag starts. Otherwise the whole selection is dragged, skipping rows
		/// that are not UISchema or have no Data, and no drag starts if none remain.
		/// </summary>
		private bool CreateDragData(SELLELIN.Tools.DragDropUtility.DragArgs args,out DataObject data,out DragDropEffects effects)
		{
			Point mousePosition=args.GetMousePosition(args.SubscribedElement);
			DependencyObject dpObj=args.HitItem;
			while(!(dpObj is Controls.TreeListViewItem))
			{
				if(dpObj==null || dpObj is Controls.TreeListView || dpObj is Controls.TreeExpander)
				{
					data=null;
					effects=DragDropEffects.None;
					return false;
				}
				dpObj=System.Windows.Media.VisualTreeHelper.GetParent(dpObj);
			}

			var selectedItems=this.schemaGrid.SelectedItems;
			if(selectedItems!=null && selectedItems.Count>0)
			{
				List<SchemaEntry> entries=new List<SchemaEntry>();
				foreach(object obj in selectedItems)
				{
					Controls.TreeListBoxInfo info=obj as Controls.TreeListBoxInfo;
					if(info!=null && info.DataItem is UISchemas.UISchema)
					{
						UISchemas.UISchema entry=info.DataItem as UISchemas.UISchema;
						if(entry!=null && entry.Data!=null)
						{
							entries.Add(entry.Data.Clone() as SchemaEntry); //we clone since I was having problems paste without the clone. The Equals is failing
						}
					}
				}

				if(entries.Count>0)
				{
					// The payload is stored under the SchemaDragObj type as its format, carries
					// the parent schema along with the entries, and allows only a copy.
					SchemaDragObj obj=new SchemaDragObj();
					obj.ParentSchema=this.m_schema;
					obj.Entries=entries.ToArray();
					data=new DataObject(typeof(SchemaDragObj),obj);
					effects=DragDropEffects.Copy;
					return true;
				}
			}

			data=null;
			effects=DragDropEffects.None;
			return false;
		}

		/// <summary>
		/// The key is a one-element array holding the schema path; CreateKeyContent builds the same
		/// shape from a given name.
		/// </summary>
		public string[] GetKeyContent()
		{
			return new string[] { this.m_schemaPath };
		}

		public static string[] CreateKeyContent(string name)
		{
			return new string[] { name };
		}

		// Create our Xml data and return it
		public override System.Xml.XmlElement Export(System.Xml.XmlDocument doc)
		{
			// Only the path is saved; Import rebuilds the view by resolving it again.
			System.Xml.XmlElement elem=doc.CreateElement("StandardSchemaContent");
			elem.SetAttribute("Schema",this.m_schemaPath);
			return elem;
		}

		public void Import(System.Xml.XmlElement elem)
		{
			try
			{
				// Any failure while resolving is rethrown as an XmlException with the original as
				// the inner exception.
				this.InitializeContent(elem.GetAttribute("Schema"));
			}
			catch(Exception exc)
			{
				throw new System.Xml.XmlException("An error occured while parsing a StandardSchemaContent object.",exc);
			}
		}

		public void ContextHelp_Executed(object sender,System.Windows.Input.ExecutedRoutedEventArgs e)
		{
			// Default log text; a schema type outside the four cases below keeps it, opens no help
			// page, yet is still logged.
			string str=@"Help Page: Schemas, accessed from Standard Schema Content page";
			if(this.m_schema!=null)
			{
				switch(this.m_schema.SchemaType)
				{
				case EditModel.UISchemas.SchemaType.XML:
					HelpInterface.Help.ShowContextHelp(AppContainer.configWindow,HelpInterface.ContextIDs.XML_Schema);
					str=@"Help Page: XML Schema, accessed from XML Schema Content page";
					break;
				case EditModel.UISchemas.SchemaType.JSON:
					HelpInterface.Help.ShowContextHelp(AppContainer.configWindow,HelpInterface.ContextIDs.JSON_Schema);
					str=@"Help Page: XML Schema, accessed from JSON Schema Content page";
					break;
				case EditModel.UISchemas.SchemaType.ASCII:
					HelpInterface.Help.ShowContextHelp(AppContainer.configWindow,HelpInterface.ContextIDs.Ascii_Schema);
					str=@"Help Page: ASCII Schema, accessed from ASCII Schema Content page";
					break;
				case EditModel.UISchemas.SchemaType.Binary:
					HelpInterface.Help.ShowContextHelp(AppContainer.configWindow,HelpInterface.ContextIDs.Binary_Schema);
					str=@"Help Page: Binary Schema, accessed from Binary Schema Content page";
					break;
				}

				//log to Activity Monitor
				SELLELIN.valreNo.EditModel.EditCommands.LogMessageEditCommand logCmd=new SELLELIN.valreNo.EditModel.EditCommands.LogMessageEditCommand(AppContainer.Config.ConfigVersion,LogType.SYSTEM,str);
				AppContainer.CurAppliance.EditHandler.ExecuteCommand(logCmd,null,this.Dispatcher,null);
			}
			else
			{
				// With no schema loaded, the general schemas page is shown.
				HelpInterface.Help.ShowContextHelp(AppContainer.configWindow,HelpInterface.ContextIDs.Schemas);
				//log to Activity Monitor
				SELLELIN.valreNo.EditModel.EditCommands.LogMessageEditCommand logCmd=new SELLELIN.valreNo.EditModel.EditCommands.LogMessageEditCommand(AppContainer.Config.ConfigVersion,LogType.SYSTEM,str);
				AppContainer.CurAppliance.EditHandler.ExecuteCommand(logCmd,null,this.Dispatcher,null);
			}
		}
	}
}

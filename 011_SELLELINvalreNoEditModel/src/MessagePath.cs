using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.valreNo.EditModel.UISchemas;
using SELLELIN.valreNo.EditModel.Visitors;
using System.IO;


namespace SELLELIN.valreNo.EditModel
{
    /// <summary>
    ///   Represents a path between a transformation and an endpoint used in the configuration of 
    ///   a transaction in the trigger object. The transformation represents the conversion of
    ///   the input data into the output data supported by an endpoint. The transformation 
    ///   converts the input data format into a set of endpoints, such as screens, tables, 
    ///   queues, and sockets. This configuration is based on  notion of a schema, which is a language-independent 
    ///   hierarchical structure that describes an arbitrary infinite set of possible input or output data structures. 
    ///   A schema is a tree composed of named elements having a base data type, a cardinality attribute that allows this type to appear singly
    ///   or as an array, and an optional set of zero or more children elements. The schema is used to convert 
    ///   all header and body information in an input form (ASCII, XML, etc.) to a set of name/value pairs
    ///   that associate each named element with its value. The name structure is hierarchical though the 
    ///   selection of each name element is specific to an implementation language and schema.
    /// </summary>
    public class MessagePath : ConfigObject, IVisitable
    {
        #region enums
        public enum TransactionAlertType
        {
            Transaction,
            Trigger,
            DestinationEndpoint,
            DestinationSchema,
            Map,
            ReturnEndpoint,
            ReturnToSrcSchema,
            ReturnMap,
            WhereMap
        };

        #endregion enums

        #region properties
        
        /// <summary>
        ///   Gets and sets the project that owns this message path.
        /// </summary>
        public Project Project { get; set; }

        /// <summary>
        ///   Gets the Path to this message path.
        /// </summary>
        public string Path
        {
            // Paths take the form \project\name. The resolve and copy code uses this as the key,
            // for example in ChangeDeviceName's dictionary.
            get { return @"\" + Project.Name + @"\" + Name; } 
        }

        //The type of message path 
        private MessagePathType _type;
        /// <summary>
        ///   Gets and sets the message path type.
        /// </summary>
        public MessagePathType Type
        {
            get { return _type; } 
            set
            {
                _type = value;
                OnPropertyChanged("Type");
            }
        }

        /// <summary>
        ///   If true, there is a return conversion for the message.
        /// </summary>
        public bool IsBidirectional { get; set; }

        /// <summary>
        ///   If true, zips the transaction document value when invoking inbound to outbound maps, since no data will be lost resulting from the zipping.
        /// </summary>
        public bool ZipDocument { get; set; }

        /// <summary>
        /// The path to the inbound map for the transformation, eg \project_name\map_name.
        /// NOTE: when the project is loaded, this value will not always be up to date as the displayed
        /// value; the other display properties will be up to date.
        /// </summary>
        private string _mapPath;
        public string MapPath
        {
            get { return _mapPath; }
            set
            {
                _mapPath = value;
                OnPropertyChanged("MapPath");
                // The display property is derived from the path, so both change notifications fire
                // together.
                OnPropertyChanged("DisplayMapPath");
            }
        }

        /// <summary>
        /// The display path to the map for the transformation
        /// </summary>
        public string DisplayMapPath
        {
            get
            {
                if (String.IsNullOrEmpty(this.MapPath))
                    return "";

                // Function call paths store two maps under one base path, \proj\proc\OutgoingMap
                // and \proj\proc\ReturnMap. The display shows only the shared part, for example
                // "proc".
                if (this.Type == MessagePathType.FunctionCall)
                {
                    int outRootDelimiter = this.MapPath.IndexOf(@"\OutgoingMap");
                    if (outRootDelimiter != -1)
                        _displayMapPath = MapPath.Substring(0, outRootDelimiter);
                    else
                        _displayMapPath = this.MapPath;

                    _displayMapPath = GetRelativeMapPath(_displayMapPath);
                }
                else
                {
                    _displayMapPath = GetRelativeMapPath(this.MapPath);
                }

                return _displayMapPath;
            }
            set
            {
                if (this.Type == MessagePathType.FunctionCall)
                {
                    // A leading backslash marks a value that is already absolute. Any other value
                    // is prefixed with the project name, so "m1" becomes \proj\m1. An empty string
                    // throws at value[0].
                    if (value[0] == '\\')
                    {
                        this.MapPath = value + @"\OutgoingMap";
                        // Setting the display path of a function call rewrites both maps at once,
                        // keeping the two suffixes paired.
                        this.ReturnMapPath = value + @"\ReturnMap";
                    }
                    else
                    {
                        this.MapPath = @"\" + Project.Name + @"\" + value + @"\OutgoingMap";
                        this.ReturnMapPath = @"\" + Project.Name + @"\" + value + @"\ReturnMap";
                    }
                }
                else
                {
                    if (value[0] == '\\')
                        this.MapPath = value;
                    else
                        this.MapPath = @"\" + Project.Name + @"\" + value;
                }
            }
        }

        private string GetRelativeMapPath(string path)
        {
            // If the project is active, the path we should display should be relative.
            if ((Project == null) || (Project.IsActive == true))
            {
                int rootDelimiter = path.LastIndexOf('\\');
                if (rootDelimiter != -1)
                {
                    return path.Substring(rootDelimiter + 1);
                }
            }
            return path;
        }

        /// <summary>
        /// References the inbound map for the transformation
        /// </summary>
        public Map Map { get; set; }

        /// <summary>
        /// The path to the destination endpoint where the message is sent, eg \project_name\endpoint_name.
        /// NOTE: when the project is loaded, this value will not always be up to date as the displayed
        /// value; the other display properties will be up to date.
        /// </summary>
        private string _destEndpointPath;
        public string DestEndpointPath
        {
            get { return _destEndpointPath; }
            set
            {
                _destEndpointPath = value;
                OnPropertyChanged("DestEndpointPath");
                OnPropertyChanged("DisplayDestEndpointPath");
            }
        }

        /// <summary>
        /// The path to the destination endpoint that the user sees in the GUI.
        /// </summary>
        public string DisplayDestEndpointPath
        {
            get
            {
                // For an active project, the last two segments are shown. For example,
                // \proj\adapter\ep shows as adapter\ep. The path needs at least two segments.
                if ((DestEndpoint != null) && (DestEndpoint.Adapter.Project.IsActive))
                {
                    var path = _destEndpointPath.Split('\\');
                    return path[path.Length - 2] + '\\' + path[path.Length - 1];
                }
                return _destEndpointPath;
            }
            set
            {
                if (value[0] == '\\')
                    this.DestEndpointPath = value;
                else
                    this.DestEndpointPath = @"\" + Project.Name + @"\" + value;
            }
        }

        /// <summary>
        /// References the destination endpoint where the data is sent
        /// </summary>
        public Endpoint DestEndpoint { get; set; }

        /// <summary>
        /// References the destination schema
        /// </summary>
        public Schema DestSchema { get; set; }

        /// <summary>
        /// The Where schema, which is used to populate the values of the WHERE clause in a SQLSelect operation.
        /// </summary>
        private Schema _whereSchema;
        public Schema WhereSchema
        {
            get { return _whereSchema; }
            set { _whereSchema = value; }
        }

        /// <summary>
        /// The Where map is used to map name value pairs in the WhereSchema to a schema used
        /// for populating the WHERE clause of a SQLSelect operation.
        /// </summary>
        private Map _whereMap;
        public Map WhereMap
        {
            get { return _whereMap; }
            set { _whereMap = value; }
        }

        /// <summary>
        ///  The path to the source endpoint for the return response, eg \project_name\endpoint_name.
        ///  NOTE: when the project is loaded, this value will not always be up to date as the displayed
        ///  value; the other display properties will be up to date.
        /// </summary>
        private string _returnEndpointPath;
        public string ReturnEndpointPath
        {
            get { return _returnEndpointPath; }
            set
            {
                _returnEndpointPath = value;
                OnPropertyChanged("ReturnEndpointPath");
                OnPropertyChanged("DisplayReturnEndpointPath");
            }
        }

        /// <summary>
        ///  The display path to the source endpoint for the return response that the user sees in the GUI.
        /// </summary>
        public string DisplayReturnEndpointPath
        {
            get
            {
                if ((ReturnEndpoint != null) && (ReturnEndpoint.Adapter.Project.IsActive))
                {
                    var path = _returnEndpointPath.Split('\\');
                    return path[path.Length - 2] + '\\' + path[path.Length - 1];
                }
                return _returnEndpointPath;
            }
            set
            {
                if (value[0] == '\\')
                    this.ReturnEndpointPath = value;
                else
                    this.ReturnEndpointPath = @"\" + Project.Name + @"\" + value;
            }
        }

        /// <summary>
        /// References the source endpoint of the return response
        /// </summary>
        public Endpoint ReturnEndpoint { get; set; }

        /// <summary>
        /// The path to the outbound map for the transformation, eg \project_name\return_map_name.
        /// NOTE: when the project is loaded, this value will not always be up to date as the displayed
        /// value; the other display properties will be up to date.
        /// </summary>
        private string _returnMapPath;
        public string ReturnMapPath
        {
            get { return _returnMapPath; }
            set
            {
                _returnMapPath = value;
                OnPropertyChanged("ReturnMapPath");
                OnPropertyChanged("DisplayReturnMapPath");
            }
        }

        /// <summary>
        /// The display path to the map for the transformation
        /// </summary>
        public string DisplayReturnMapPath
        {
            get
            {
                if (String.IsNullOrEmpty(this.ReturnMapPath))
                    return "";

                _displayReturnMapPath = GetRelativeMapPath(this.ReturnMapPath);

                return _displayReturnMapPath;
            }
            set
            {
                if (value[0] == '\\')
                    this.ReturnMapPath = value;
                else
                    this.ReturnMapPath = @"\" + Project.Name + @"\" + value;
            }
        }
        
        /// <summary>
        /// References the outbound map for the transformation
        /// </summary>
        public Map ReturnMap { get; set; }

        /// <summary>
        /// References the operation performed by the message path. Operations include inserting
        /// or selecting a database row, inserting an XML screen into a server automation
        /// slot, enqueueing to a message queue, and writing to a socket.
        /// </summary>
        private Operation _operation;
        public Operation Operation { get { return _operation; } }

        private string _displayMapPath;

        private string _displayReturnMapPath;

        /// <summary>
        ///   Gets a schema generated by the loader for the ReturnMap to know to what schema to convert the dest schema back into the src schema.
        ///   This schema is based on the dest schema.
        /// </summary>
        public Schema ReturnFromDestSchema { get; private set; }

        /// <summary>
        ///   Gets a schema generated by the loader for the ReturnMap to know what to convert the result back to in the src endpoint.
        ///   This schema is based on the src schema.
        /// </summary>
        public Schema ReturnToSrcSchema { get; private set; }

        /// <summary>
        ///   If ture, ATM won't initialize the return watch items and send the transaction return for transactions that successfully sent the message to SFQ.
        ///   Only used in headless mode.
        /// </summary>
        public bool IgnoreResponseFromSfq { get; set; }

        #endregion properties

        #region construction and initialization

        /// <summary>
        /// Constructor
        /// </summary>
        public MessagePath (Project project)
        {
            Project = project;
        }

        /// <summary>
        ///   Constructor for a unidirectional path for a non-bidirectional transformation.
        /// </summary>
        /// <param name="name">Name of the path</param>
        /// <param name="map">The map for converting the incoming body to the body to put on the destination.</param>
        /// <param name="destEndpoint">The endpoint where the message is to be sent.</param>
        /// <param name="operation">The operation to be performed at the destination.</param>
        public MessagePath (Project project, string name, string mapPath, string destEndpointPath, Operation operation)
          : base (name)
        {
            Project = project;
            _mapPath = mapPath;
            _destEndpointPath = destEndpointPath;
            _operation = operation;
        }

        /// <summary>
        ///   Constructor for a bidirectional path.
        /// </summary>
        /// <param name="name">The name of the path.</param>
        /// <param name="srcEndpoint">Source endpoint for return response conversion.</param>
        /// <param name="map">The map for converting the incoming body to the body to put on the destination.</param>
        /// <param name="destEndpoint">The endpoint where the message is to be sent.</param>
        /// <param name="operation">The operation to be performed at the destination.</param>
        /// <param name="returnMap">The map for converting the return response from the destination to a body to put on the src endpoint.</param>
        public MessagePath (Project project, string name, String srcEndpointPath, string mapPath, string destEndpointPath, Operation operation, string returnMapName)
          : this (project, name, mapPath, destEndpointPath, operation)
        {
            _returnEndpointPath = srcEndpointPath;
            IsBidirectional = true; 
            _returnMapPath = returnMapName;
        }

        /// <summary>
        ///   Constructor for deserialization.
        /// </summary>
        /// <param name="project">The project.</param>
        /// <param name="elem">The xml document element from which to create the object.</param>
        /// <param name="configObjectFactory">The configObjectFactory.</param>
        public MessagePath (Project project, XmlElement elem, IConfigObjectFactory configObjectFactory)
          : base (elem)
        {
            Project = project;

            // A missing Type attribute loads as UniDirectional. An unknown name throws from
            // Enum.Parse.
            string type = elem.GetAttribute("Type");
            if (String.IsNullOrEmpty(type))
                _type = MessagePathType.UniDirectional;
            else
                _type = (MessagePathType)Enum.Parse(typeof(MessagePathType), type);

            // The case where a path was created when the type was 'database', before we split it up into four types.
            // We still need to be able to load the old configs.
            string SQLDBOperationType = elem.GetAttribute("SQLDBOperationType");
            // Older configs that store the operation in SQLDBOperationType are mapped to the split
            // types. This happens only when Type did not already give a specific kind, and unknown
            // values leave the type as it is.
            if ((!String.IsNullOrEmpty(SQLDBOperationType)) && (_type == MessagePathType.UniDirectional))
            {
                switch (SQLDBOperationType)
                {
                    case "Insert":
                        _type = MessagePathType.SQLInsert;
                        break;
                    case "Update":
                        _type = MessagePathType.SQLUpdate;
                        break;
                    case "Select":
                        _type = MessagePathType.SQLSelect;
                        break;
                    case "StoredProcedure":
                        _type = MessagePathType.FunctionCall;
                        break;
                }
            }

            string b = elem.GetAttribute("Bidirectional");
            // Bidirectional has no default. A missing or non-boolean attribute makes Boolean.Parse
            // throw.
            IsBidirectional = Boolean.Parse(b);

            string z = elem.GetAttribute("ZipDocument");
            ZipDocument = !String.IsNullOrEmpty(z) ? Boolean.Parse(z) : false;

            _returnEndpointPath = elem.GetAttribute("SrcEndpoint");
            // A bidirectional path must name both a source endpoint and a return map. Export
            // writes those only when IsBidirectional is set, so the pair round-trips.
            if (IsBidirectional && _returnEndpointPath.Length == 0)
                throw new ConfigException("SrcEndpoint is required");
            _mapPath = elem.GetAttribute("Map");
            _destEndpointPath = elem.GetAttribute("DestEndpoint");
            if (_destEndpointPath.Length == 0)
                throw new ConfigException("DestEndpoint is required");

            // Schemas may be stored as a Schema or a TagGroup element. The TagGroup form is tried
            // only when the first yields nothing.
            XmlElement e = (XmlElement)elem.SelectSingleNode("DestSchema/Schema");
            if (e != null)
            {
                this.DestSchema = configObjectFactory.CreateSchema(e);
            }
            if (this.DestSchema == null)
            {
                e = (XmlElement)elem.SelectSingleNode("DestSchema/TagGroup");
                if (e != null)
                {
                    this.DestSchema = configObjectFactory.CreateSchema(e);
                }
            }

            e = (XmlElement)elem.SelectSingleNode("WhereSchema/Schema");
            if (e != null)
            {
                _whereSchema = configObjectFactory.CreateSchema(e);
            }

            e = (XmlElement)elem.SelectSingleNode("WhereMap/Map");
            if (e != null)
            {
                _whereMap = configObjectFactory.CreateMap(project, e);
            }

            e = (XmlElement)elem.SelectSingleNode("ReturnFromDestSchema/Schema");
            if (e != null)
            {
                this.ReturnFromDestSchema = configObjectFactory.CreateSchema(e);
            }
            if (this.ReturnFromDestSchema == null)
            {
                e = (XmlElement)elem.SelectSingleNode("ReturnFromDestSchema/TagGroup");
                if (e != null)
                {
                    this.ReturnFromDestSchema = configObjectFactory.CreateSchema(e);
                }
            }

            e = (XmlElement)elem.SelectSingleNode("ReturnToSrcSchema/Schema");
            if (e != null)
            {
                this.ReturnToSrcSchema = configObjectFactory.CreateSchema(e);
            }
            if (this.ReturnToSrcSchema == null)
            {
                e = (XmlElement)elem.SelectSingleNode("ReturnToSrcSchema/TagGroup");
                if (e != null)
                {
                    this.ReturnToSrcSchema = configObjectFactory.CreateSchema(e);
                }
            }

            _returnMapPath = elem.GetAttribute("ReturnMap");
            if (IsBidirectional && _returnMapPath.Length == 0)
                throw new ConfigException("ReturnMap is required");

            string ignoreResponseFromSFQ = elem.GetAttribute("IgnoreResponseFromSFQ");
            if (!String.IsNullOrEmpty(ignoreResponseFromSFQ))
            {
                IgnoreResponseFromSfq = Boolean.Parse(ignoreResponseFromSFQ);
            }
           
            // Operation is optional on load. A path without one can be given one later through
            // CreateOperation.
            e = (XmlElement)elem.SelectSingleNode("Operation");
            if (e != null)
                _operation = configObjectFactory.CreateOperation(e);
        }

        /// <summary>
        ///   Exports this object into an XmlElement object
        /// </summary>
        /// <param name="doc">The XmlDocument that will contain the created XmlElement object for this object and its children.</param>
        /// <returns>An XmlElement object representing this configuration object.</returns>
        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = base.Export ("MessagePath", doc);
            elem.SetAttribute ("Type", _type.ToString());
            elem.SetAttribute ("Bidirectional", IsBidirectional.ToString ());
            elem.SetAttribute ("ZipDocument", ZipDocument.ToString());
            // An empty map path is left out, and it loads back as an empty string because
            // GetAttribute returns empty for a missing attribute.
            if (!String.IsNullOrEmpty(_mapPath))
                elem.SetAttribute ("Map", _mapPath);
            elem.SetAttribute ("DestEndpoint", _destEndpointPath);

            // wheremap and whereschema go with SQLSelect messagepaths
            if (_whereMap != null)
            {
                XmlElement subElement = doc.CreateElement("WhereMap");
                subElement.AppendChild(_whereMap.Export(doc));
                elem.AppendChild(subElement);
            }

            if (_whereSchema != null)
            {
                XmlElement subElement = doc.CreateElement("WhereSchema");
                subElement.AppendChild(_whereSchema.Export(doc));
                elem.AppendChild(subElement);
            }

            if (this.DestSchema != null)
            {
                XmlElement subElement = doc.CreateElement("DestSchema");
                subElement.AppendChild(this.DestSchema.Export(doc));
                elem.AppendChild(subElement);
            }

            // The return settings and return schemas are written only for bidirectional paths. A
            // unidirectional path reloads without them.
            if (IsBidirectional)
            {
                elem.SetAttribute ("SrcEndpoint", _returnEndpointPath);
                elem.SetAttribute ("ReturnMap", _returnMapPath);
                elem.SetAttribute("IgnoreResponseFromSFQ", IgnoreResponseFromSfq.ToString());

                if (this.ReturnFromDestSchema != null)
                {
                    XmlElement subElement = doc.CreateElement("ReturnFromDestSchema");
                    subElement.AppendChild(this.ReturnFromDestSchema.Export(doc));
                    elem.AppendChild(subElement);
                }

                if (this.ReturnToSrcSchema != null)
                {
                    XmlElement subElement = doc.CreateElement("ReturnToSrcSchema");
                    subElement.AppendChild(this.ReturnToSrcSchema.Export(doc));
                    elem.AppendChild(subElement);
                }
            }

            if (_operation != null)
                elem.AppendChild (_operation.Export (doc));
            return elem;
        }

        /// <summary>
        /// Copies into an existing path. The schemas and the WHERE map are cloned so the copy can
        /// be edited alone, while the operation object is shared with the source.
        /// </summary>
        public void CopySettings(MessagePath path)
        {
            this.Name = path.Name;
            this.IsValid = path.IsValid;
            this.ReasonInvalid = path.ReasonInvalid;
            // Setting Type, MapPath and DestEndpointPath through their properties raises change
            // notifications. The return paths are set on the fields and raise none.
            this.Type = path._type;
            this.IsBidirectional = path.IsBidirectional;
            this.ZipDocument = path.ZipDocument;
            this._returnEndpointPath = path._returnEndpointPath;
            this.MapPath = path._mapPath;
            this.DestEndpointPath = path._destEndpointPath;    

            if (path.DestSchema != null)
            {
                this.DestSchema = path.DestSchema.Clone() as Schema;
                this.DestSchema.CopySettings(path.DestSchema);
            }
            else
            {
                this.DestSchema = null;
            }

            if (path._whereSchema != null)
            {
                this._whereSchema = path._whereSchema.Clone() as Schema;
                this._whereSchema.CopySettings(path._whereSchema);
            }
            else
            {
                this._whereSchema = null;
            }
     
            if (path._whereMap != null)
            {
                this._whereMap = path._whereMap.Clone() as Map;
            }
            else
            {
                this._whereMap = null;
            }

            if (path.ReturnFromDestSchema != null)
            {
                this.ReturnFromDestSchema = path.ReturnFromDestSchema.Clone() as Schema;
                this.ReturnFromDestSchema.CopySettings(path.ReturnFromDestSchema);
            }
            else
            {
                this.ReturnFromDestSchema = null;
            }

            if (path.ReturnToSrcSchema != null)
            {
                this.ReturnToSrcSchema = path.ReturnToSrcSchema.Clone() as Schema;
                this.ReturnToSrcSchema.CopySettings(path.ReturnToSrcSchema);
            }
            else
            {
                this.ReturnToSrcSchema = null;
            }

            this._returnMapPath = path._returnMapPath;

            this.IgnoreResponseFromSfq = path.IgnoreResponseFromSfq;

            this._operation = path._operation;
        }

        /// <summary>
        /// Applies only to inserts into database schemas. It throws on the first required column
        /// that no map entry targets by destination name.
        /// </summary>
        public void ValidateDbRequiredColumns(UIConfig config, string projectName)
        {
            if (this.Type != MessagePathType.SQLInsert)
                return;
            if (this.Map.DestSchemaType == SchemaType.Database)
            {
                UISchema uischema = config.ResolveUISchema(this.Map.DestSchemaPath, this.Map.DestSchemaType);
                if (uischema != null && uischema.Children != null)
                {
                    foreach (UISchema child in uischema.Children)
                    {
                        UIColumnSchema columnSchema = child as UIColumnSchema;
                        if (columnSchema != null && columnSchema.Required == "Yes")
                        {
                            bool isFound = false;
                            for (int mi = 0; !isFound && mi < this.Map.Entries.Count; mi++)
                            {
                                if (this.Map.Entries[mi].DestName == columnSchema.Name)
                                    isFound = true;
                            }
                            if (!isFound)
                                throw new ValidationException("Required database column '" + columnSchema.Name + "' is not mapped.\n" +
                                                              "You must map all required database columns.");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Every database type, including function calls, uses the database transaction licence.
        /// Only UniDirectional checks against the destination endpoint, and the other types need no
        /// licence check here.
        /// </summary>
        public void ValidateTriggerToEndpointTransactionLicense(LicenseActivation licenseActivation, Trigger trigger)
        {
            switch (Type)
            {
                //Server database and server message path requires regular database transaction license
                case MessagePathType.SQLDatabase:
                    {
                        licenseActivation.ValidateTriggerToDatabaseTransactionLicense(trigger);
                        break;
                    }
                case MessagePathType.SQLInsert:
                case MessagePathType.SQLSelect:
                case MessagePathType.FunctionCall:
                    {
                        licenseActivation.ValidateTriggerToDatabaseTransactionLicense(trigger);
                        break;
                    }
                case MessagePathType.UniDirectional:
                    {
                        licenseActivation.ValidateTriggerToEndpointTransactionLicense(trigger, DestEndpoint);
                        break;
                    }
                case MessagePathType.SQLUpdate:
                case MessagePathType.BiDirectional:
                    break;
                default:
                    break;
            }

        }

        /// <summary>
        /// Converts the UI workflow CreateOutputSchema to perform resolution of the map and schemas to validate configuration
        /// </summary>
        public virtual void ResolveReferences(Config config)
        {
            // Validity is reset before each resolve. Later steps set it to false, and when several
            // steps fail, the last reason assigned wins.
            this.IsValid = true;
            this.ReasonInvalid = null;

            // Resolve the DestEndpoint, Map, and ReturnEndpoint
            ResolveEndpointAndMapReferences(config);

            //Resolve the WhereMap.
            if (_whereMap != null)
                ResolveWhereMap(config);

            // Schema and map checks run only when endpoint and map resolution succeeded, because
            // they depend on the resolved objects.
            if (this.IsValid)
            {
                // This will resolve any TagGroup references and check for schema valid during the resolve.
                if (DestSchema != null)
                    DestSchema.ResolveReferences(config);
                if ((this.Map != null) && !this.Map.IsValid)
                {
                    this.ReasonInvalid = "Map  is invalid. " + this.Map.ReasonInvalid;
                    this.IsValid = false;
                }
                else if (this.IsBidirectional)
                {
                    // This will resolve any TagGroup references and check for schema valid during the resolve.
                    if (ReturnFromDestSchema != null)
                        ReturnFromDestSchema.ResolveReferences(config);
                    // This will resolve any TagGroup references and check for schema valid during the resolve.
                    if (this.ReturnToSrcSchema != null)
                        this.ReturnToSrcSchema.ResolveReferences(config);
                    if ((this.ReturnMap != null) && !this.ReturnMap.IsValid)
                    {
                        this.ReasonInvalid = "Return map is invalid. " + this.ReturnMap.ReasonInvalid;
                        this.IsValid = false;
                    }
                }
            }

            // The roll-up runs only while still valid, so it never replaces a resolve error with a
            // dependent object's reason.
            if (this.IsValid)
            {
                RollUpInvalidAlerts(config);
            }
        }

        /// <summary>
        /// Takes the first invalid dependency in this order: map, triggers, destination endpoint,
        /// destination schema, then return items or the WHERE map. GetAlertType must keep the same
        /// order so the alert matches the reason.
        /// </summary>
        private void RollUpInvalidAlerts(Config config)
        {
            if ((this.Map != null) && !this.Map.IsValid)
            {
                this.IsValid = false;
                this.ReasonInvalid = this.Map.ReasonInvalid;
            }
            else if (config.GetMessagePathTriggers(new UIConfigObjectFactory(), this.Project.Name, this.Path, this).Any(kv => kv.Value.IsValid == false))
            {
                this.IsValid = false;
                this.ReasonInvalid = config.GetMessagePathTriggers(new UIConfigObjectFactory(), this.Project.Name, this.Path, this).FirstOrDefault(kv => kv.Value.IsValid == false).Value.ReasonInvalid;
            }
            else if ((this.DestEndpoint != null) && !this.DestEndpoint.IsValid)
            {
                this.IsValid = false;
                this.ReasonInvalid = this.DestEndpoint.ReasonInvalid;
            }
            else if ((this.DestSchema != null) && !this.DestSchema.IsValid)
            {
                this.IsValid = false;
                this.ReasonInvalid = this.DestSchema.ReasonInvalid;
            }
            else if (this.IsBidirectional)
            {
                if ((this.ReturnEndpoint != null) && !this.ReturnEndpoint.IsValid)
                {
                    this.IsValid = false;
                    this.ReasonInvalid = this.ReturnEndpoint.ReasonInvalid;
                }
                else if ((this.ReturnMap == null) && !this.ReturnMap.IsValid)
                {
                    this.IsValid = false;
                    this.ReasonInvalid = this.ReturnMap.ReasonInvalid;
                }
                else if ((this.ReturnToSrcSchema != null) && !this.ReturnToSrcSchema.IsValid)
                {
                    this.IsValid = false;
                    this.ReasonInvalid = this.ReturnToSrcSchema.ReasonInvalid;
                }
                else if ((this._whereMap != null) && !this._whereMap.IsValid)
                {
                    this.IsValid = false;
                    this.ReasonInvalid = this._whereMap.ReasonInvalid;
                }
            }
            else if ((this._whereMap != null) && !this._whereMap.IsValid)
            {
                this.IsValid = false;
                this.ReasonInvalid = this._whereMap.ReasonInvalid;
            }
        }

        /// <summary>
        /// Reports which dependency made the path invalid, checked in the same order as
        /// RollUpInvalidAlerts. If nothing is found, it returns Transaction.
        /// </summary>
        public MessagePath.TransactionAlertType GetAlertType(Config config)
        {
            if ((this.Map != null) && !this.Map.IsValid)
            {
                return MessagePath.TransactionAlertType.Map;
            }
            else if (config.GetMessagePathTriggers(new UIConfigObjectFactory(), this.Project.Name, this.Path, this).Any(kv => kv.Value.IsValid == false))
            {
                return MessagePath.TransactionAlertType.Trigger;
            }
            else if ((this.DestEndpoint != null) && !this.DestEndpoint.IsValid)
            {
                return MessagePath.TransactionAlertType.DestinationEndpoint;
            }
            else if ((this.DestSchema != null) && !this.DestSchema.IsValid)
            {
                return MessagePath.TransactionAlertType.DestinationSchema;
            }
            else if (this.IsBidirectional)
            {
                if ((this.ReturnEndpoint != null) && !this.ReturnEndpoint.IsValid)
                {
                    return MessagePath.TransactionAlertType.ReturnEndpoint;
                }
                else if ((this.ReturnMap != null) && !this.ReturnMap.IsValid)
                {
                    return MessagePath.TransactionAlertType.ReturnMap;
                }
                else if ((this.ReturnToSrcSchema != null) && !this.ReturnToSrcSchema.IsValid)
                {
                    return MessagePath.TransactionAlertType.ReturnToSrcSchema;
                }
                else if ((this._whereMap != null) && !this._whereMap.IsValid)
                {
                    return MessagePath.TransactionAlertType.WhereMap;
                }
            }
            else if ((this._whereMap != null) && !this._whereMap.IsValid)
            {
                return MessagePath.TransactionAlertType.WhereMap;
            }

            return MessagePath.TransactionAlertType.Transaction;
        }

        private void ResolveWhereMap(Config config)
        {
            foreach (MapElement me in _whereMap.MapElements)
            {
                string reasonInvalid;
                // Only constant-schema input elements refer to other objects and need resolving.
                // Any failure marks the path invalid.
                if (me.ValueType == ItemValueType.SchemaEntry && me.Input)
                    if (!me.ResolveReferences(config, _whereMap.SrcSchemaType, _whereMap.SrcSchemaPath, out reasonInvalid))
                    {
                        this.IsValid = false;
                        this.ReasonInvalid = reasonInvalid;
                    }
            }

            foreach (MapEntry mapEntry in this.WhereMap.Entries)
            {
                string reasonInvalid;
                // Reasons from individual WHERE entries are not carried into the path's validity.
                mapEntry.ResolveReferences(config, this.WhereMap.SrcSchemaType, SchemaType.ASCII, this.WhereMap.SrcSchemaPath, out reasonInvalid);
            }

            string srcSchemaPath;
            // The columns are checked against the table the data comes from. For bidirectional
            // paths that is the return map's source, and otherwise the map's destination. A
            // missing map ends the check quietly.
            if (this.IsBidirectional)
            {
                if (this.ReturnMap == null)
                    return;

                srcSchemaPath = this.ReturnMap.SrcSchemaPath;
            }
            else 
            {
                if (this.Map == null)
                    return;

                srcSchemaPath = this.Map.DestSchemaPath;
            }

            UISchema srcSchema;
            // Document stores have no tables or views, so the schema is resolved directly.
            if ((this.DestEndpoint != null) && this.DestEndpoint.IsNoSQLDB)
            {
                // Don't resolve Table nor View merely because not needed for NoSQLDB
                srcSchema = config.ResolveUISchema(srcSchemaPath);
            }
            else
            {
                srcSchema = config.ResolveUITablesAndViews(srcSchemaPath);
            }
            if (srcSchema == null)
            {
                this.IsValid = false;
                this.ReasonInvalid = "Couldn't resolve schema " + srcSchemaPath;
                return;
            }

            if (this.DestEndpoint != null)
            {
                var entries = ConvertWhereSchemaToWhereEntries();
                foreach (var e in entries)
                {
                    // Every WHERE and ORDER BY column must exist in that schema. An unknown column
                    // marks the path invalid but does not stop the loop.
                    if (srcSchema.ParseChild(e.Column) == null)
                    {
                        this.IsValid = false;
                        this.ReasonInvalid = "Couldn't resolve column " + e.Column + " in WHERE clause";
                    }
                }

                if (this._operation != null && !String.IsNullOrEmpty(this._operation.OrderBy))
                {
                    var orderByEntries = ConvertOrderByClauseToOrderByEntries();
                    foreach (var e in orderByEntries)
                    {
                        if (srcSchema.ParseChild(e.Column) == null)
                        {
                            this.IsValid = false;
                            this.ReasonInvalid = "Couldn't resolve column " + e.Column + " in ORDER BY clause";
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This function resolves string references between the Endpoints and Map.
        /// </summary>
        /// <param name="config"></param>
        public void ResolveEndpointAndMapReferences(Config config)
        {
            // The endpoint and map references are resolved from their stored paths each time,
            // replacing earlier references. Empty map paths clear Map instead of failing.
            this.DestEndpoint = config.ResolveEndpoint(_destEndpointPath);
            if (this.DestEndpoint == null)
            {
                this.IsValid = false;
                this.ReasonInvalid = "Couldn't find endpoint " + _destEndpointPath;
            }
            if (!String.IsNullOrEmpty(_mapPath))
            {
                this.Map = config.ResolveMap(_mapPath);

                if (this.Map == null)
                {
                    this.IsValid = false;
                    this.ReasonInvalid = "Couldn't find map " + _mapPath;
                }
            }
            else
            {
                this.Map = null;
            }

            if (this.IsBidirectional)
            {
                this.ReturnEndpoint = config.ResolveEndpoint(_returnEndpointPath);
                if (this.ReturnEndpoint == null)
                {
                    this.IsValid = false;
                    this.ReasonInvalid = "Couldn't find return endpoint " + _returnEndpointPath;
                }
                this.ReturnMap = config.ResolveMap(_returnMapPath);
                if (this.ReturnMap == null)
                {
                    this.IsValid = false;
                    this.ReasonInvalid = "Couldn't find return map " + _returnMapPath;
                }
            }
            else
            {
                // A unidirectional path drops all return references and generated return schemas,
                // so stale ones are neither validated nor exported.
                this.ReturnMap = null;
                this.ReturnEndpoint = null;
                this.ReturnFromDestSchema = null;
                this.ReturnToSrcSchema = null;              
            }
        }

        /// <summary>
        /// Generates the ReturnFromDestSchema and ReturnToSrcSchema

        /// Generate a schema where every map entry in returnMap is used.  Set the tag data type to the map entry dest type.  Array dims are checked for match to map entry source type.
        /// </summary>
        /// <param name="maxRows">Max Rows: For SQL Select they are the number of rows to return.  We need to know this to know how many rows should be returned.</param>
        /// <param name="config">config object</param>
        private void GenerateReturnSchemas(int maxRows, UIConfig config, UISchema inSchema, UISchema outSchema)
        {
            // A maxRows of -1 means "keep the current setting". It has to be read from the
            // existing ReturnFromDestSchema here, because the next call replaces that schema and
            // the old MaxRows would be lost.
            if (this.ReturnFromDestSchema is DBSchema)
            {
                if (maxRows == -1)
                    maxRows = (this.ReturnFromDestSchema as DBSchema).MaxRows;
            }
            else if (this.DestEndpoint != null && this.DestEndpoint.IsNoSQLDB && this.ReturnFromDestSchema is JSONSchema)
            {
                if (maxRows == -1)
                    maxRows = (this.ReturnFromDestSchema as JSONSchema).MaxRows;
            }
            // The return schema is rebuilt from the return map's source side (bDestSchema false),
            // so database and JSON columns become arrays of maxRows entries. For example, maxRows
            // 25 gives each selected column ArrayDims { 25 }.
            this.ReturnFromDestSchema = CreateSchemaFromMap("ReturnFromDestSchema", this.ReturnMap, inSchema, false, config, maxRows);
            // MaxRows is written back onto the new schema so that a later call with -1 picks it up
            // again.
            if (this.ReturnFromDestSchema is DBSchema)
                (this.ReturnFromDestSchema as DBSchema).MaxRows = maxRows;
            else if (this.DestEndpoint != null && this.DestEndpoint.IsNoSQLDB && this.ReturnFromDestSchema is JSONSchema)
                (this.ReturnFromDestSchema as JSONSchema).MaxRows = maxRows;

            // The schema for the source endpoint is built from the return map's destination names.
            // Those keep their own declared array dimensions.
            this.ReturnToSrcSchema = CreateSchemaFromMap("ReturnToSrcSchema", this.ReturnMap, outSchema, true, config, maxRows);
        }


        /// <summary>
        /// Create a runtime schema from a UI schema
        /// </summary>
        /// <param name="schemaName"></param>
        /// <param name="map"></param>
        /// <param name="uiSchema"></param>
        /// <param name="bDestSchema"></param>
        /// <param name="config"></param>
        /// <param name="maxRows"></param>
        /// <returns></returns>
        private Schema CreateSchemaFromMap(string schemaName, Map map, UISchema uiSchema, bool bDestSchema, UIConfig config, int maxRows)
        {
            // An unresolved UI schema gives a null result rather than an exception. Callers such
            // as UniDirectional and FunctionCall then store null.
            if (uiSchema == null)
                return null;

            // Setup the schema to accept children.
            uiSchema.StartBuildingSchema();

            // Add children to the dest schema based on map entries.
            foreach (MapEntry me in map.Entries)
            {
                UISchema child;
                if (bDestSchema)
                {
                    // Names starting with "F#" are not elements of the schema being built, so they
                    // are skipped on both sides.
                    if (me.DestName.StartsWith("F#"))
                        continue;
                    child = uiSchema.ParseChild(me.DestName);

                }
                else
                {
                    if (me.SrcName == null || me.SrcName.StartsWith("F#"))
                        continue;
                    child = uiSchema.ParseChild(me.SrcName);
                }

                if (child != null)
                {
                    // Each case below that changes a child clones the child, its Data and its
                    // Data.Type first. This stops edits such as FromTagEntry or ArrayDims from
                    // leaking into the shared UI schema that other paths resolve.
                    switch (uiSchema.SchemaType)
                    {
                        // Automation need to know if we added an element individually in the tag group.        
                        case SchemaType.Automation:
                        {
                            // Need to clone it so we don't overwrite the tag and set it's FromTagEntry to true.
                            UISchema tagGroupElement = child.Clone() as UISchema;
                            tagGroupElement.Data = child.Data.Clone() as SchemaEntry;
                            tagGroupElement.Data.Type = tagGroupElement.Data.Type.Clone() as DataType;
                            child = tagGroupElement;

                            (child.Data as MbrTag).FromTagEntry = true;
                            break;
                        }

                        //In a DBSchema, we need to set the array dims appropriately for destination columns
                        case SchemaType.Database:
                        {
                            // Macro names on the source side of a database map have no column
                            // behind them, so they are skipped.
                            if (!bDestSchema && UITableSchema.IsNameMacro(me.SrcName))
                                continue;

                            if (!bDestSchema)
                            {
                                // Every selected column becomes a one-dimensional array sized to
                                // maxRows, which holds one value per returned row.
                                int[] arrayDims = new int[] { maxRows };
                                UISchema tagGroupElement = child.Clone() as UISchema;
                                tagGroupElement.Data = child.Data.Clone() as SchemaEntry;
                                tagGroupElement.Data.Type = tagGroupElement.Data.Type.Clone() as DataType;
                                tagGroupElement.Data.Type.ArrayDims = arrayDims;
                                child = tagGroupElement;
                            }
                            break;
                        }

                        // JSON need to know if we're adding an element individually, not a member of an array.
                        case SchemaType.JSON:
                        {
                            if (!bDestSchema && UIJSONSchema.IsNameMacro(me.SrcName))
                                continue;

                            // When maxRows is 0 (insert, function call and the other callers that
                            // pass 0), JSON children keep their own shape. Only select results are
                            // turned into arrays.
                            if (maxRows != 0 && !bDestSchema)
                            {
                                // A JSON element that is already an array cannot be made into a
                                // per-row array, so it is rejected.
                                if (child.Data.Type.ArrayDims != null)
                                    throw new SchemaValidationException("Array cannot be mapped in SELECT message path: " + this.Name);

                                int[] arrayDims = new int[] { maxRows };
                                UISchema tagGroupElement = child.Clone() as UISchema;
                                tagGroupElement.Data = child.Data.Clone() as SchemaEntry;
                                tagGroupElement.Data.Type = tagGroupElement.Data.Type.Clone() as DataType;
                                tagGroupElement.Data.Type.ArrayDims = arrayDims;
                                child = tagGroupElement;
                            }
                        }
                        break;
                    }

                     if (child == null || child.Data == null)
                        throw new InvalidOperationException(@"In Trigger.cs:577:ResolveMapTags(UISchema, UIConfig, Map); Attempting to map a tag that is not initialized correctly!");


                    // Each element is added only once, even when several map entries refer to the
                    // same element.
                    if (!uiSchema.IsInRuntimeSchema(child.Data.Name))
                    {
                        // Add the clone of the element in the schema group. This way, the FromTagGroup will be set by us.
                        uiSchema.AddEntryToSchema(child);
                    }
                }
            }


            // Build the Schema
            Schema schema = uiSchema.FinishBuildingSchema();
            switch (uiSchema.SchemaType)
            {
                case SchemaType.Automation:
                {
                    TagGroup tagGroupSchema = schema as TagGroup;
                    tagGroupSchema.FromSchemaElement = true;
                    break;
                }
                case SchemaType.Database:
                {
                    (schema as DBSchema).Table = uiSchema.Name;
                    break;
                }
                case SchemaType.XML:
                {
                    UIRootXMLSchema uiRoot = uiSchema as UIRootXMLSchema;
                    if (uiRoot != null)
                    {
                        // Set the empty doc (the partial doc that keeps track of mapping open/close tags) for later reference.
                        (schema as XMLSchema).EmptyDoc = uiRoot.CreateEmptyXMLDoc(schema);
                    }
                    else
                    {
                        // A non-root XML node builds the empty document from its root, so the
                        // document covers the whole tree and not just this node.
                        UIXMLSchema uiXML = (uiSchema as UIXMLSchema);
                        if (uiXML != null)
                        {
                            UIRootXMLSchema uiRoot2 = uiXML.Root;

                            // Set the empty doc (the partial doc that keeps track of mapping open/close tags) for later reference.
                            (schema as XMLSchema).EmptyDoc = uiRoot2.CreateEmptyXMLDoc(schema);
                        }
                    }
                    break;
                }
                case SchemaType.JSON:
                {
                    UIRootJSONSchema uiRoot = uiSchema as UIRootJSONSchema;
                    if (uiRoot != null)
                    {
                        // Set the empty doc (the partial doc that keeps track of mapping open/close tags) for later reference.
                        (schema as JSONSchema).EmptyDoc = uiRoot.CreateEmptyJsonDoc(schema);
                    }
                    else
                    {
                        // A non-root JSON node also builds the empty document from its root.
                        UIJSONSchema uiJSON = (uiSchema as UIJSONSchema);
                        if (uiJSON != null)
                        {
                            UIRootJSONSchema uiRoot2 = uiJSON.Root;

                            // Set the empty doc (the partial doc that keeps track of mapping open/close tags) for later reference.
                            (schema as JSONSchema).EmptyDoc = uiRoot2.CreateEmptyJsonDoc(schema);
                        }
                    }
                    break;
                }
            }

            return schema;
        }

        /// <summary>
        /// Generates the DestSchema/OutputSchema.
        /// NOTE: this is basically a refactoring of the UI code in the MessagePathContext.CreateSchemaFromMap and the MessagePathContext.ConvertWhereMapToWhereSchema functions. This function uses the UI functions that have not yet been fixed up to separate maps/schemas between the definition and deployment areas
        /// </summary>
        public void CreateOutputSchema(int maxRows, UIConfig config, bool validateMaxRows)
        {
            // Validate MaxRows
            if (validateMaxRows)
                ValidateMaxRows(maxRows);

            switch (_type)
            {

                // There is a dependency between everything in this region. Changes to one will need to be reflected in the others.
                #region If you change the function CreateSchemaFromMap, modify the other functions in this region to keep them consistent!
                #region Don't forget to modify the functions in the EditModel as well!
                #region ALSO you have to change/update the UI functions in EditAutomation!!!
                #region AND there are more functions that are part of this too!! Including ConvertWhereMapToWhereSchema, ConvertWhereSchemaToWhereMap, CreateOrderByMapFromSchema, CreateOrderBySchemaFromMap, and Operation.ConvertASCIIToSQLOrderBy


                case MessagePathType.SQLInsert:
                {
                    // Insert and update paths expect Map to be resolved already, which happens in
                    // ResolveEndpointAndMapReferences. Select paths need ReturnMap instead.
                    UISchema necessarySchema = config.ResolveUISchema(this.Map.DestSchemaPath, this.Map.DestSchemaType);
                    if(necessarySchema == null)
                    {
                        if (String.IsNullOrEmpty(Map.DestSchemaName))
                        {
                            throw new SchemaValidationException("There is no destination schema.");
                        }
                        else
                        {
                            throw new SchemaValidationException("Schema '" + Map.DestSchemaPath + "' no longer exists.");
                        }
                    }

                    // NoSQL destinations take the schema straight from the map. Relational ones
                    // need a table schema so the adapter can generate the insert template.
                    if (this.DestEndpoint.IsNoSQLDB)
                    {
                        // Just create the schema.
                        this.DestSchema = CreateSchemaFromMap("DestSchema", this.Map, necessarySchema, true, config, 0);
                    }
                    else
                    {
                        if (!(necessarySchema is UITableSchema))
                            throw new SchemaValidationException("Map output schema for SQL Insert message path '" + Path + "' must be a database table schema .");

                        this.DestSchema = ((DbAdapter)DestEndpoint.Adapter).GenerateInsertSchema (Map, necessarySchema);
                    }
                    break;
                }
                case MessagePathType.SQLUpdate:
                {
                    UISchema necessarySchema = config.ResolveUISchema(this.Map.DestSchemaPath, this.Map.DestSchemaType);
                    if(necessarySchema == null)
                    {
                        if (String.IsNullOrEmpty(Map.DestSchemaName))
                        {
                            throw new SchemaValidationException("There is no destination schema.");
                        }
                        else
                        {
                            throw new SchemaValidationException("Schema '" + Map.DestSchemaPath + "' no longer exists.");
                        }
                    }
                    if (!(necessarySchema is UITableSchema))
                        throw new SchemaValidationException("Map output schema for SQL Update message path '" + Path + "' must be a database table schema .");

                    this.DestSchema = ((DbAdapter)DestEndpoint.Adapter).GenerateUpdateSchema (Map, necessarySchema);
                    break;
                }
                case MessagePathType.SQLSelect:
                {
                    // For a select path, the return map's source is the database or JSON side. It
                    // supplies both the request template and the row schema.
                    UISchema inSchema = config.ResolveUISchema(this.ReturnMap.SrcSchemaPath, this.ReturnMap.SrcSchemaType);
                    if(inSchema == null)
                    {
                        if (String.IsNullOrEmpty(ReturnMap.SrcSchemaPath))
                        {
                            throw new SchemaValidationException("There is no source schema.");
                        }
                        else
                        {
                            throw new SchemaValidationException("Schema '" + ReturnMap.SrcSchemaPath + "' no longer exists.");
                        }
                    }

                    if (!(inSchema is UITableSchema) && !(inSchema is UIJSONSchema))
                        throw new SchemaValidationException("Map input schema for SQL Select message path '" + Path + "' must be a JSON or database table schema .");

                    UISchema outSchema = config.ResolveUISchema(this.ReturnMap.DestSchemaPath, this.ReturnMap.DestSchemaType);
                    if(outSchema == null)
                    {
                        if (String.IsNullOrEmpty(ReturnMap.DestSchemaName))
                        {
                            throw new SchemaValidationException("There is no destination schema.");
                        }
                        else
                        {
                            throw new SchemaValidationException("Schema '" + ReturnMap.DestSchemaPath + "' no longer exists.");
                        }
                    }

                    //Create SQL request template only for database endpoints
                    if (!this.DestEndpoint.IsNoSQLDB)
                    {
                        this.DestSchema = this.DestEndpoint.Adapter.GenerateSelectSQL(this.ReturnMap, inSchema);
                    }
                    // This step needs both schemas resolved above: the table or JSON schema as
                    // input and the map's destination as output.
                    GenerateReturnSchemas(maxRows, config, inSchema, outSchema);
                    break;
                }
                case MessagePathType.FunctionCall:
                {
                    // Function call paths resolve a prototype, not a schema, for both the call
                    // arguments and the returned values.
                    UISchema inSchema = config.ResolveUIPrototype(this.Map.DestSchemaPath);
                    this.DestSchema = CreateSchemaFromMap("DestSchema", this.Map, inSchema, true, config, 0);

					UISchema outSchema = config.ResolveUIPrototype(this.ReturnMap.SrcSchemaPath);
                    this.ReturnFromDestSchema = CreateSchemaFromMap("DestSchema", this.ReturnMap, outSchema, false, config, 0);

                    UISchema inSchema2 = config.ResolveUISchema(this.ReturnMap.DestSchemaPath, this.ReturnMap.DestSchemaType);
                    this.ReturnToSrcSchema = CreateSchemaFromMap("DestSchema", this.ReturnMap, inSchema2, true, config, 0);
                    break;
                }
                case MessagePathType.UniDirectional:
                {
                    UISchema inSchema = config.ResolveUISchema(this.Map.DestSchemaPath, this.Map.DestSchemaType);
                    this.DestSchema = CreateSchemaFromMap("DestSchema", this.Map, inSchema, true, config, 0);
                    break;
                }
                case MessagePathType.BiDirectional:
                {
                    UISchema inSchema = config.ResolveUISchema(this.Map.DestSchemaPath, this.Map.DestSchemaType);
                    this.DestSchema = CreateSchemaFromMap("DestSchema", this.Map, inSchema, true, config, 0);
                    {
                        UISchema outSchema = config.ResolveUISchema(this.ReturnMap.SrcSchemaPath);
                        this.ReturnFromDestSchema = CreateSchemaFromMap("DestSchema", this.ReturnMap, outSchema, false, config, 0);
                    }
                    {
                        UISchema inSchema2 = config.ResolveUISchema(this.ReturnMap.DestSchemaPath, this.ReturnMap.DestSchemaType);
                        this.ReturnToSrcSchema = CreateSchemaFromMap("DestSchema", this.ReturnMap, inSchema2, true, config, 0);
                    }
                    break;
                }
                case MessagePathType.GetData:
                {
                    {
                        UISchema outSchema = config.ResolveUISchema(this.ReturnMap.SrcSchemaPath);
                        this.ReturnFromDestSchema = CreateSchemaFromMap("DestSchema", this.ReturnMap, outSchema, false, config, 0);
                    }
                    {
                        UISchema inSchema2 = config.ResolveUISchema(this.ReturnMap.DestSchemaPath, this.ReturnMap.DestSchemaType);
                        this.ReturnToSrcSchema = CreateSchemaFromMap("DestSchema", this.ReturnMap, inSchema2, true, config, 0);
                    }
                    break;
                }
                #endregion
                #endregion
                #endregion
                #endregion
            }
        }


        /// <summary>
        /// Validates that the user specified max rows for the message path is not larger than the array dim for variables in the inbound map array of the outbound map.
        /// If the user did not allow large enough size in the array, we throw exception.  This applies to Insert and Update message paths.
        /// 
        /// </summary>
        /// <param name="maxRows"></param>
        private void ValidateMaxRows(int maxRows)
        {
            // Find the destination schema in the map that is the return map.
            // Use it's arrayDims with the SchemaType in the returnFromDestSchema. (Which is the source schema of the returnMap)
            if (ReturnMap != null)
            {
                foreach (MapEntry map_entry in ReturnMap.Entries)
                {
                    // Make sure we're not looking at a macro name from the "invoke()" section of the GUI, which is not a part of the destSchema.
                    if (!String.IsNullOrEmpty(map_entry.SrcName) && !map_entry.SrcName.StartsWith("F#") && 
                        !UITableSchema.IsNameMacro(map_entry.SrcName))
                    {
                        if (map_entry.DestType.ArrayDims != null)
                        {
                            // Only the first array dimension is compared. For example, Max Rows 50
                            // against a mapped array of size 20 throws, while Max Rows 20 passes.
                            if (maxRows > map_entry.DestType.ArrayDims[0])
                            {
                                throw new SchemaValidationException("In the message path '" + this.Path + "', Max Rows is greater than the size of the array " + map_entry.DestName + " in the inbound map (size " + map_entry.DestType.ArrayDims[0].ToString() + ")!");
                            }
                        }
                    }
                }
            }
        }


        public void GetDbSchemaInfo (out string dbSchemaPath, out SchemaType dbSchemaType)
        {
            dbSchemaPath = null;
            dbSchemaType = SchemaType.None;
            if (Type == MessagePathType.SQLSelect)
            {
                if (ReturnMap == null)
                    return;
                dbSchemaPath = ReturnMap.SrcSchemaPath;
                dbSchemaType = ReturnMap.SrcSchemaType;
            }
            else if (Type == MessagePathType.SQLInsert || Type == MessagePathType.SQLUpdate)
            {
                if (Map == null)
                    return;
                dbSchemaPath = Map.DestSchemaPath;
                dbSchemaType = Map.DestSchemaType;
            }
        }

        public void CreateOperation ()
        {
            // The ORDER BY text is kept across re-creation, so changing only the endpoint or type
            // does not drop it for relational select operations.
            string orderBy = "";
            if (_operation != null)
                orderBy = _operation.OrderBy;
            // The operation is cleared first. A type or endpoint with no match below therefore
            // leaves Operation null, not stale.
            _operation = null;
            switch (_type)
            {
                case MessagePathType.SQLInsert:
                {
                    // The "is" checks also match derived types, so the order of the chain decides
                    // which operation name wins whenever endpoint types derive from one another.
                    if (DestEndpoint is MsSqlEndpoint)
                        _operation = new Operation(Name, "MsSqlInsertOperation");
                    else if (DestEndpoint is OracleEndpoint)
                        _operation = new Operation(Name, "OracleInsertOperation");
                    else if (DestEndpoint is MySqlEndpoint)
                        _operation = new Operation(Name, "MySqlInsertOperation");
                    else if (DestEndpoint is PostgreSqlEndpoint)
                        _operation = new Operation(Name, "PostgreSqlInsertOperation");
                    else if (DestEndpoint is iDB2Endpoint)
                        _operation = new Operation(Name, "iDB2InsertOperation");
                    else if (DestEndpoint is zDB2Endpoint)
                        _operation = new Operation(Name, "zDB2InsertOperation");
                    else if (DestEndpoint is DB2Endpoint)
                        _operation = new Operation(Name, "DB2InsertOperation");
                    else if (DestEndpoint is AccessEndpoint)
                        _operation = new Operation(Name, "AccessInsertOperation");
                    else if (DestEndpoint is CouchDBEndpoint)
                        _operation = new Operation(Name, "CouchDBInsertOperation");
                    else if (DestEndpoint is MongoDBEndpoint)
                        _operation = new Operation(Name, "MongoDBInsertOperation");
                    break;
                }
                case MessagePathType.SQLUpdate:
                {
                    if (DestEndpoint is MsSqlEndpoint)
                        _operation = new Operation(Name, "MsSqlUpdateOperation");
                    else if (DestEndpoint is OracleEndpoint)
                        _operation = new Operation(Name, "OracleUpdateOperation");
                    else if (DestEndpoint is MySqlEndpoint)
                        _operation = new Operation(Name, "MySqlUpdateOperation");
                    else if (DestEndpoint is PostgreSqlEndpoint)
                        _operation = new Operation(Name, "PostgreSqlUpdateOperation");
                    else if (DestEndpoint is iDB2Endpoint)
                        _operation = new Operation(Name, "iDB2UpdateOperation");
                    else if (DestEndpoint is zDB2Endpoint)
                        _operation = new Operation(Name, "zDB2UpdateOperation");
                    else if (DestEndpoint is DB2Endpoint)
                        _operation = new Operation(Name, "DB2UpdateOperation");
                    else if (DestEndpoint is AccessEndpoint)
                        _operation = new Operation(Name, "AccessUpdateOperation");
                    break;
                }
                case MessagePathType.SQLSelect:
                {
                    if (DestEndpoint is MsSqlEndpoint)
                    {
                        _operation = new Operation(Name, "MsSqlSelectOperation");
                        _operation.OrderBy = orderBy;
                    }
                    else if (DestEndpoint is OracleEndpoint)
                    {
                        _operation = new Operation(Name, "OracleSelectOperation");
                        _operation.OrderBy = orderBy;
                    }
                    else if (DestEndpoint is MySqlEndpoint)
                    {
                        _operation = new Operation(Name, "MySqlSelectOperation");
                        _operation.OrderBy = orderBy;
                    }
                    else if (DestEndpoint is PostgreSqlEndpoint)
                    {
                        _operation = new Operation(Name, "PostgreSqlSelectOperation");
                        _operation.OrderBy = orderBy;
                    }
                    else if (DestEndpoint is iDB2Endpoint)
                    {
                        _operation = new Operation(Name, "iDB2SelectOperation");
                        _operation.OrderBy = orderBy;
                    }
                    else if (DestEndpoint is zDB2Endpoint)
                    {
                        _operation = new Operation(Name, "zDB2SelectOperation");
                        _operation.OrderBy = orderBy;
                    }
                    else if (DestEndpoint is DB2Endpoint)
                    {
                        _operation = new Operation(Name, "DB2SelectOperation");
                        _operation.OrderBy = orderBy;
                    }
                    else if (DestEndpoint is AccessEndpoint)
                    {
                        _operation = new Operation(Name, "AccessSelectOperation");
                        _operation.OrderBy = orderBy;
                    }
                    else if (DestEndpoint is CouchDBEndpoint)
                    {
                        // Document stores receive no ORDER BY, so their select operations are
                        // created without it.
                        _operation = new Operation(Name, "CouchDBSelectOperation");
                    }
                    else if (DestEndpoint is MongoDBEndpoint)
                    {
                        _operation = new Operation(Name, "MongoDBSelectOperation");
                    }
                    break;
                }
                case MessagePathType.FunctionCall:
                {
                    if (DestEndpoint is MsSqlEndpoint)
                        _operation = new Operation(Name, "MsSqlStoredProcOperation");
                    else if (DestEndpoint is OracleEndpoint)
                        _operation = new Operation(Name, "OracleStoredProcOperation");
                    else if (DestEndpoint is MySqlEndpoint)
                        _operation = new Operation(Name, "MySqlStoredProcOperation");
                    else if (DestEndpoint is PostgreSqlEndpoint)
                        _operation = new Operation(Name, "PostgreSqlStoredProcOperation");
                    else if (DestEndpoint is iDB2Endpoint)
                        _operation = new Operation(Name, "iDB2StoredProcOperation");
                    else if (DestEndpoint is zDB2Endpoint)
                        _operation = new Operation(Name, "zDB2StoredProcOperation");
                    else if (DestEndpoint is DB2Endpoint)
                        _operation = new Operation(Name, "DB2StoredProcOperation");
                    break;
                }
                // Both message-sending types share one set of produce or send operations, chosen
                // by the kind of endpoint.
                case MessagePathType.UniDirectional:
                case MessagePathType.BiDirectional:
                {
                    if (DestEndpoint is JmsEndpoint)
                        _operation = new Operation(Name, "JmsProduceOperation");
                    else if (DestEndpoint is JmsOWLEndpoint)
                        _operation = new Operation (Name, "JmsOWLProduceOperation");
                    else if (DestEndpoint is JmsAMQEndpoint)
                        _operation = new Operation (Name, "JmsAMQProduceOperation");
                    else if (DestEndpoint is JmsXMSEndpoint)
                        _operation = new Operation(Name, "JmsXMSProduceOperation");
                    else if (DestEndpoint is WmqEndpoint)
                        _operation = new Operation (Name, "WmqProduceOperation");
                    else if (DestEndpoint is MqttEndpoint)
                        _operation = new Operation (Name, "MqttPublishOperation");
                    else if (DestEndpoint is TCPEndpoint)
                        _operation = new Operation (Name, "TCPSendOperation");
                    else if (DestEndpoint is SmtpEndpoint)
                        _operation = new Operation (Name, "SmtpSendOperation");
                    else if (DestEndpoint is FtpEndpoint)
                        _operation = new Operation (Name, "FtpSendOperation");
                    break;
                }
            }
        }

        /// <summary>
        /// Builds the display text of an ORDER BY clause from its entries.
        /// </summary>
        public static string ConvertOrderByEntriesToOrderByDisplay(IList<OrderByClauseEntry> entries)
        {
            // Entries are joined with ", ", for example "a ASC, b DESC". Any sort order other than
            // "Ascending" is written as DESC.
            string display = "";
            for (int i = 0; i < entries.Count; i++)
            {
                OrderByClauseEntry entry = entries[i];
                if (entry.SortOrder == "Ascending")
                    display = display + entry.Column + " ASC";
                else
                    display = display + entry.Column + " DESC";

                if (i + 1 < entries.Count)
                    display += ", ";
            }
            return display;
        }

        /// <summary>
        /// Builds the display text of a WHERE clause from its entries.
        /// </summary>
        public static string ConvertWhereEntriesToWhereDisplay(IList<WhereClauseEntry> entries)
        {
            string display = "";
            bool isFirst = true;
            for (int i = 0; i < entries.Count; i++)
            {
                WhereClauseEntry entry = entries[i];
                if (isFirst)
                    isFirst = false;
                else
                    display = display + entry.Conj + " ";

                // Operators containing "IS" take no right-hand expression, for example "c IS
                // NULL". The conjunction of the first entry is ignored.
                if (entry.Op.IndexOf("IS") == -1)
                    display = display + entry.Column + " " + entry.Op + " " + entry.Expression;
                else
                    display = display + entry.Column + " " + entry.Op;

                if (i + 1 < entries.Count)
                    display += " ";
            }
            return display;
        }

        public string GetNextClauseElement(string clause, ref int index)
        {
            if (this.DestEndpoint != null && this.DestEndpoint.Adapter != null)
                return this.DestEndpoint.Adapter.GetNextClauseElement(clause, ref index);
            return "";
        }

        public IList<OrderByClauseEntry> ConvertOrderByClauseToOrderByEntries()
        {
            if (this.DestEndpoint != null && this.DestEndpoint.Adapter != null && this.Operation != null)
            {
                // JSON options come from the return map when one exists, and otherwise default to
                // 0. The same rule applies in the three helpers below.
                uint jsonOptions = 0;
                if (this.ReturnMap != null) jsonOptions = this.ReturnMap.jsonOptions;
                return this.DestEndpoint.Adapter.ConvertOrderByClauseToOrderByEntries(this.Operation.OrderBy, jsonOptions);
            }
            else
                return new List<OrderByClauseEntry>();
        }

        public string GenerateOrderBySchema(IList<OrderByClauseEntry> entries)
        {
            if (this.DestEndpoint != null && this.DestEndpoint.Adapter != null)
            {
                uint jsonOptions = 0;
                if (this.ReturnMap != null) jsonOptions = this.ReturnMap.jsonOptions;
                // The adapter may replace the operation object through the ref argument.
                return this.DestEndpoint.Adapter.GenerateOrderBySchema(entries, jsonOptions, ref _operation);
            }
            else
                return "";
        }

        public List<WhereClauseEntry> ConvertWhereSchemaToWhereEntries()
        {
            if (this.DestEndpoint != null && this.DestEndpoint.Adapter != null)
            {
                uint jsonOptions = 0;
                if (this.ReturnMap != null) jsonOptions = this.ReturnMap.jsonOptions;
                return this.DestEndpoint.Adapter.ConvertWhereSchemaToWhereEntries(this._whereSchema as AsciiSchema, this._whereMap, jsonOptions);
            }
            else
                return new List<WhereClauseEntry>();
        }

        public void GenerateWhereSchemaAndWhereMap(IList<WhereClauseEntry> entries)
        {
            if (this.DestEndpoint != null && this.DestEndpoint.Adapter != null)
            {
                uint jsonOptions = 0;
                if (this.ReturnMap != null) jsonOptions = this.ReturnMap.jsonOptions;
                // The adapter may replace both the WHERE map and the WHERE schema through the ref
                // arguments.
                this.DestEndpoint.Adapter.GenerateWhereSchemaAndWhereMap(entries, ref this._whereMap, ref this._whereSchema, jsonOptions);
            }
        }


        #endregion construction and initialization

        #region device commands

        /// <summary>
        /// Changes all instances of the old device name to the new device name
        /// </summary>
        /// <param name="oldDevName">The old device name</param>
        /// <param name="newDevName">The new device name</param>
        /// <param name="newPaths">A dictionary of new paths, so that device command changes won't get entered into the log multiple times for a single path</param>
        public void ChangeDeviceName(string oldDevName, string newDevName, Dictionary<string, MessagePath> newPaths)
        {
            bool modified = false;

            MessagePath path = null;
            // An entry already in newPaths is reused, so several renames build up on one copy and
            // this path itself is not changed.
            if(!newPaths.TryGetValue(this.Path, out path))
            {
                path = new MessagePath(this.Project);
                path.CopySettings(this);
            }

            // Each step checks this path for the item but renames it on the copy. CopySettings
            // clones those items, so the copy holds its own instances.
            if(this.WhereMap != null && path.WhereMap.ChangeElementNames(oldDevName, newDevName))
            {
                modified = true;
            }
            if(this.DestSchema != null && path.DestSchema.ChangeDeviceName(oldDevName, newDevName))
            {
                modified = true;
            }
            if(this.ReturnFromDestSchema != null && path.ReturnFromDestSchema.ChangeDeviceName(oldDevName, newDevName))
            {
                modified = true;
            }
            if(this.ReturnToSrcSchema != null && path.ReturnToSrcSchema.ChangeDeviceName(oldDevName, newDevName))
            {
                modified = true;
            }

            // The copy is recorded only when something was renamed, and only once per path.
            if(modified && !newPaths.ContainsKey(path.Path))
            {
                newPaths.Add(path.Path, path);
            }
        }

        #endregion device commands
        #region visitors

        /// <summary>
        ///   Implements the IVisitable interface.
        /// </summary>
        /// <param name="visitor">The visitor.</param>
        public void accept(Visitor visitor)
        {
            visitor.visit(this);
        }

        #endregion visitors
    }
}

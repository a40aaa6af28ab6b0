using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Diagnostics;
using System.Reflection;
using SELLELIN.valreNo.CommBase.Commands.Files;
using SELLELIN.AppliancePluginLibrary;
using System.IO;
using SELLELIN.Tools;
using SELLELIN.AppliancePluginLibrary.Plugin;
using SELLELIN.AppliancePluginLibrary.Appliance;
using SELLELIN.Tools.ProgressNamespace;
using SELLELIN.valreNo.CommBase;
using System.ComponentModel;

namespace SELLELIN.ApplianceManager.ServiceImplementations
{
    /// <summary>
    /// Scans local directories for plugins that match the given parameters.
    /// </summary>
    class PluginManager : IPluginManager
    {
        /// <summary>
        /// Every plugin folder keeps its main assembly under this fixed name. Load searches all
        /// subfolders for it, and DownloadPlugin writes it.
        /// </summary>
        private static readonly String PLUGIN_FILE = "plugin.dll";

        /// <summary>
        /// Locks the plugin list for safe operations.
        /// </summary>
        private Object m_lock = new Object();

        /// <summary>
        /// Stores the plugin records.
        /// </summary>
        private List<PluginRecord> m_plugins = new List<PluginRecord>();

        /// <summary>
        /// Initializes a new instance of the <see cref="PluginManager"/> class.
        /// </summary>
        public PluginManager()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PluginManager"/> class with 
        /// the given plugin path.
        /// </summary>
        public PluginManager(String path)
        {
            // The parameterless constructor leaves m_path unset, so use Load(path) before Load()
            // on such an instance.
            m_path = path;
            Load();
        }

        /// <summary>
        /// Updates this plugin manager to use the given path, loads the plugins from it.
        /// </summary>
        /// <param name="path"></param>
        public void Load(String path)
        {
            m_path = path;
            Load();
        }

        /// <summary>
        /// Loads the plugins from the path given in constructing the manager.
        /// </summary>
        public void Load()
        {
            // create the folder and quit right away if it doesn't exist.
            if ( Directory.Exists( m_path ) == false )
            {
                // A folder that was just created holds no plugins, so there is nothing to scan.
                Directory.CreateDirectory( m_path );
                return;
            }
            else
            {
                // Cleaning runs before the scan so that only the highest build of each
                // module/major/minor is loaded.
                CleanDirectory();
                IEnumerable<PluginRecord> records = GetPlugins(Directory.EnumerateFiles(m_path, PLUGIN_FILE, SearchOption.AllDirectories));
                // Records are appended; the existing list is not cleared here.
                m_plugins.AddAll(records);
            }
        }

        /// <summary>
        /// Cleans the directory by removing any plugin folders that are not the highest version.
        /// </summary>
        private void CleanDirectory()
        {
            // Matches names made by GetPluginName. For example, "Oven_Plugin_2_1_17" gives mod
            // "Oven", version 2.1.17 and group key "Oven21". The mod group is greedy, so a module
            // name that itself contains "_Plugin_" is split at the last occurrence.
            Regex directoryReg = new Regex("^(?<mod>.+)_Plugin_(?<maj>\\d+)_(?<min>\\d+)_(?<build>\\d+)?$");

            // get all plugin folders.
            //  get all plugins that match the naming expression (module_type_Plugin_maj_min_build)
            //  group by module type and maj_min to store the directories.
            //  get the maximum version plugin in each group
            //  remove all but the max version.
            var directoryGroups = from path in Directory.EnumerateDirectories( m_path )
                                  let directory = Path.GetFileName(path)
                                  let match = directoryReg.Match(directory)
                                  where match.Success
                                  let version = new Version( String.Format("{0}.{1}.{2}", match.Groups["maj"], match.Groups["min"], match.Groups["build"] ) )
                                  let groupStr = String.Format("{0}{1}{2}", match.Groups["mod"], match.Groups["maj"], match.Groups["min"] )
                                  group new { Path = path, PluginVersion = version } by groupStr into groups
                                  select groups;


            IEnumerable<String> dirsToRemove;
            foreach( var versionGroup in directoryGroups )
            {
                // if we have > 1 item collect all directories that aren't the max version number
                if ( versionGroup.MoreThan(1) == true )
                {
                    // Within a group, major and minor are equal, so the build decides. The
                    // comparison is numeric, so 2.1.17 beats 2.1.9.
                    Version maxVersion = versionGroup.Max(item => item.PluginVersion);

                    // Every folder whose version equals the maximum is kept, and all lower builds
                    // are deleted along with their contents.
                    dirsToRemove = from item in versionGroup
                                  where item.PluginVersion < maxVersion
                                  select item.Path;

                    dirsToRemove.ForEach( dir => Directory.Delete( dir, true ) );
                }
            }
        }

        /// <summary>
        /// Gets the plugin records for the given files.
        /// </summary>
        /// <param name="files"></param>
        /// <returns></returns>
        public IEnumerable<PluginRecord> GetPlugins(IEnumerable<String> files)
        {
            // Files that fail to load or expose no plugin type yield null and are dropped. The
            // query is lazy, so GetPlugin runs again on each enumeration.
            return from a in
                       from file in files
                       select new
                       {
                           file,
                           record = GetPlugin(file)
                       }
                       where a.record != null
                       select a.record;
        }

        private PluginRecord GetPlugin(String file)
        {
            try
            {
                // get version and types from file.
                FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo(file);
                // Any failure here, such as a bad image or a missing dependency, is logged by the
                // catch below and the file is skipped.
                Assembly pluginAssembly = Assembly.LoadFrom(file);
                Type[] types = pluginAssembly.GetExportedTypes();

                // get all plugin types.
                var constructors = from type in types
                            where type.GetInterface(typeof(IPlugin1).FullName) != null
                            let constructor = new
                            {
                                type = type,
                                constructor = type.GetConstructor(new Type[] {})
                            }
                            where constructor.constructor != null
                            select constructor.constructor;

                if( constructors.Any() == true )
                {
                    ConstructorInfo constructor = constructors.First();

                    // The record takes the file's version resource, not the plugin's own Version.
                    // Each factory call constructs a new instance.
                    return new PluginRecord(versionInfo.FileVersion, 
                        () => { return constructor.Invoke(new object[] { }) as IPlugin1; });
                }

                return null;
            }
            catch ( Exception ex )
            {
                ServicesContainer.Log.Post(SELLELIN.AppliancePluginLibrary.Logging.LogLevel.ERROR, ex );
                return null;
            }
        }

        /// <summary>
        /// Gets the plugin records.
        /// </summary>
        public IEnumerable<PluginRecord> Plugins
        {
            get
            {
                // Returns a copy so that callers can enumerate while downloads add records under
                // this same lock.
                lock (m_plugins)
                {
                    return m_plugins.ToList().AsReadOnly();
                }
            }
        }


        /// <summary>
        /// Stores the plugins path.
        /// </summary>
        private String m_path;


        /// <summary>
        /// Notifies when the plugins have been reloaded.
        /// </summary>
        public event EventHandler PluginsReloaded;

        #region Plugin Querying
        /// <summary>
        /// Locates a plugin module that suits the given criteria, returns null if it couldn't find one.
        /// </summary>
        /// <param name="moduleType"></param>
        /// <param name="pluginVersion"></param>
        /// <returns></returns>
        public IPlugin1 LocatePlugin(string moduleType, Version pluginVersion)
        {
            // The matches are sorted by record version descending, so First is the highest build
            // with the requested major and minor.
            var matches = GetMatchingPlugins( moduleType, pluginVersion );

            // found the specified plugin already, simply return it.
            if( matches.Any() == true )
            {
                PluginRecord record = matches.First();
                IPlugin1 plugin = record.GeneratePlugin();
                // The instance's Version is overwritten with the record's version.
                plugin.Version = record.PluginVersion;
                return plugin;

            }

            return null;
        }

        private IEnumerable<PluginRecord> GetMatchingPlugins(string moduleType, Version pluginVersion)
        {
            // Only the module type and major/minor are compared; the build is ignored. The query
            // is re-run on every enumeration.
            return
                from a in
                    from record in Plugins
                    select new
                    {
                        record = record,
                        plugin = record.Plugin
                    }
                where ( a.plugin.SupportedModule == moduleType &&
                       a.plugin.Version.Major == pluginVersion.Major && a.plugin.Version.Minor == pluginVersion.Minor )
                orderby a.record.PluginVersion descending 
                select a.record;
        }
        #endregion Plugin Querying

        #region Plugin Updating

        /// <summary>
        /// Updates the given plugin record to match the response from the given appliance.
        /// Downloads the plugin, saves the dependencies and the new plugin.
        /// 
        /// If a cancellation token is given it can cancel this operation while it's running.
        ///  If operation is cancelled it throws OperationCanceledException.
        /// </summary>
        /// <param name="appliance"></param>
        /// <param name="verResp"></param>
        /// <param name="cancellation"></param>
        /// <param name="progress"></param>
        public bool UpdatePlugin(IAppliance appliance, GetPluginInfoResponse verResp, CancellationToken cancellation, IProgress<SequentialFileProgress> progress)
        {
            // Holding m_lock across both the check and the download keeps two concurrent calls
            // from both deciding to fetch the same plugin folder.
            lock (m_lock)
            {
                // we handle new major and minors if plugin doesn't already exist.
                if (IsUpdateRequired(appliance.ApplianceType, verResp.PluginVersion))
                {
                    // download new plugin and dependencies
                    //  save them in the new plugin folder, which is top level plugins folder /type_maj_min_build
                    return DownloadPlugin(appliance, verResp.PluginVersion, verResp.PluginFile, verResp.Dependencies, cancellation, progress);
                }
            }

            // DownloadPlugin either returns true or throws, so false here means no update was
            // needed.
            return false;
        }

        /// <summary>
        /// All is true on an empty sequence, so an update is required when no plugin of that type
        /// and major/minor exists yet. For example, with existing builds 5 and 7, new build 7 gives
        /// false and new build 8 gives true.
        /// </summary>
        private bool IsUpdateRequired( String applianceType, Version newPluginVersion )
        {
            // get plugins that match the type and maj/min numbers.
            var matchingPlugins = from record in Plugins
                                  select new 
                                  { 
                                      record = record,
                                      plugin = record.Plugin
                                  }
                                into a 
                                where a.plugin.SupportedModule == applianceType && a.plugin.Version.Major == newPluginVersion.Major && 
                                    a.plugin.Version.Minor == newPluginVersion.Minor select a.record;

            // an update is required only if every matching plugin has a lower build number than the given plugin.
            return matchingPlugins.All( p => newPluginVersion.Build > p.PluginVersion.Build ) == true;
        }
        #endregion Plugin Updating

        public event ProgressChangedEventHandler PluginDownloadProgress;

        /// <summary>
        /// Downloaded the given plugin and dependencies from the given appliance to the correct folder.
        /// </summary>
        /// <param name="appliance"></param>
        /// <param name="pluginVersion"></param>
        /// <param name="plugin"></param>
        /// <param name="dependencies"></param>
        /// <returns></returns>
        private bool DownloadPlugin(IAppliance appliance, Version pluginVersion, FileDetails plugin, IEnumerable<FileDetails> dependencies, CancellationToken cancellation, IProgress<SequentialFileProgress> progress)
        {
            DownloadFileHandler handler = new DownloadFileHandler(appliance.Comm, DownloadType.PluginFile);
            long currentBytes = 0;
            // Progress is reported against the total of all files. For example, with a 100-byte
            // plugin and dependencies of 50 and 30 bytes, the total is 180, and the second
            // dependency's progress starts at 150.
            long totalBytes = dependencies.Sum( dependency => dependency.FileSize ) + plugin.FileSize;

            // get file paths.
            String pluginDir = Path.Combine(m_path, GetPluginName(appliance.ApplianceType, pluginVersion));
            Directory.CreateDirectory(pluginDir);

            String pluginFile = Path.Combine(pluginDir, PLUGIN_FILE);

            FileStream outStream = null;
            try
            {
                // FileMode.Create overwrites any existing file of that name.
                outStream = new FileStream(pluginFile, FileMode.Create);

                // download plugin and save it.
                handler.DownloadFile(plugin, outStream, cancellation, new FileProgressCompounder(progress, currentBytes, totalBytes));

                // The stream is closed before the next file is opened, so a handle on the plugin
                // file is not held during the dependency downloads.
                outStream.Close();

                currentBytes += plugin.FileSize;

                // download dependencies and save them in the same directory.
                foreach( FileDetails dependency in dependencies )
                {
                    // Only the file name is kept, so every dependency lands flat in the plugin
                    // folder, and two dependencies with the same name overwrite each other.
                    String dependencyFile = Path.Combine(pluginDir, Path.GetFileName(dependency.FileName));
                    outStream = new FileStream(dependencyFile, FileMode.Create);
                    handler.DownloadFile(dependency, outStream, cancellation, new FileProgressCompounder(progress, currentBytes, totalBytes));
                    outStream.Close();

                    currentBytes += dependency.FileSize;
                }
            }
            catch
            {
                // remove the incomplete plugin folder.
                if (outStream != null)
                {
                    // The open handle is released first, because Windows will not delete a folder
                    // containing an open file. This path also runs on OperationCanceledException.
                    outStream.Close();
                }
                // This removes the whole folder, including any files that were already in it, and
                // then rethrows the original exception.
                Directory.Delete(pluginDir, true);
                throw;
            }

            // get new plugin and add it to the records.
            IEnumerable<PluginRecord> records = GetPlugins( IEnumerableUtility.MakeEnum(pluginFile) ).ToList();
            // The records are added under the same lock that Plugins uses. Older builds stay in
            // the list until the next Load cleans their folders.
            lock (m_plugins)
            {
                m_plugins.AddAll(records);
            }

            // notify plugins have been downloaded.
            PluginsReloaded.Raise(this, EventArgs.Empty);

            return true;
        }

        /// <summary>
        /// Gets the plugins folder.
        /// </summary>
        /// <param name="plugin"></param>
        /// <returns></returns>
        public string GetPluginFolder(IPlugin1 plugin)
        {
            IEnumerable<PluginRecord> query = GetMatchingPlugins( plugin.SupportedModule, plugin.Version );

            // First throws InvalidOperationException when no loaded plugin matches the module and
            // major/minor.
            PluginRecord record = query.First();

            // The folder is named after the highest matching build, which LocatePlugin also copies
            // into plugin.Version.
            return Path.Combine(m_path, GetPluginName(plugin.SupportedModule, record.PluginVersion));
        }

        private String GetPluginName(String moduleType, Version pluginVersion)
        {
            // For example, ("Oven", 2.1.17) gives "Oven_Plugin_2_1_17". A version with no build
            // number has Build -1, which produces a name that CleanDirectory's pattern does not
            // match.
            return String.Format("{0}_Plugin_{1}_{2}_{3}", moduleType, pluginVersion.Major, pluginVersion.Minor, pluginVersion.Build);
        }
    }
}

/*
 * Runs the MQTT asset export of the interface Util on a small project and checks the JSON it
 * writes. BuildProject makes one MQTT adapter with one endpoint, a JSON UI schema and two message
 * paths, only one of which points at that endpoint. Export loads a Runner into a new AppDomain
 * where PresentationFramework resolves to the assembly under stubs; the Runner sets Util's static
 * fields, calls Do_ExportAssets into a temp file and returns the text, and the domain is then
 * unloaded. The two tests differ only in the exportStrictJSON flag, which changes the type names
 * of the model properties.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.valreNo.EditModel.UISchemas;
using Util = SELLELIN.valreNo.InterfaceControls.Util;
using Xunit;

namespace Program.Tests.Interface
{
    /// <summary>
    /// The MQTT asset export of 019's Util (ExportAssetsImpl asks for the file and the type style
    /// in dialogs, then runs Do_ExportAssets, which is run here directly).
    /// </summary>
    public class ExportAssetsTests
    {
        /// <summary>
        /// One property each of number, integer and boolean, so the tests can see how each JSON
        /// type is named in the exported model.
        /// </summary>
        const string JsonSchema = @"{ ""type"": ""object"", ""properties"": {
            ""temp"": { ""type"": ""number"" }, ""count"": { ""type"": ""integer"" }, ""ok"": { ""type"": ""boolean"" } } }";

        static MqttAdapter BuildProject()
        {
            Project project = new Project("Line1");
            MqttAdapter mqtt = new MqttAdapter(project, "Mqtt") { HostStr = "127.0.0.1" };
            project.AddAdapter(mqtt);
            MqttEndpoint ep = new MqttEndpoint(mqtt) { Name = "Broker", ClientID = "client7", PublishTopic = "plant/line1" };
            mqtt.AddEndpoint(ep);

            UIRootJSONSchema uiSchema = new UIRootJSONSchema(project, "Reading");
            // The schema is loaded under \Line1\Reading; the export names the model Reading and
            // gives its properties dotted names, of which the tests keep only the last segment.
            uiSchema.LoadFromJSON(@"\Line1\Reading", JsonSchema);
            project.AddUISchema(uiSchema);

            // Both paths use the same map shape, endpoint object and destination schema; only
            // DestEndpointPath differs between them.
            foreach (string name in new[] { "Publish", "Other" })
            {
                Map map = new Map(project, name + "Map") { SrcSchemaType = SchemaType.Generic, DestSchemaType = SchemaType.JSON, DestSchemaName = "Reading" };
                MessagePath path = new MessagePath(project) { Name = name, Type = MessagePathType.UniDirectional, Map = map,
                    DestEndpoint = ep, DestSchema = new JSONSchema("Reading", 0),
                    // "Other" goes to an endpoint of another adapter and is left out
                    DestEndpointPath = name == "Publish" ? @"\Line1\Mqtt\Broker" : @"\Line1\Tcp\Out" };
                project.MessagePaths.Add(path);
            }
            return mqtt;
        }

        /// <summary>
        /// Runs the export in an AppDomain of its own, where PresentationFramework (WPF, absent under
        /// Mono; Util names its Window and MessageBox) resolves to the stand-in in
        /// stubs/PresentationFramework, so that no other test sees that stand-in.
        /// </summary>
        public class Runner : MarshalByRefObject
        {
            public Runner(string standIn)
            {
                // The handler answers only PresentationFramework requests and returns null for any
                // other name.
                AppDomain.CurrentDomain.AssemblyResolve += (sender, args) =>
                    args.Name.StartsWith("PresentationFramework,") ? Assembly.LoadFrom(standIn) : null;
            }

            public string Export(bool strictJson)
            {
                string file = Path.GetTempFileName();
                // AppliancewName becomes the name of the device asset, Appliance7 in the
                // assertions.
                Util.AppliancewName = "Appliance7";
                // exportStrictJSON and Do_ExportAssets are non-public statics, so the field is set
                // and the method invoked through reflection.
                typeof(Util).GetField("exportStrictJSON", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, strictJson);
                typeof(Util).GetMethod("Do_ExportAssets", BindingFlags.NonPublic | BindingFlags.Static)
                    .Invoke(null, new object[] { BuildProject(), file });
                string json = File.ReadAllText(file);
                File.Delete(file);
                return json;
            }
        }

        static JObject Export(bool strictJson)
        {
            string bin = AppDomain.CurrentDomain.BaseDirectory;
            // The stub path is taken four directories above the test's base directory.
            string standIn = Path.GetFullPath(Path.Combine(bin, "../../../../stubs/PresentationFramework/bin/Debug/PresentationFramework.dll"));
            // The new domain shares the test's base directory so it can load the test assembly
            // that holds Runner.
            AppDomain domain = AppDomain.CreateDomain("export", null, new AppDomainSetup { ApplicationBase = bin });
            try
            {
                // Runner's constructor gets the stub path, so its resolve handler is registered
                // inside the new domain; the result is a proxy because Runner derives from
                // MarshalByRefObject.
                Runner runner = (Runner)domain.CreateInstanceAndUnwrap(typeof(Runner).Assembly.FullName, typeof(Runner).FullName,
                    false, BindingFlags.Default, null, new object[] { standIn }, null, null);
                return JObject.Parse(runner.Export(strictJson));
            }
            finally
            {
                // Unloading drops the domain and its resolve handler even when the export throws.
                AppDomain.Unload(domain);
            }
        }

        [Fact]
        public void ExportWritesAssetsAndModel()
        {
            JObject json = Export(false);

            // Assets are keyed as type:name, for example Endpoint:Broker; ToDictionary throws on a
            // repeated key, so each asset must appear only once.
            var assets = json["assetList"].ToDictionary(a => (string)a["assetType"] + ":" + (string)a["assetName"]);
            // Other is missing because its DestEndpointPath names an endpoint of a Tcp adapter
            // rather than the MQTT endpoint.
            Assert.Equal(new[] { "Device:Appliance7", "Project:Line1", "Adapter:Mqtt", "Transaction:Publish", "Endpoint:Broker" }, assets.Keys);
            Assert.Equal("Line1", (string)assets["Device:Appliance7"]["assetChildren"][0]["assetName"]);
            Assert.Equal("Mqtt", (string)assets["Project:Line1"]["assetChildren"][0]["assetName"]);
            Assert.Equal(new[] { "Publish" }, assets["Adapter:Mqtt"]["assetChildren"].Select(c => (string)c["assetName"]));
            Assert.Equal("Broker", (string)assets["Transaction:Publish"]["assetChildren"][0]["assetName"]);
            JToken endpoint = assets["Endpoint:Broker"]["assetProperties"][0];
            Assert.Equal("Reading", (string)endpoint["assetModel"]);
            Assert.Equal("client7", (string)endpoint["iotClientIDField"]);
            Assert.Equal("plant/line1", (string)endpoint["iotTopic"]);
            // The endpoint's property entry carries the model, client ID and topic but no
            // assetName of its own.
            Assert.Null(endpoint["assetName"]);

            JToken model = json["assetModelList"].Single();
            Assert.Equal("Reading", (string)model["assetModelName"]);
            Assert.Equal("Schema", (string)model["assetModelType"]);
            Assert.Empty(model["assetModelChildren"]);
            // Property names are split on dots and keyed by their last part, so temp, count and ok
            // can be looked up without any prefix.
            var types = model["assetModelProperties"].ToDictionary(p => ((string)p["name"]).Split('.').Last(), p => (string)p["dataType"]);
            Assert.Equal("FLOAT64", types["temp"]);
            // Without strict JSON, number maps to FLOAT64, integer to INT64 and boolean to BOOL.
            Assert.Equal("INT64", types["count"]);
            Assert.Equal("BOOL", types["ok"]);
        }

        [Fact]
        public void StrictJsonUsesJsonTypeNames()
        {
            var types = Export(true)["assetModelList"][0]["assetModelProperties"]
                .ToDictionary(p => ((string)p["name"]).Split('.').Last(), p => (string)p["dataType"]);
            // With strict JSON the same three properties come out as Number, Integer and Boolean.
            Assert.Equal("Number", types["temp"]);
            Assert.Equal("Integer", types["count"]);
            Assert.Equal("Boolean", types["ok"]);
        }
    }
}

/*
 * Plain data classes that Json.NET serializes into the exported assets file. An Assets root holds
 * a flat list of AssetList entries and a list of AssetModelList schemas. Entries point to their
 * children through AssetChildren names rather than by nesting objects. The lower-case property
 * names become the JSON keys as they stand. The constructors that own lists start each list empty,
 * so an entry with no children serializes as an empty array instead of being dropped when null
 * values are ignored.
 */
using System.Collections.Generic;

namespace SELLELIN.valreNo.InterfaceControls
{
    public class AssetProperty
    {
        public string assetName { get; set; }
        public string assetModel { get; set; }
        public string iotClientIDField { get; set; }
        public string iotTopic { get; set; }

        public AssetProperty()
        {
        }

        public AssetProperty(string name)
        {
            assetName = name;
        }
    }

    public class AssetChildren
    {
        public string assetName { get; set; }

        public AssetChildren(string name)
        {
            assetName = name;
        }
    }

    public class AssetList
    {
        public string assetName { get; set; }
        public string assetType { get; set; }
        /// <summary>
        /// Endpoint entries carry one property object here. Device, project, adapter and
        /// transaction entries leave this list empty.
        /// </summary>
        public List<AssetProperty> assetProperties { get; set; }
        public List<AssetChildren> assetChildren { get; set; }

        public AssetList(string name)
        {
            assetName = name;
            assetProperties = new List<AssetProperty>();
            assetChildren = new List<AssetChildren>();
        }
    }

    public class AssetModelProperty
    {
        public string name { get; set; }
        public string dataType { get; set; }
        /// <summary>
        /// Holds the array length as text and is filled only for one-dimensional arrays. It stays
        /// null otherwise, so the exporter leaves the key out.
        /// </summary>
        public string maxItems { get; set; }

        public AssetModelProperty()
        {
        }
    }

    public class AssetModelList
    {
        public string assetModelName { get; set; }
        public string assetModelType { get; set; }
        public List<AssetModelProperty> assetModelProperties { get; set; }
        public List<object> assetModelChildren { get; set; }

        public AssetModelList(string name)
        {
            assetModelName = name;
            assetModelProperties = new List<AssetModelProperty>();
            assetModelChildren = new List<object>();
        }
    }

    public class Assets
    {
        public List<AssetList> assetList { get; set; }
        public List<AssetModelList> assetModelList { get; set; }

        public Assets()
        {
            assetList = new List<AssetList>();
            assetModelList = new List<AssetModelList>();
        }
    }
}

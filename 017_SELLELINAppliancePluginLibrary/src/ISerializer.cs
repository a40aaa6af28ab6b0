using System.Collections.Generic;

using SELLELIN.Tools;

namespace SELLELIN.AppliancePluginLibrary
{

    /// <summary>
    /// Service for saving and loading information to binary format.  Assumes the objects are IXMLConvertable.
    /// </summary>
    public interface ISerializer
    {

        /// <summary>
        /// Save binary representation of an object to a category
        /// </summary>
        /// <typeparam name="DataType">Type of object to save</typeparam>
        /// <param name="category">Category to load from</param>
        /// <param name="data">Object to save</param>
        void Save<DataType>(string category, DataType data) where DataType : IXMLConvertable, new();
        /// <summary>
        /// Save binary representation of an object to a category
        /// </summary>
        /// <typeparam name="DataType">Type of object to save</typeparam>
        /// <param name="category">Category to save to</param>
        /// <param name="identifier">Identifying string within the category to reference object</param>
        /// <param name="data">Object to save</param>
        void Save<DataType>(string category, string identifier, DataType data) where DataType : IXMLConvertable, new();
        /// <summary>
        /// Save binary representation of an object to a category
        /// </summary>
        /// <typeparam name="DataType">Type of object to save</typeparam>
        /// <param name="category">Category to load from</param>
        /// <param name="data">Objects to save, type must be IXMLConvertable</param>
        void SaveAnother<DataType>(string category, DataType data) where DataType : IXMLConvertable, new();
        /// <summary>
        /// Save binary representation of an object to a category
        /// </summary>
        /// <typeparam name="DataType">Type of object to save</typeparam>
        /// <param name="category">Category to save to</param>
        /// <param name="identifier">Identifying string within the category to reference object</param>
        /// <param name="data">Object to save</param>
        void SaveAnother<DataType>(string category, string identifier, DataType data) where DataType : IXMLConvertable, new();
        /// <summary>
        /// Save binary representation of an object to a category
        /// </summary>
        /// <typeparam name="DataType">Type of objects to save</typeparam>
        /// <param name="category">Category to load from</param>
        /// <param name="data">Objects to save, type must be IXMLConvertable</param>
        void SaveAll<DataType>(string category, params DataType[] data) where DataType : IXMLConvertable, new();
        /// <summary>
        /// Save binary representation of an object to a category
        /// </summary>
        /// <typeparam name="DataType">Type of objects to save</typeparam>
        /// <param name="category">Category to load from</param>
        /// <param name="data">List of objects to save, type must be IXMLConvertable</param>
        void SaveAll<DataType>(string category, IEnumerable<DataType> data) where DataType : IXMLConvertable, new();
        /// <summary>
        /// Save binary representation of a set of objects to a category
        /// </summary>
        /// <typeparam name="DataType">Type of objects to save</typeparam>
        /// <param name="category">Category to save to</param>
        /// <param name="identifier">Identifying string within the category to reference objects</param>
        /// <param name="data">Objects to save, type must be IXMLConvertable</param>
        void SaveAll<DataType>(string category, string identifier, params DataType[] data) where DataType : IXMLConvertable, new();
        /// <summary>
        /// Save binary representation of a set of objects to a category
        /// </summary>
        /// <typeparam name="DataType">Type of objects to save</typeparam>
        /// <param name="category">Category to save to</param>
        /// <param name="identifier">Identifying string within the category to reference objects</param>
        /// <param name="data">List of objects to save, type must be IXMLConvertable</param>
        void SaveAll<DataType>(string category, string identifier, IEnumerable<DataType> data) where DataType : IXMLConvertable, new();
        /// <summary>
        /// Remove any objects of the given type from the category
        /// </summary>
        /// <typeparam name="DataType">Type of objects to clear</typeparam>
        /// <param name="category">Category in storage area</param>
        void ClearRecords<DataType>(string category);
        /// <summary>
        /// Remove an object of the given type at the given identifier from the category
        /// </summary>
        /// <typeparam name="DataType">Type of object to clear</typeparam>
        /// <param name="category">Category in storage area</param>
        /// <param name="identifier">Identifier within the category</param>
        void ClearRecords<DataType>(string category, string identifier);

        /// <summary>
        /// Retrieve an object of the designated type from the category
        /// </summary>
        /// <typeparam name="DataType">Type of object to retrieve</typeparam>
        /// <param name="category">Category to load from</param>
        /// <param name="identifier">Identifying string within the category to reference objects</param>
        /// <returns>Object from category storage</returns>
        DataType Load<DataType>(string category, string identifier = null) where DataType : IXMLConvertable, new();

        /// <summary>
        /// Retrieve an object of the designated type from the category or indicate that the save does not exist
        /// </summary>
        /// <typeparam name="DataType">Type of object to retrieve</typeparam>
        /// <param name="category">Category to load from</param>
        /// <param name="data">Object loaded from category storage, the default of the type if the save does not exist</param>
        /// <param name="identifier">Identifying string within the category to reference objects</param>
        /// <returns>Object from category storage</returns>
        bool TryLoad<DataType>(string category, out DataType data, string identifier = null) where DataType : IXMLConvertable, new();

        /// <summary>
        /// Retrieve all instances of an object of the designated type from the category
        /// </summary>
        /// <typeparam name="DataType">Type of objects to retrieve</typeparam>
        /// <param name="category">Category to load from</param>
        /// <param name="identifier">Identifying string within the category to reference objects</param>
        /// <returns>Objects of the designated type found at the category and identifier</returns>
        IEnumerable<DataType> LoadAll<DataType>(string category, string identifier = null) where DataType : IXMLConvertable, new();

    }

}

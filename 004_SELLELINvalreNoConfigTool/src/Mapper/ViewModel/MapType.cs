namespace SELLELIN.valreNo.ConfigTool.Mapper.ViewModel
{
    /// <summary>
    /// The mapper supports 3 different Map layouts
    /// </summary>
    public enum MapType
    {
        ORDERED_LIST, UNIDIRECTIONAL, FUNCTION_MAP
    }
}

/*
 * Names the kinds of mapper element and which side, input or output, something faces.
 */
using System.Windows;
using SELLELIN.Tools;
using SELLELIN.valreNo.ConfigTool.Mapper.Services;
using SELLELIN.valreNo.EditModel;

namespace SELLELIN.valreNo.ConfigTool.Mapper.ViewModel
{
    public enum ElementType
    {
        ENTRY, INPUT, OUTPUT, LINK
    }

    public enum Facing
    {
        INPUT, OUTPUT
    }
}

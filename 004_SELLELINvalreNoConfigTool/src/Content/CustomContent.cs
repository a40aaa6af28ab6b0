/*
 * Declares an editor contract that loads, validates and applies a ConfigObject, and a
 * struct-member callback that returns success plus an error.
 */
using System;
using SELLELIN.valreNo.EditModel;

namespace SELLELIN.valreNo.ConfigTool.Content
{
    public delegate bool AddStructMemberDelegate(StructMbr oldStructMbr, StructMbr newstrucMbr, bool newMbr, out String error);

    public interface ICustomContent
    {
        bool ReadOnly { get; set; }
        void Load(ConfigObject obj);
        bool Valid(out string message);
        void ApplyChanges();
    }
}

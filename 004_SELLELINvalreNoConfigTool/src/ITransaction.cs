/*
 * Setters for a transaction's endpoint with its filter kind, its trigger key-value pairs, and its
 * schema path with type.
 */
using SELLELIN.valreNo.ConfigTool.Content;
using System.Collections.Generic;

namespace SELLELIN.valreNo.ConfigTool
{
    public interface ITransaction
    {
        void SetEndpoint(string endpoint, TransactionManager.TFilter filterType);

        void SetTrigger(Dictionary<string, string> triggerDict);

        void SetSchema(string schemaPath, TransactionManager.SType type);
    }
}

using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.Adapters;

namespace SELLELIN.valreNo.EditModel.Visitors
{
    /// <summary>
    /// Class which makes visiting and generating clear SFQ commands across all or
    /// specific endpoints easy.
    /// </summary>
    public class ClearSFQCmdsVisitor : Visitor
    {
        public CompositeCommand compositeCmd;

        public ClearSFQCmdsVisitor(CompositeCommand compositeCmd)
        {
            this.compositeCmd = compositeCmd;
        }

        public override void visit(Endpoint endpoint)
        {
            // Only endpoints with store-and-forward queue settings get a clear command; the others
            // are skipped.
            if (endpoint.SFQSettings != null)
            {
                ClearSFQCommand cmd = new ClearSFQCommand(endpoint.Path);
                compositeCmd.AddCommand(cmd);
            }
        }
    }
}

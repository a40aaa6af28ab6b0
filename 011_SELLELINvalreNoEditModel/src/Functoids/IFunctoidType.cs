/*
 * Defines the contract that every functoid implements: a Name used as the registry key, a
 * description, typed inputs and outputs, optional static config parameters with validation, and
 * Execute. Execute receives values keyed by the input names and returns values keyed by the output
 * names. BaseMathFunctoid supplies the usual single FLOAT64 In and Out for one-argument math
 * types.
 */
using System.Collections.Generic;
using SELLELIN.valreNo.EditModel.Exceptions;

namespace SELLELIN.valreNo.EditModel.Functoids
{
    public abstract class IFunctoidType
    {
        public abstract string Name { get; }
        public abstract string Description { get; }
        public abstract List<FunctoidParm> Inputs { get; }
        public abstract List<FunctoidParm> Outputs { get; }
        /// <summary>
        /// Each call returns a new empty list, so types without settings need no override.
        /// </summary>
        public virtual List<StaticParm> StaticParms { get { return new List<StaticParm>(); } }

        // The config parms will be validated with any error messages returned.
        // Subclasses can override this method to implement custom validation logic
        public virtual List<string> ValidateCfgParms(Dictionary<string, string> cfgParms)
        {
            return new List<string>();
        }

        /// <summary>
        /// The entries in parms match the Name of each FunctoidParm in Inputs, and the returned
        /// keys must match the names in Outputs.
        /// </summary>
        public abstract Dictionary<string, object> Execute(Dictionary<string, object> parms, 
            Dictionary<string, string> cfgParms);
    }

    /// <summary>
    /// Subclasses still supply Name, Description and Execute, and read "In" as a double.
    /// </summary>
    public abstract class BaseMathFunctoid : IFunctoidType
    {
        public override List<FunctoidParm> Inputs { get { return new List<FunctoidParm>() { new FunctoidParm("In", DataType.FLOAT64) }; } }
        public override List<FunctoidParm> Outputs { get { return new List<FunctoidParm>() { new FunctoidParm("Out", DataType.FLOAT64) }; } }
    }
}

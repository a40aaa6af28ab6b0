using System.Collections.ObjectModel;
using SELLELIN.valreNo.EditModel.Schemas;


namespace SELLELIN.valreNo.EditModel {
    /// <summary>
    /// Class for a Macro
    /// </summary>
    public static class Macro {

        /// <summary>
        /// Determines if the name is a macro name.
        /// </summary>
        /// <param name="macroName">name of macro</param>
        /// <returns>true if macro</returns>
        public static bool IsMacro(string macroName) {
            // This returns true only when GetMacroEntry finds an entry. Because that method always
            // returns null, this is always false.
            return (GetMacroEntry(macroName) != null);
        }

        /// <summary>
        /// Retrieves a collection of input, OUT and input/OUT macros
        /// </summary>
        /// <returns>Collection of macro entries</returns>
        public static ObsConfigObjCollection<MacroEntry> GetInputMacros() {
            // Each call returns a new empty collection, so callers can change it without affecting
            // later calls.
            return new ObsConfigObjCollection<MacroEntry>();
        }

        /// <summary>
        /// Retrieves a collection of input/Output macros
        /// </summary>
        /// <returns>Collection of macro entries</returns>
        public static ObsConfigObjCollection<MacroEntry> GetInputOutputMacros()
        {
            return new ObsConfigObjCollection<MacroEntry>();
        }

        /// <summary>
        /// Retrieves a collection of output and input/Output macros
        /// </summary>
        /// <returns>Collection of macro entries</returns>
        public static ObsConfigObjCollection<MacroEntry> GetOutputMacros()
        {
            return new ObsConfigObjCollection<MacroEntry>();
        }

        /// <summary>
        /// Retrieves macro for specified name
        /// </summary>
        /// <param name="macroName">macro name</param>
        /// <returns>entry, if it exists </returns>
        public static MacroEntry GetMacroEntry(string macroName)
        {
            // No name is ever recognised; every lookup returns null.
            return null;
        }
    }
}

using System.Collections.Generic;

namespace evvidor.Radarc.DSLs.Domain.MEF
{
    /// <summary>
    /// Describes one assembly a caller must reference to cast elements to their native types.
    /// </summary>
    public class AssemblyInfo
    {
        #region Properties

        public string Location { get; set; }

        public List<string> Namespaces { get; set; }

        #endregion

        #region Constructors

        public AssemblyInfo()
        {
            // Starts empty, so callers can add namespaces without a null check.
            Namespaces = new List<string>();
        }

        #endregion
    }
}

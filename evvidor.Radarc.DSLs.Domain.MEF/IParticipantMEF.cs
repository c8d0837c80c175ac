namespace evvidor.Radarc.DSLs.Domain.MEF
{
    /// <summary>
    /// An element exposed by a processor, identified by its name and type.
    /// </summary>
    public interface IParticipantMEF
    {
        /// <summary>
        /// Returns the name of the element.
        /// </summary>
        /// <returns></returns>
        string ElementName();

        /// <summary>
        /// Returns the type of the element.
        /// </summary>
        /// <returns></returns>
        string ElementType();

        /// <summary>
        /// Returns true if this is the root element - false otherwise.
        /// </summary>
        /// <returns></returns>
        bool IsRoot();     
    }
}

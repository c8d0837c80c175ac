/*
 * Declares the contract a DSL processor exposes: identity, version, needed assemblies, and queries
 * on a model addressed by its path, which AbstractDSLMEF implements.
 */
using System;
using System.Collections.Generic;

namespace evvidor.Radarc.DSLs.Domain.MEF
{
    public interface IDSLMEF
    {  
        Version GetVersion();

        string GetName();

        List<AssemblyInfo> GetAssembliesInfo();

        DateTime GetLastModifiedTime(string modelPath);

        List<IParticipantMEF> GetElements(string modelPath); 

        IParticipantMEF GetRoot(string modelPath); 

        object SearchElement(string modelPath, string elementName, string elementType);

        /// <summary>
        /// In AbstractDSLMEF, propertyName is split on dots and each segment is read by reflection,
        /// yielding an empty string on any miss.
        /// </summary>
        string GetElementPropertyValue(string modelPath, string elementName, string elementType, string propertyName);

        string Validate(string modelPath);
    }
}

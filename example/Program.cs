/*
 * Acts as a host: every IDSLMEF export among the assemblies in the program's own folder is loaded
 * through MEF. For the model folder given as the first argument, each export prints its name and
 * version, its assemblies, the folder's last change, its elements and its validation report, plus
 * one element property when three more arguments follow.
 */
using System;
using System.ComponentModel.Composition.Hosting;
using evvidor.Radarc.DSLs.Domain.MEF;

/// <summary>
/// Plays the host program's part: finds the model processors through MEF in its own folder and
/// runs them on the model folder given as the first argument.
/// </summary>
class Program
{
    static void Main(string[] args)
    {
        if (args.Length == 0)
        {
            Console.WriteLine("Usage: example <model folder> [<element name> <element type> <property path>]");
            return;
        }
        string folder = args[0];
        using (DirectoryCatalog catalog = new DirectoryCatalog(AppContext.BaseDirectory))
        using (CompositionContainer container = new CompositionContainer(catalog))
        {
            foreach (IDSLMEF processor in container.GetExportedValues<IDSLMEF>())
            {
                Console.WriteLine("Processor {0} {1}", processor.GetName(), processor.GetVersion());
                foreach (AssemblyInfo info in processor.GetAssembliesInfo())
                    Console.WriteLine("Assembly {0} ({1})", info.Location, string.Join(", ", info.Namespaces));
                Console.WriteLine("Last modified: {0}", processor.GetLastModifiedTime(folder));
                foreach (IParticipantMEF participant in processor.GetElements(folder))
                    Console.WriteLine("Element {0}: {1}{2}", participant.ElementName(), participant.ElementType(), participant.IsRoot() ? " (root)" : "");
                string errors = processor.Validate(folder);
                // An empty report counts as valid; otherwise the errors start on a line of their
                // own.
                Console.WriteLine("Validation: {0}", errors.Length == 0 ? "valid" : Environment.NewLine + errors);
                // Needs all three of element name, type and property path; any further arguments
                // are ignored.
                if (args.Length >= 4)
                    Console.WriteLine("{0} {1} {2} = {3}", args[1], args[2], args[3], processor.GetElementPropertyValue(folder, args[1], args[2], args[3]));
            }
        }
    }
}

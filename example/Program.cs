/*
 * Takes one script path from the command line and loads it into a CIFDocument. It reads the
 * document's CIF module from its XML, prints each applet and each resource by type and id, reports
 * whether the resources are valid, and then compiles the same file with BrewCompiler. The path is
 * made absolute once and shared by the module and the compiler.
 */
using System;
using System.IO;
using ResourceCore;

namespace Example
{
    /// <summary>
    /// Loads a resource script, reads its module, checks it and compiles it through cifc.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.WriteLine("usage: Example <script.cif>");
                // Exit code 2 is kept for wrong usage, apart from the 1 of a failed load or
                // compile.
                return 2;
            }

            string path = Path.GetFullPath(args[0]);
            CIFDocument document = new CIFDocument();
            if (!document.Load(path))
            {
                Console.WriteLine("load failed: " + string.Join("; ", document.Errors));
                return 1;
            }

            // The cast throws InvalidCastException if GetModule gives another Module type.
            ModuleCIF module = (ModuleCIF)document.GetModule(Module.ModuleVersionCIF);
            module.CIFFilePath = path;
            // Subscribed before FromCodeToModule, so reports raised while the XML is read reach
            // it; only those with status true are printed.
            module.UnusedIncludesStatusChangedEvent += delegate(bool status, string message)
            {
                if (status)
                {
                    Console.WriteLine(message);
                }
            };
            module.FromCodeToModule(document.GetXml());

            foreach (Applet applet in module.Applets)
            {
                Console.WriteLine("applet {0} ({1}) base {2}, type {3}, menu \"{4}\"", applet.Name, applet.ClassIdValue, applet.BaseId, applet.AppletType, applet.MenuString);
            }

            foreach (ushort type in document.GetTypes())
            {
                foreach (ushort id in document.GetIds(type))
                {
                    ICifResource resource = document.GetResource(type, id);
                    Console.WriteLine("resource {0} {1} {2} = \"{3}\"", document.GetTypeName(type), id, resource.Name, document.GetData(type, id));
                }
            }

            string errorCode;
            Console.WriteLine(module.AreAllValidResources(out errorCode) ? "valid" : "invalid: " + errorCode);

            BrewCompiler compiler = new BrewCompiler();
            compiler.InputFile = path;
            compiler.AddIncludePath(Path.GetDirectoryName(path));
            bool compiled = compiler.Compile();
            foreach (string line in compiler.Errors)
            {
                Console.WriteLine(line);
            }

            // The validity check above only prints, so the exit code depends on the compile alone.
            return compiled ? 0 : 1;
        }
    }
}

// Stand-in tool for a working xsp4 on Mono 6.8: writes a copy of Debian's xsp4.exe whose references
// to Mono.Security's TLS classes point at this assembly (Tls.cs) instead; the copy runs from this
// folder. Everything else in xsp4 is left as Debian built it.
//   mono Xsp4Tls.exe <Debian's xsp4.exe> <output xsp4.exe>
using System;
using System.Linq;
using Mono.Cecil;

static class Program
{
    static int Main(string[] args)
    {
        if (args.Length != 2)
        {
            Console.Error.WriteLine("usage: Xsp4Tls <xsp4.exe> <output xsp4.exe>");
            return 2;
        }
        using (ModuleDefinition module = ModuleDefinition.ReadModule(args[0]))
        {
            var self = AssemblyNameReference.Parse(typeof(Program).Assembly.FullName);
            module.AssemblyReferences.Add(self);
            foreach (TypeReference type in module.GetTypeReferences().Where(t => t.Namespace == "Mono.Security.Protocol.Tls"))
            {
                type.Scope = self;
            }
            // Unsigned, so that no app domain xsp4 makes loads Debian's copy from the GAC instead.
            module.Assembly.Name.PublicKey = new byte[0];
            module.Attributes &= ~ModuleAttributes.StrongNameSigned;
            module.Write(args[1]);
        }
        return 0;
    }
}

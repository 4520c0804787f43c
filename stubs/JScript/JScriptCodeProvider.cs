// Stand-in for the JScript .NET code provider (Microsoft.JScript), which came with the old .NET
// Framework only: no registry serves it and this runtime has no JScript compiler. Compiling fails
// with PlatformNotSupportedException, as CodeDom compiling does on .NET, so nothing is evaluated.
using System;
using System.CodeDom.Compiler;

namespace Microsoft.JScript
{
    public class JScriptCodeProvider : CodeDomProvider
    {
        public override string FileExtension => "js";

        public override CompilerResults CompileAssemblyFromSource(CompilerParameters options, params string[] sources) =>
            throw new PlatformNotSupportedException("JScript .NET can't compile on this runtime.");

        [Obsolete]
        public override ICodeGenerator CreateGenerator() => null;

        [Obsolete]
        public override ICodeCompiler CreateCompiler() => null;
    }
}

// Stand-in for Netcode's RPC code generation (its IL post-processor). Rewrites the compiled game
// assembly in place so every method marked [Unity.Netcode.Rpc] starts with
//     if (!Unity.Netcode.RpcRouter.Route(this, <this method's handle>, new object[] { args... })) return;
// Weaving twice is a no-op: a method whose body already calls RpcRouter.Route is left alone.
using System;
using System.IO;
using System.Linq;
using Mono.Cecil;
using Mono.Cecil.Cil;

namespace RpcWeaver
{
    public static class Program
    {
        const string RpcAttribute = "Unity.Netcode.RpcAttribute";
        const string Router = "Unity.Netcode.RpcRouter";

        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: RpcWeaver <assembly.dll> [referenced.dll ...]");
                return 2;
            }
            string path = args[0];
            string pdb = Path.ChangeExtension(path, ".pdb");
            bool symbols = File.Exists(pdb);
            // Writing resolves the types of enum/struct parameter defaults, so look next to the references.
            var resolver = new DefaultAssemblyResolver();
            foreach (string dir in args.Select(Path.GetDirectoryName).Distinct())
                resolver.AddSearchDirectory(dir);
            var read = new ReaderParameters { ReadingMode = ReadingMode.Immediate, InMemory = true, AssemblyResolver = resolver, ReadSymbols = symbols };
            if (symbols)
                read.SymbolStream = new MemoryStream(File.ReadAllBytes(pdb));
            using (var assembly = AssemblyDefinition.ReadAssembly(path, read))
            {
                ModuleDefinition module = assembly.MainModule;
                int woven = 0;
                foreach (MethodDefinition method in module.GetTypes().SelectMany(t => t.Methods).ToList())
                {
                    CustomAttribute rpc = method.CustomAttributes.FirstOrDefault(a => a.AttributeType.FullName == RpcAttribute);
                    if (rpc == null || !method.HasBody || IsWoven(method))
                        continue;
                    if (method.IsStatic || method.ReturnType.MetadataType != MetadataType.Void)
                        throw new InvalidOperationException($"[Rpc] {method.FullName} must be a void instance method");
                    Weave(method, RouteMethod(module, rpc.AttributeType.Scope));
                    woven++;
                }
                if (woven > 0)
                {
                    // Write to memory first so a failure never leaves a truncated assembly behind.
                    var dll = new MemoryStream();
                    var symbolStream = new MemoryStream();
                    assembly.Write(dll, new WriterParameters
                    {
                        WriteSymbols = symbols, SymbolStream = symbols ? symbolStream : null,
                        SymbolWriterProvider = symbols ? new PortablePdbWriterProvider() : null,
                    });
                    File.WriteAllBytes(path, dll.ToArray());
                    if (symbols)
                        File.WriteAllBytes(pdb, symbolStream.ToArray());
                }
                Console.WriteLine($"RpcWeaver: {woven} RPC method(s) woven in {Path.GetFileName(path)}");
            }
            return 0;
        }

        static bool IsWoven(MethodDefinition method) =>
            method.Body.Instructions.Any(i => i.Operand is MethodReference m && m.Name == "Route" && m.DeclaringType.FullName == Router);

        /// Builds `bool RpcRouter.Route(NetworkBehaviour, RuntimeMethodHandle, object[])` in the stand-in's scope by hand.
        static MethodReference RouteMethod(ModuleDefinition module, IMetadataScope standIn)
        {
            var router = new TypeReference("Unity.Netcode", "RpcRouter", module, standIn);
            var behaviour = new TypeReference("Unity.Netcode", "NetworkBehaviour", module, standIn);
            var handle = new TypeReference("System", "RuntimeMethodHandle", module, module.TypeSystem.CoreLibrary, true);
            var route = new MethodReference("Route", module.TypeSystem.Boolean, router) { HasThis = false };
            route.Parameters.Add(new ParameterDefinition(behaviour));
            route.Parameters.Add(new ParameterDefinition(handle));
            route.Parameters.Add(new ParameterDefinition(new ArrayType(module.TypeSystem.Object)));
            return route;
        }

        static void Weave(MethodDefinition method, MethodReference route)
        {
            MethodBody body = method.Body;
            ILProcessor il = body.GetILProcessor();
            Instruction first = body.Instructions[0];
            // The call's arguments are boxed into an object array and handed with the method's
            // token to RpcRouter.Route. Netcode's own generated code instead writes each argument
            // into a FastBufferWriter and sends it as a message.
            var code = new System.Collections.Generic.List<Instruction>
            {
                il.Create(OpCodes.Ldarg_0),
                il.Create(OpCodes.Ldtoken, method),
                il.Create(OpCodes.Ldc_I4, method.Parameters.Count),
                il.Create(OpCodes.Newarr, method.Module.TypeSystem.Object),
            };
            foreach (ParameterDefinition p in method.Parameters)
            {
                code.Add(il.Create(OpCodes.Dup));
                code.Add(il.Create(OpCodes.Ldc_I4, p.Index));
                code.Add(il.Create(OpCodes.Ldarg, p));
                if (p.ParameterType.IsByReference || p.ParameterType.IsGenericParameter)
                    throw new InvalidOperationException($"[Rpc] {method.FullName}: unsupported parameter {p.Name}");
                if (p.ParameterType.IsValueType)
                    code.Add(il.Create(OpCodes.Box, p.ParameterType));
                code.Add(il.Create(OpCodes.Stelem_Ref));
            }
            code.Add(il.Create(OpCodes.Call, route));
            code.Add(il.Create(OpCodes.Brtrue, first));
            code.Add(il.Create(OpCodes.Ret));
            foreach (Instruction i in code)
                il.InsertBefore(first, i);

            // Keep the debug info whole: the prologue maps to the method's first line, scopes start at 0.
            MethodDebugInformation debug = method.DebugInformation;
            SequencePoint point = debug.HasSequencePoints ? debug.SequencePoints[0] : null;
            if (point != null)
                debug.SequencePoints.Insert(0, new SequencePoint(code[0], point.Document)
                {
                    StartLine = point.StartLine, StartColumn = point.StartColumn, EndLine = point.EndLine, EndColumn = point.EndColumn,
                });
            if (debug.Scope != null)
                debug.Scope.Start = new InstructionOffset(code[0]);
        }
    }
}

/*
 * Compiles one C# source string into an in-memory library assembly with Roslyn, giving each call a
 * fresh random assembly name and the shared ScriptReferences set. The mode decides what happens
 * after emitting: Diagnostics only returns the emit result, Release loads the assembly from bytes,
 * and Debug also writes the source to a temp file and emits a portable PDB with the source
 * embedded. Files written in Debug mode are collected and deleted when Dispose runs.
 */
using Welletec.Pilot.Common.Utils;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.Emit;
using Microsoft.CodeAnalysis.Text;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Reflection;

namespace Welletec.Pilot.Server.Core.ScriptCompiler
{
	public class CSharpCompiler : IDisposable
	{
		private const string DLL_EXTENSION = ".dll";
		private const string CS_EXTENSION = ".cs";
		private const string PDB_EXTENSION = ".pdb";

		private readonly string _sourcesDirectory;
		/// <summary>
		/// A concurrent bag, so concurrent Compile calls can register files; Dispose drains it.
		/// </summary>
		private readonly ConcurrentBag<string> _toDelete = new ConcurrentBag<string>();

		public CSharpCompiler(string sourcesDirectory)
		{
			_sourcesDirectory = sourcesDirectory;
		}

		public CompileResult Compile(string sourceCode, CompilerMode mode)
		{
			var encoding = System.Text.Encoding.UTF8;
			// The "N" format gives 32 hex digits with no hyphens, so each compilation gets a
			// distinct assembly name and temp .cs file name.
			var assemblyName = String.Format("Script_{0:N}", Guid.NewGuid());

			var outputDll = Path.ChangeExtension(assemblyName, DLL_EXTENSION);

			byte[] sourceBuffer = System.Text.Encoding.UTF8.GetBytes(sourceCode);
			// The SourceText is built from the same UTF-8 bytes with a SHA-1 checksum and is
			// marked as embeddable, which the Debug branch needs to put it into the PDB.
			var sourceText = SourceText.From(sourceBuffer, sourceBuffer.Length, encoding, SourceHashAlgorithm.Sha1, false, true);
			var sourceFilePath = Path.Combine(Path.GetTempPath(), Path.ChangeExtension(assemblyName, CS_EXTENSION));

			// The tree is re-created with an explicit path and encoding, so diagnostics and debug
			// info point at the temp .cs path.
			var sourceTree = CSharpSyntaxTree.Create((CSharpSyntaxNode)CSharpSyntaxTree.ParseText(sourceCode, path: sourceFilePath).GetRoot(), null, sourceFilePath, encoding);

			// Only Debug gets unoptimized code; Release and Diagnostics both compile optimized.
			var optimizationLevel = (mode == CompilerMode.Debug) ? OptimizationLevel.Debug : OptimizationLevel.Release;
			var options = new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary)
				.WithOptimizationLevel(optimizationLevel)
				.WithPlatform(Platform.AnyCpu);

			var compilation = CSharpCompilation.Create(outputDll, new[] { sourceTree }, ScriptReferences.All, options);

			switch (mode)
			{
				case CompilerMode.Diagnostics:
					using (var executableStream = new MemoryStream())
					{
						// The stream is discarded, so this mode only collects diagnostics and the
						// assembly is null.
						var result = compilation.Emit(executableStream);
						return new CompileResult(result, null);
					}
				case CompilerMode.Release:
					{
						using (var executableStream = new MemoryStream())
						{
							var result = compilation.Emit(executableStream);
							executableStream.Seek(0, SeekOrigin.Begin);
							// On a failed emit the assembly is null, and the caller has to look at
							// EmitResult for the diagnostics.
							var assembly = result.Success ? Assembly.Load(executableStream.ToArray()) : null;
							return new CompileResult(result, assembly);
						}
					}
				case CompilerMode.Debug:
					{
						using (var peStream = new MemoryStream())
						using (var pdbStream = new MemoryStream())
						{
							Directory.CreateDirectory(_sourcesDirectory);
							// The file is written at the same path the syntax tree and PDB refer
							// to, then queued for deletion on Dispose.
							File.WriteAllBytes(sourceFilePath, sourceBuffer);
							_toDelete.Add(sourceFilePath);

							// Requests a portable PDB named after the assembly, with UTF-8 as the
							// default source encoding.
							var options2 = new EmitOptions(false, DebugInformationFormat.PortablePdb, Path.ChangeExtension(assemblyName, PDB_EXTENSION), null, 0, 0, false, new SubsystemVersion(), null, false, true, default(ImmutableArray<InstrumentationKind>), null, System.Text.Encoding.UTF8, null);

							// Embedding the source in the PDB keeps script lines resolvable even
							// after the temp file has been deleted.
							var result = compilation.Emit(peStream, pdbStream, null, null, null, options2, null, null, new List<EmbeddedText>() { EmbeddedText.FromSource(sourceFilePath, sourceText) });

							peStream.Seek(0, SeekOrigin.Begin);
							pdbStream.Seek(0, SeekOrigin.Begin);
							// Loading the symbol bytes alongside the image lets stack traces map
							// back to script lines.
							var assembly = result.Success ? Assembly.Load(peStream.ToArray(), pdbStream.ToArray()) : null;
							return new CompileResult(result, assembly);
						}
					}
				default:
					throw new NotSupportedException(mode.ToString());
			}
		}

		public void Dispose()
		{
			string file;
			// TryTake empties the bag, so a second Dispose finds nothing left to delete.
			while (_toDelete.TryTake(out file))
			{
				FileHelper.DeleteFile(file);
			}
		}
	}
}

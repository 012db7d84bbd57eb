using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace MiroNor.Common.Reflection
{
	/// <summary>
	/// Resolves a request from &lt;name&gt;.dll or &lt;name&gt;.exe in one directory and loads the
	/// file with Assembly.LoadFile.
	/// </summary>
	public sealed class DirectoryAssemblyResolver : IAssemblyResolver, IEquatable<DirectoryAssemblyResolver>
	{
		public DirectoryAssemblyResolver(string directory)
		{
			if (directory == null)
				throw new ArgumentNullException(nameof(directory));

			_directory = directory;
		}

		/// <summary>
		/// Creates a resolver that checks for assemblies in the same
		/// directory as <paramref name="assembly"/>.
		/// </summary>
		public static DirectoryAssemblyResolver For(Assembly assembly)
		{
			if (assembly == null)
				throw new ArgumentNullException(nameof(assembly));

			return new DirectoryAssemblyResolver(Path.GetDirectoryName(assembly.Location));
		}

		/// <summary>
		/// A resolver that resolves all assemblies in the same
		/// directory as the executing module.
		/// </summary>
		public static DirectoryAssemblyResolver ExecutingAssembly => For(Assembly.GetExecutingAssembly());

		/// <summary>
		/// A resolver that resolves all assemblies in the same
		/// directory as the calling module.
		/// </summary>
		public static DirectoryAssemblyResolver CallingAssembly => For(Assembly.GetCallingAssembly());

		/// <inheritdoc/>
		public IAssemblyResolveCandidate TryResolve(AppDomain domain, AssemblyName request)
		{
			// The path is built from the simple name only, so version plays no part until IsMatch.
			// Dynamic assemblies are skipped below because reading their Location throws.
			var basePath = Path.Combine(_directory, request.Name);

			//if there is already any assembly copy loaded into the domain, don't load another one.
			if (domain.GetAssemblies().Any(assembly => !assembly.IsDynamic && (string.Equals(assembly.Location, basePath + ".dll", StringComparison.OrdinalIgnoreCase) || string.Equals(assembly.Location, basePath + ".exe", StringComparison.OrdinalIgnoreCase))))
				return null;

			// A .dll is preferred over an .exe when both exist.
			var path = TryFindAssemblyFile(basePath);
			if (path == null)
				return null;

			// Reads only the file's metadata, without loading it. A file that is not an assembly
			// throws here, and AssemblyResolver.TryResolve turns that into no candidate.
			var requestedName = AssemblyName.GetAssemblyName(path);

			return requestedName != null && AssemblyResolver.IsMatch(request, requestedName)
				? new Candidate(path)
				: null;
		}

		static string TryFindAssemblyFile(string path)
		{
			var dllPath = path + ".dll";
			if (File.Exists(dllPath))
				return dllPath;

			var exePath = path + ".exe";
			if (File.Exists(exePath))
				return exePath;

			return null;
		}

		/// <inheritdoc/>
		public bool Equals(DirectoryAssemblyResolver other)
		{
			// Directories compare ordinally and case-sensitively. Together with GetHashCode, this
			// lets Register skip a repeated directory.
			return other != null && _directory == other._directory;
		}

		/// <inheritdoc/>
		public override bool Equals(object obj)
		{
			return Equals(obj as DirectoryAssemblyResolver);
		}

		/// <inheritdoc/>
		public override int GetHashCode()
		{
			return _directory.GetHashCode();
		}

		sealed class Candidate : IAssemblyResolveCandidate
		{
			public Candidate(string path)
			{
				_path = path;
			}

			/// <summary>
			/// The file's metadata is read again on every access.
			/// </summary>
			public AssemblyName Name => AssemblyName.GetAssemblyName(_path);

			public Assembly GetAssembly()
			{
				return Assembly.LoadFile(_path);
			}

			readonly string _path;
		}

		readonly string _directory;
	}
}

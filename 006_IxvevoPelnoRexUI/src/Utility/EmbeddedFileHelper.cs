using System;
using System.Linq;
using System.IO;
using System.Reflection;

namespace Ixvevo.PelnoRex.UI.Utility
{
	/// <summary>
	/// Resource names are built as assembly name + "." + fileName. Folders must therefore be
	/// written with dots, so "Images.Logo.png" in assembly "Foo" is looked up as
	/// "Foo.Images.Logo.png".
	/// </summary>
	public static class EmbeddedFileHelper
	{
		/// <summary>
		/// Reads the embedded file specified in the given assembly and returns it as a stream.
		/// </summary>
		/// <param name="assemblyName">Name of the assembly.</param>
		/// <param name="fileName">Name of the file.</param>
		/// <returns>A stream of the embedded file</returns>
		public static Stream GetEmbeddedFile(string assemblyName, string fileName)
		{
			// Every failure, including a failed load or a missing resource, is rethrown as a plain
			// Exception whose message starts with the assembly name. The original exception type
			// is not kept.
			try
			{
				Assembly asm = Assembly.Load(assemblyName);
				Stream stream = asm.GetManifestResourceStream(assemblyName + "." + fileName);
				if (stream == null)
					throw new Exception("Could not locate embedded resource '" + fileName + "' in assembly '" + assemblyName + "'");
				return stream;
			}
			catch (Exception ex)
			{
				throw new Exception(assemblyName + ": " + ex.Message);
			}
		}

		/// <summary>
		/// Gets the embedded file from the specified assembly.
		/// </summary>
		/// <param name="assembly">The assembly.</param>
		/// <param name="fileName">Name of the file.</param>
		/// <returns>A stream of the embedded file</returns>
		public static Stream GetEmbeddedFile(Assembly assembly, string fileName)
		{
			// Only the simple name is passed on, so the assembly is loaded again by that name.
			string asmName = assembly.GetName().Name;
			return GetEmbeddedFile(asmName, fileName);
		}

		/// <summary>
		/// Gets the embedded file of the specified type.
		/// </summary>
		/// <param name="type">The type.</param>
		/// <param name="fileName">Name of the file.</param>
		/// <returns>A stream of the embedded file</returns>
		public static Stream GetEmbeddedFile(Type type, string fileName)
		{
			string asmName = type.Assembly.GetName().Name;
			return GetEmbeddedFile(asmName, fileName);
		}

		/// <summary>
		/// Reads the embedded file specified in the executing assembly and returns it as a stream.
		/// </summary>
		/// <param name="fileName">Name of the file.</param>
		/// <returns>A stream of the embedded file</returns>
		public static Stream GetEmbeddedFile(string fileName)
		{
			try
			{
				var asm = System.Reflection.Assembly.GetExecutingAssembly();
                // The prefix is fixed, so only resources under this namespace in the assembly
                // holding this code are found.
                Stream stream = asm.GetManifestResourceStream("Ixvevo.PelnoRex.UI." + fileName);
				if (stream == null)
					throw new Exception("Could not locate embedded resource '" + fileName + "' in assembly 'Ixvevo.PelnoRex.UI'");
				return stream;
			}
			catch (Exception ex)
			{
                throw new Exception("Ixvevo.PelnoRex.UI: " + ex.Message);
			}
		}

		/// <summary>
		/// Writes the specified stream to a file.
		/// </summary>
		/// <param name="stream">The stream.</param>
		/// <param name="filename">The filename.</param>
		public static void WriteStreamToFile(Stream stream, string filename)
		{
			// Copies the bytes as they are, so a binary file is written unchanged. FileMode.Create
			// overwrites an existing file. The caller's stream is closed afterwards.
			using (FileStream outputStream = new FileStream(filename, FileMode.Create))
			{
				stream.CopyTo(outputStream);
				stream.Close();
			}
		}
	}
}

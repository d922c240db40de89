/*
 * Resolves a type from a "TypeName" or "TypeName, AssemblyName" string and creates an instance
 * through its parameterless constructor, after checking it against a required base type or
 * interface. Failures are reported as ArgumentException.
 */
using System;
using System.Reflection;

namespace Draviria.VisualStudio.Knit.Components
{
	public static class ActivationHelper
	{
		private static Type loadType(string typeAssemblyName)
		{
			string typeName;
			Assembly typeAssembly;
			// Only the first comma splits the string. For example, "A.B, Lib, Version=1.0" gives
			// type "A.B" and assembly string "Lib, Version=1.0", which Assembly.Load takes as a
			// full display name. With no comma, the type is looked up in this assembly.
			int firstComma = typeAssemblyName.IndexOf(',');
			if (firstComma < 0)
			{
				typeName = typeAssemblyName;
				typeAssembly = Assembly.GetExecutingAssembly();
			}
			else
			{
				typeName = typeAssemblyName.Substring(0, firstComma);
				string assemblyName = typeAssemblyName.Substring(firstComma + 1).Trim();
				typeAssembly = Assembly.Load(assemblyName);
				if (typeAssembly == null)
					throw new ArgumentException(string.Format("Assembly \"{0}\" was not found.", typeAssemblyName));
			}
			Type type = typeAssembly.GetType(typeName, false);
			if (type == null)
				throw new ArgumentException(string.Format("Type \"{0}\" was not found in assembly \"{1}\".", typeName, typeAssembly.FullName));
			return type;
		}


		public static T CreateInstance<T>(string typeAssemblyName)
		{
			Type type = loadType(typeAssemblyName);
			if (type == null)
				return default(T);

			// The check comes before construction, so a type of the wrong kind is rejected without
			// running its constructor.
			if (!typeof(T).IsAssignableFrom(type))
				throw new ArgumentException(string.Format("The type specified by: \"{0}\" does not derive from or implement: {1}", typeAssemblyName, typeof(T)));
			try
			{
				return (T)Activator.CreateInstance(type);
			}
			catch (Exception ex)
			{
				throw new ArgumentException(string.Format("The type specified by: \"{0}\" could not be instantiated: {1}", typeAssemblyName, ex.Message));
			}
		}

		public static T CreateInstance<T>()
		{
			try
			{
				return (T)Activator.CreateInstance(typeof(T));
			}
			catch (Exception ex)
			{
				throw new ArgumentException(string.Format("The type specified by: \"{0}\" could not be instantiated: {1}", typeof(T), ex.Message));
			}
		}
	}
}

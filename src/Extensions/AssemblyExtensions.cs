/*
 * Extension methods that read descriptive metadata from an assembly's attributes. Each one goes
 * through GetAttributeValue, which returns the value of the first matching attribute or a default.
 */
namespace EvteBex.Extensions
{
	using System;
	using System.IO;
	using System.Reflection;

	internal static class AssemblyExtensions
	{
		/// <summary>
		/// Falls back to the file name without its extension, taken from CodeBase, when the
		/// assembly has no AssemblyTitleAttribute. An empty Title on the attribute is still
		/// returned as it is.
		/// </summary>
		public static string ProductTitle(this Assembly assembly)
		{
			var fallbackTitle = Path.GetFileNameWithoutExtension(assembly.CodeBase);
			return assembly.GetAttributeValue<AssemblyTitleAttribute>(x => x.Title, fallbackTitle);
		}

		public static string Version(this Assembly assembly)
		{
			var versionAssembly = assembly.GetName().Version;
			if (versionAssembly != null)
				return versionAssembly.ToString();
			return "1.0.0.0";
		}

		public static string Description(this Assembly assembly)
		{
			return assembly.GetAttributeValue<AssemblyDescriptionAttribute>(x => x.Description);
		}

		public static string Product(this Assembly assembly)
		{
			return assembly.GetAttributeValue<AssemblyProductAttribute>(x => x.Product);
		}

		public static string Copyright(this Assembly assembly)
		{
			return assembly.GetAttributeValue<AssemblyCopyrightAttribute>(x => x.Copyright);
		}

		public static string Company(this Assembly assembly)
		{
			return assembly.GetAttributeValue<AssemblyCompanyAttribute>(x => x.Company);
		}

		internal static string GetAttributeValue<TAttr>(this Assembly assembly, Func<TAttr, string> resolveFunc, string defaultResult = null)
			where TAttr : Attribute
		{
			var attributes = assembly.GetCustomAttributes(typeof(TAttr), false);
			if (attributes.Length > 0)
				return resolveFunc((TAttr)attributes[0]);
			return defaultResult;
		}
	}
}

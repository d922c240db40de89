/*
 * Groups the fixed strings Knit uses as property keys, file names and paths, XML element and
 * attribute names, and counter labels into nested static classes. Each value is written once and
 * referred to by a qualified name such as KConstants.SkeinDocument.Elements.Skein. Because these
 * are const, their values are compiled into each caller, so callers in other assemblies keep an
 * old value until they are rebuilt.
 */
using System;

namespace Draviria.VisualStudio.Knit.Interface
{
  /// <summary> This class contains constant strings used in Knit processing </summary>
	public static class KConstants
	{
    public static class Configuration
    {
      public const string OutputPath = "OutputPath";
    }

    public static class Project
    {
      public const string OutputFileName = "OutputFileName";
      public const string AssemblyGuid = "AssemblyGuid";
      public const string AssemblyVersion = "AssemblyVersion";
      public const string AssemblyFileVersion = "AssemblyFileVersion";
      public const string AssemblyName = "AssemblyName";
      public const string SignAssembly = "SignAssembly";
      public const string LocalPath = "LocalPath";
    }

		public static class Knit
		{
			/// <summary>
			/// A bare file name, unlike the path values below, which carry leading separators.
			/// </summary>
			public const string SkeinFilename = "skein.xml";
			public const string KindUnknown = "unknown";
			/// <summary>
			/// These begin with a backslash, so plain concatenation onto a directory string with no
			/// trailing separator gives a full path; e.g. "C:\Work" plus KnitDefinitionPath gives
			/// "C:\Work\Knit\knit.xml".
			/// </summary>
			public const string KnitPath = "\\Knit";
			public const string KnitDefinitionPath = "\\Knit\\knit.xml";
			public const string PatternPath = "\\Knit\\Patterns";
      /// <summary>
      /// Manifest resource names are the default namespace, folder path and file name joined by
      /// dots, so moving or renaming the embedded file, or changing that namespace, changes this
      /// string.
      /// </summary>
      public const string DefaultKnitDefinitionResourceName = "Draviria.VisualStudio.Knit.Knit.BuiltInKnit.xml";
		}

		public static class Script
		{
			public const string CSharp = "C#";
		}

		/// <summary>
		/// XML names are case-sensitive, so these must match the skein document exactly, including
		/// hyphens as in "member-property" and "step-outputs".
		/// </summary>
		public static class SkeinDocument
		{
      public static class Elements
      {
        public const string Skein = "skein";
        public const string Solution = "solution";
        public const string File = "file";
        public const string Assembly = "assembly";
        public const string Folder = "folder";
        public const string Properties = "properties";
        public const string Property = "property";
        public const string Attribute = "attribute";
        public const string Type = "type";
        public const string MemberProperty = "member-property";
        public const string MemberMethod = "member-method";
        public const string Project = "project";
        public const string Global = "global";
        public const string Outputs = "outputs";
        public const string StepOutput = "step-outputs";
        public const string Output = "output";
        public const string Options = "options";
        public const string Option = "option";
        public const string Parameters = "parameters";
        public const string Parameter = "parameter";
      }

      public static class Attributes
      {
        public const string Name = "name";
        public const string FullName = "full-name";
        /// <summary>
        /// The lower-case, hyphenated string values differ from the PascalCase field names, so
        /// search by the string value when tracing a name found in a skein file.
        /// </summary>
        public const string FromStep = "from-step";
        public const string Namespace = "namespace";
        public const string UniqueName = "unique-name";
        public const string Kind = "kind";
        public const string Type = "type";
        public const string BaseType = "base-type";
        public const string PropertyType = "property-type";
        public const string Path = "path";
        public const string Location = "location";
        public const string Deploy = "deploy";
        public const string Version = "version";
        public const string Culture = "culture";
        public const string PublicKeyToken = "public-key-token";
        public const string ReturnType = "return-type";
        public const string In = "in";
        public const string Out = "out";
        public const string Lcid = "lcid";
        public const string Optional = "optional";
        public const string DefaultValue = "default-value";        
      }
		}

		public static class Outputs
		{
			public const string Disposition = "disposition";
		}

    /// <summary>
    /// These are readable labels rather than identifiers; when used as Stat names, Stat.ToString
    /// prints them as given, e.g. "Solution: Total Projects = 3".
    /// </summary>
    public static class Stats
    {
      public const string TotalOfProjects = "Total Projects";
      public const string NumberOfFiles = "Number Of Files";
      public const string NumberOfFolders = "Number Of Folders Processed";
      public const string TotalFilesProcessed = "Total Files Processed";
      public const string TotalFoldersProcessed = "Total Folders Processed";
      public const string TotalFilesCreated = "Total Files Created";
      public const string TotalFilesUpdated = "Total Files Updated";
      public const string NumberOfPropertiesProcessed = "Number Of Properties Processed";
      public const string NumberOfMethodsProcessed = "Number Of Methods Processed";
      public const string TotalAssembliesProcessed = "Total Assemblies Processed";
      public const string NumberOfTypesProcessed = "Number Of Types Processed";

      /// <summary>
      /// When these are used as StatManager scopes, they are matched by plain string equality, so a
      /// stat must use exactly one of these values for Reset(scope) and ToString(scope) to include
      /// it.
      /// </summary>
      public static class Scope
      {
        public const string Solution = "Solution";
        public const string Project = "Project";
        public const string Assembly = "Assembly";
      }
    }
  }
}

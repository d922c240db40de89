using System;
using System.Windows.Forms;
using EnvDTE;

namespace Draviria.VisualStudio.Knit.Components
{
	/// <summary>
	/// Summary description for Options.
	/// </summary>
	public class Options
	{
		/// <summary>
		/// Every solution global key carries this prefix; makeGlobalKey adds it only when it is
		/// missing.
		/// </summary>
		public const string GLOBAL_Prefix = "Knit_";
		public const string GLOBAL_SolutionID = GLOBAL_Prefix + "SolutionID";
		public const string GLOBAL_AutoSaveFiles = GLOBAL_Prefix + "AutoSaveFiles";
		public const string GLOBAL_CreateSkeinFile = GLOBAL_Prefix + "CreateSkeinFile";
		public const string GLOBAL_Pattern = GLOBAL_Prefix + "Pattern";

		private EnvDTE.Globals m_globals;

		/// <summary>
		/// Initializes a new instance of the <see cref="Options"/> class.
		/// </summary>
		/// <param name="globals">The globals.</param>
		public Options(EnvDTE.Globals globals)
		{
			m_globals = globals;
		}

		/// <summary>
		/// Makes the global key.
		/// Returns a VS9 compliant with prefix global variable name
		/// </summary>
		/// <param name="name">The name.</param>
		/// <returns></returns>
        public string makeGlobalKey(string name)
        {
			// Spaces are rejected because EnvDTE global variable names cannot contain them.
			if (String.IsNullOrEmpty(name))
				throw new ArgumentNullException("name");
            if (name.Contains(" "))
				throw new ArgumentException("Cannot contain spaces", "name");
            if (name.StartsWith(GLOBAL_Prefix))
                return name;
            return GLOBAL_Prefix + name;
        }

        /// <summary>
        /// Values are stored as strings; bools become "True" or "False", which read back correctly
        /// through ChangeType.
        /// </summary>
        private void setValue<T>(string globalName, T value)
        {
            m_globals.set_VariableValue(globalName, Convert.ChangeType(value, typeof(string)));
        }

        /// <summary>
        /// A missing variable or a failed conversion returns defaultValue, so a corrupted setting
        /// silently falls back.
        /// </summary>
        private T getValue<T>(string globalName, T defaultValue)
        {
            try
            {
                if (m_globals.get_VariableExists(globalName))
                {
                    string value = m_globals.get_VariableValue(globalName) as string;
                    return (T)Convert.ChangeType(value, typeof(T));
                }
                return defaultValue;
            }
            catch
            {
                return defaultValue;
            }
        }

        public void SetPersistent(string optionName, bool persist)
        {
			// Persisting makes the value saved with the solution; the indexer setter never calls
			// this, so those values last only for the session unless persisted separately.
			m_globals.set_VariablePersists(makeGlobalKey(optionName), persist);
        }

		/// <summary>
		/// Gets or sets the <see cref="System.String"/> with the specified option name.
		/// </summary>
		public string this[string optionName]
		{
			get { return getValue<string>(makeGlobalKey(optionName), null); }
            set { setValue(makeGlobalKey(optionName), value); }
		}


        /// <summary>
        /// Gets or sets the solution ID.
        /// </summary>
        /// <value>The solution ID.</value>
        public Guid SolutionID
        {
            get
            {
                try
                {
                    // Unparseable stored text gives Guid.Empty rather than an exception.
                    return new Guid(getValue<string>(GLOBAL_SolutionID, Guid.Empty.ToString()));
                }
				catch
                {
                    return Guid.Empty;
                }
            }
            set
            {
                setValue(GLOBAL_SolutionID, value.ToString());
                SetPersistent(GLOBAL_SolutionID, true);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [auto save files].
        /// </summary>
        /// <value><c>true</c> if [auto save files]; otherwise, <c>false</c>.</value>
        public bool AutoSaveFiles
        {
            get { return getValue<bool>(GLOBAL_AutoSaveFiles, true); }
            set
            {
                setValue(GLOBAL_AutoSaveFiles, value);
                SetPersistent(GLOBAL_AutoSaveFiles, true);
            }
        }

        /// <summary>
        /// Gets or sets the pattern.
        /// </summary>
        /// <value>The pattern.</value>
        public string Pattern
        {
            get { return getValue<string>(GLOBAL_Pattern, null); }
            set
            {
                setValue(GLOBAL_Pattern, value);
                SetPersistent(GLOBAL_Pattern, true);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [create skein file only].
        /// </summary>
        /// <value><c>true</c> if [create skein file only]; otherwise, <c>false</c>.</value>
        public bool CreateSkeinFile
        {
            get { return getValue<bool>(GLOBAL_CreateSkeinFile, true); }
            set
            {
                setValue(GLOBAL_CreateSkeinFile, value);
                SetPersistent(GLOBAL_CreateSkeinFile, true);
            }
        }
	}
}

using System;
using System.Collections.Generic;
using System.Text;

namespace Draviria.VisualStudio.Knit.Components
{
  /// <summary> Expander for property style macros </summary>
  /// <remarks>
  ///   <para>
  ///     This class is used to expand property style macros in
  ///     string values. Macros have the format $(macroName)
  ///     and are recursively expanded with substitution of the
  ///     value of the specified paramter in its place.
  ///   </para>
  /// </remarks>
  internal class MacroExpander
  {
    #region Constants

    /// <summary>
    /// Default markers give $(name). For example, "a$(x)b" with x = "1" becomes "a1b".
    /// </summary>
    private const string DEFAULT_MACRO_PREFIX = "$(";
    private const string DEFAULT_MACRO_SUFFIX = ")";
    /// <summary>
    /// Open and close characters pair by position, so '(' goes with ')' and a quote closes with the
    /// same quote. The two strings must have equal length.
    /// </summary>
    private const string DEFAULT_BALANCED_OPEN = "([{\"\'";
    private const string DEFAULT_BALANCED_CLOSE = ")]}\"\'";

    #endregion

    #region Events

    /// <summary> This is fired to expand unknown macros </summary>
    /// <remarks>
    ///   <para>
    ///     The handler must fill in the expansion attribute of
    ///     the event args and clear the cancel if the expansion
    ///     is successful, otherwise leave the cancel flag set.
    ///   </para>
    /// </remarks>
    public event EventHandler<MacroExpanderEventArgs> UnknownMacro;

    #endregion

    #region Fields

    /// <summary> The string that begins a macro (defaults to "$(") </summary>
    string m_macroPrefix;

    /// <summary> The string that ends a macro (default to ")" </summary>
    string m_macroSuffix;

    /// <summary> The set of characters that start a balanced sequence (default to "([{\"\'") </summary>
    string m_balancedOpen;

    /// <summary> The set of characters that close a balanced sequence (like m_balancedOpen)</summary>
    string m_balancedClose;

    /// <summary> A set of name-values of macros that we know </summary>
    Dictionary<string, string> m_parameters;

    #endregion

    #region Constructors

    /// <summary> Initialize a new instance </summary>
    /// <remarks>
    ///   <para>
    ///     Uses the default opening and closing macro sequences ($( and ))
    ///     and the given macro table.
    ///   </para>
    /// </remarks>
    public MacroExpander(Dictionary<string, string> parameters)
    {
      m_macroPrefix = DEFAULT_MACRO_PREFIX;
      m_macroSuffix = DEFAULT_MACRO_SUFFIX;
      m_balancedOpen = DEFAULT_BALANCED_OPEN;
      m_balancedClose = DEFAULT_BALANCED_CLOSE;
      // A null table is allowed. Every lookup then goes straight to UnknownMacro.
      m_parameters = parameters; // may be null
    }

    ///<summary>Initialize a new instance with an empty parameter table </summary>
    /// <remarks>
    ///   <para>
    ///     Uses the default opening and closing macro sequences ($( and ))
    ///     and an empty macro table.
    ///   </para>
    /// </remarks>
    public MacroExpander() : this(new Dictionary<string, string>()) {}

    #endregion

    #region Properties

    /// <summary> Get/and or Set the macro opening sequence </summary>
    public string MacroPrefix
    {
      get { return m_macroPrefix; }
      set { m_macroPrefix = value; }
    }

    /// <summary> Get/and or Set the macro closing sequence </summary>
    public string MacroSuffix
    {
      get { return m_macroSuffix; }
      set { m_macroSuffix = value; }
    }

    /// <summary> Get/Set the set of characters that open balanced expression sequences </summary>
    public string BalancedOpen
    {
      get { return m_balancedOpen; }
      set { m_balancedOpen = value; }
    }

    /// <summary> Get/Set the set of characters that close balanced expression sequences </summary>
    public string BalancedClose
    {
      get { return m_balancedClose; }
      set { m_balancedClose = value; }
    }

    #endregion

    #region Methods

    // expandMacro -- expand a property look-up
    /// <summary> Look up a property in the current property table </summary>
    /// <remarks>
    ///   <para>
    ///     If the property is not defined in the current property
    ///     table, it is passed through the 'UnknownMacro' event
    ///     handler to provide an opportunity for the client to
    ///     fill in a value. This allows the client to defer the
    ///     resolution of some properties.
    ///   </para>
    /// </remarks>
    private string expandMacro(string macroName)
    {
      // look the property up in the local locals table
      string expansion = null;

      // The table takes precedence over the event. A table entry whose value is null is returned
      // as null, which callers treat as undefined.
      if (m_parameters != null && m_parameters.TryGetValue(macroName, out expansion) == true)
      {
        return expansion;
      }
      else
      {
        #region Expansion not found. Fire to unknown macro handler

        // null the macro expansion
        expansion = null;

        // call the handler for all unknown macros
        if (UnknownMacro != null)
        {
          // The expansion starts as null, so a handler that sets nothing leaves the macro
          // undefined.
          MacroExpanderEventArgs args = new MacroExpanderEventArgs(macroName, null);
          UnknownMacro(this, args);
          expansion = args.Expansion;
        }

        return expansion;

        #endregion
      }
    }

    // parseBalance -- parse a balanced character expression
    /// <summary> Parse a balanced character expression </summary>
    /// <remarks>
    ///   <para>
    ///     This parses an expression between balanced characters (such
    ///     as "..." and [...]) to pass over sequences inside the macro
    ///     that might appear to close the macro.
    ///   </para>
    /// </remarks>
    private void parseBalance(string source, ref int i, char open, char close)
    {
      // i points just past the opening character. The scan recurses for nested pairs, so "a[b(c)]"
      // is skipped as one unit.
      int j = i;

      // scan to the closing character or to end of source (invalid expression)
      while (i < source.Length)
      {
        char c = source[i++];

        // test for closing character
        if (c == close)
          return;

        // test for new balanced open character
        int k = m_balancedOpen.IndexOf(c);

        // When the open character is also its own close, as with quotes, the close test above
        // matches first, so quotes do not nest.
        if (k >= 0)
          parseBalance(source, ref i, c, m_balancedClose[k]);
      }

      // the end of the source has been reached (assume an unbalanced expression)
      i = j;
    }

    // parseMacro -- parse a potential macro
    /// <summary> Parse a potential macro </summary>
    /// <remarks>
    ///   <para>
    ///     Assumes expression has begun in the source with an open
    ///     macro sequence and attempts to parse the macro expression
    ///     from the source, expand it, and return it.
    ///   </para>
    /// </remarks>
    private string parseMacro(string source, ref int i)
    {
      // start the scan after the open macro sequence
      int j = i;

      // current position within the close macro sequence
      int c = 0;

      // for all characters in the source starting after
      // the open sequence
      while (i < source.Length)
      {
        // get the next character in the source
        char n = source[i++];

        // test for and process balanced expressions
        int k = m_balancedOpen.IndexOf(n);

        // Balanced text inside a name is stepped over, so in "$(a(b)c)" the inner ')' does not end
        // the macro and the name is "a(b)c".
        if (k >= 0)
        {
          // create a nested scan expression for the
          // balanced characters
          parseBalance(source, ref i, n, m_balancedClose[k]);

          // reset suffix sequence scanner
          c = 0;
        }

        // test first character of close macro sequence, if matched,
        // enter strict sequential matching mode
        else if (n == m_macroSuffix[c])
        {
          // the next expected character in the close macro
          // sequence
          c += 1;

          // test for complete macro close sequence
          if (c >= m_macroSuffix.Length)
          {
            // found the end of the macro
            string macroName = source.Substring(j, i - j - m_macroSuffix.Length);

            // attempt to expand the macro
            string expansion = expandMacro(macroName);

            // The expansion goes into the output as is and is not scanned again for macros.
            if (expansion != null)
              return expansion;

            // stop looking for the close sequence - our assumption about
            // the macro has failed
            break;
          }
        }
        else
        {
          // reset for another try at finding the start of the close sequence
          c = 0;
        }
      }

      // we didn't find a matching close sequence or the macro was not
      // defined, go back to the open sequence and continue
      i = j;
      // i goes back to just after the open sequence, so the name text is copied literally. For
      // example, an undefined "$(y)" comes out as "$(y)".
      return null;
    }

    // expand -- expand macros
    /// <summary> Expand all macros within the given source </summary>
    /// <remarks>
    ///   <para>
    ///     Expands macros into their referents to return the value
    ///     of the macro. Macros a text replacement constructs, they
    ///     do not provide any storage of values.
    ///   </para>
    ///   
    ///   <para>
    ///     Unknown or undefined macros are passed through the
    ///     unknownMacro event as an opportunity to expand them.
    ///   </para>
    /// </remarks>
    public string Expand(string source)
    {
      // Null in, null out. An empty string gives an empty string.
      if (source == null)
        return null;

      StringBuilder result = new StringBuilder();
      // c counts how many characters of the open sequence have matched so far.
      int c=0, i=0;

      // for all characters in the source string
      while (i < source.Length)
      {
        // get the next character
        char ch = source[i++];

        // detect the open macro sequence
        if (ch == m_macroPrefix[c])
        {
          // the next expected character in the open
          // macro sequence
          c += 1;

          // test for detection of the opening macro sequence
          if (c >= m_macroPrefix.Length)
          {
            // test a potential macro name
            string macroExpansion = parseMacro(source, ref i);

            // When expansion fails, only the prefix is written here; the name that follows is
            // copied on later passes of the loop.
            if (macroExpansion == null)
            {
              // copy the macro start to the output string
              // because macroExpansion was not successful
              result.Append(m_macroPrefix);
            }
            else
            {
              // append the macro expansion to the output
              result.Append(macroExpansion);
            }

            // reset open macro sequence finite-state-mechanism
            c = 0;
          }
        }
        else
        {
          // copy the part of the open sequence that turned out not to start a macro
          result.Append(m_macroPrefix, 0, c);
          // The character that broke a match is tested again as the start of a new open sequence.
          if (c > 0)
            i--;
          else
            result.Append(ch);
          c = 0;
        }
      }

      // copy a trailing partial open sequence
      result.Append(m_macroPrefix, 0, c);

      return result.ToString();
    }

    ///<summary>Expand all macros mentioned in the source</summary>
    /// <remarks>
    ///   <para>
    ///     This method temporary substitutes the parameters specified
    ///     for the rule parameters for execution of this rule.
    ///   </para>
    /// </remarks>
    public string Expand(string source, Dictionary<string, string> parameters)
    {
      Dictionary<string, string> saveParameters = m_parameters;

      try
      {
        // The swap is undone in finally, even when an UnknownMacro handler throws.
        m_parameters = parameters;
        return Expand(source);
      }
      finally
      {
        m_parameters = saveParameters;
      }
    }

    #endregion
  }
}

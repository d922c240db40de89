/*
 * Keeps numeric counters grouped by scope and name. Define creates a Stat and stores it in a
 * dictionary keyed by the Stat itself, whose equality compares only scope and name, so the indexer
 * can find it with a throwaway Stat(scope, name) key. Increment, Decrement, Reset and ToString by
 * scope and name all go through that indexer. The dictionary only exists after the first Define,
 * so lookups before it, or after ClearAll, find nothing.
 */
using System;
using System.Collections.Generic;

namespace Draviria.VisualStudio.Knit.Components
{
  class StatManager
  {
    public class Stat
    {
      string m_scope;
      string m_name;
      string m_format;
      double m_value;
      double m_initialValue;

      internal Stat(string scope, string name, string format, double initialValue)
      {
        m_scope = scope;
        m_name = name;
        m_format = format;
        m_initialValue = initialValue;
        m_value = initialValue;
      }

      /// <summary>
      /// Builds a lookup key only: format stays null and both values stay 0, so its ToString reads
      /// like "Solution: Total Projects = 0".
      /// </summary>
      internal Stat(string scope, string name)
      {
        m_scope = scope;
        m_name = name;
      }

      public string Scope
      {
        get { return m_scope; }
      }

      public string Name
      {
        get { return m_name; }
      }

      public string Format
      {
        get { return m_format; }
      }

      public double InitialValue
      {
        get { return m_initialValue; }
      }

      public double Value
      {
        get { return m_value; }
      }

      public void Increment()
      {
        m_value += 1;
      }

      public void Decrement()
      {
        m_value -= 1;
      }

      public void Reset()
      {
        m_value = m_initialValue;
      }

      public override string ToString()
      {
        // With a format, only the value is formatted, so scope and name appear only if the format
        // text holds them; e.g. format "{0} files" with value 12 gives "12 files".
        if (m_format == null)
          return m_scope + ": " + m_name + " = " + m_value;
        else
          return string.Format(m_format, m_value);
      }

      public override bool Equals(object obj)
      {
        if (obj == this)
          return true;

        if (obj is Stat)
        {
          Stat o = obj as Stat;

          return object.Equals(m_scope, o.m_scope)
            && object.Equals(m_name, o.m_name);
        }

        return false;
      }

      /// <summary>
      /// Combines only scope and name, the same fields Equals compares, so equal Stats hash alike.
      /// </summary>
      public override int GetHashCode()
      {
        int hash = (m_scope != null) ? m_scope.GetHashCode() : 0;
        hash |= (m_name != null) ? m_name.GetHashCode() : 0;
        return hash;
      }
    }

    Dictionary<Stat, Stat> m_stats;

    public StatManager()
    {
      // empty
    }

    public void ClearAll()
    {
      // Drops every definition, not just the values; indexer calls then throw until Define runs
      // again.
      m_stats = null;
    }

    public void Reset()
    {
      if (m_stats != null)
      {
        foreach (KeyValuePair<Stat, Stat> kvp in m_stats)
          kvp.Value.Reset();
      }
    }

    public void Reset(string scope)
    {
      if (m_stats != null)
      {
        foreach (KeyValuePair<Stat, Stat> kvp in m_stats)
        {
          // Scopes compare by string equality, so a null scope resets only stats defined with a
          // null scope.
          if (kvp.Value.Scope == scope)
            kvp.Value.Reset();
        }
      }
    }

    public Stat this[string scope, string name]
    {
      get
      {
        Stat key = new Stat(scope, name);

        // Any failure here, whether a missing key or no table because nothing was defined,
        // surfaces as an ArgumentException naming the key.
        try
        {
          return m_stats[key];
        }
        catch
        {
          throw new ArgumentException(key.ToString() + " is not defined.");
        }
      }
    }

    public void Reset(string scope, string name)
    {
      this[scope, name].Reset();
    }

    public Stat Define(string scope, string name, string format, double initialValue)
    {
      if (m_stats == null)
        m_stats = new Dictionary<Stat, Stat>();

      Stat stat = new Stat(scope, name, format, initialValue);
      // Redefining the same scope and name replaces the stored Stat, so its count restarts from
      // the new initial value and references to the old Stat no longer reach the table.
      m_stats[stat] = stat;
      return stat;
    }

    public void Increment(string scope, string name)
    {
      this[scope, name].Increment();
    }

    public void Decrement(string scope, string name)
    {
      this[scope, name].Decrement();
    }

    public string ToString(string scope, string name)
    {
      return this[scope, name].ToString();
    }

    public string ToString(string scope)
    {
      string result = "";

      if (m_stats != null)
      {
        foreach (KeyValuePair<Stat, Stat> kvp in m_stats)
        {
          if (kvp.Value.Scope == scope)
          {
            // Entries join with a newline and no trailing one, in the dictionary's enumeration
            // order; an unknown scope yields an empty string.
            if (result.Length > 0)
              result += "\n";

            result += kvp.Value.ToString();
          }
        }
      }

      return result;
    }

    public override string ToString()
    {
      string result = "";

      if (m_stats != null)
      {
        foreach (KeyValuePair<Stat, Stat> kvp in m_stats)
        {
          if (result.Length > 0)
            result += "\n";

          result += kvp.Value.ToString();
        }
      }

      return result;
    }
  }
}

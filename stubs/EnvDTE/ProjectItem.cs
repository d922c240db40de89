// A stand-in for Visual Studio: project items, their documents and the text editor.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using EnvDTE80;

namespace EnvDTE
{
  /// <summary>
  /// Imitates project items, documents and the text editor over an in-memory StringBuilder, so
  /// edits reach the file only through Save.
  /// </summary>
  public class ProjectItems : List<ProjectItem>
  {
  }

  /// <summary> A folder or a file of a project. </summary>
  public class ProjectItem
  {
    private DTE2 m_dte;
    private string m_path;

    internal ProjectItem(DTE2 dte, string path, string kind, ProjectItems projectItems)
    {
      m_dte = dte;
      m_path = path;
      Kind = kind;
      ProjectItems = projectItems;
    }

    /// <summary> The folders and files under a folder, bin, obj and the project file left out. </summary>
    internal static ProjectItems Scan(DTE2 dte, string folder, string projectFile)
    {
      ProjectItems items = new ProjectItems();
      string[] folders = Directory.GetDirectories(folder);
      Array.Sort(folders, StringComparer.Ordinal);
      foreach (string subFolder in folders)
      {
        string name = Path.GetFileName(subFolder);
        if (name != "bin" && name != "obj")
          items.Add(new ProjectItem(dte, subFolder, Constants.vsProjectItemKindPhysicalFolder, Scan(dte, subFolder, projectFile)));
      }
      string[] files = Directory.GetFiles(folder);
      Array.Sort(files, StringComparer.Ordinal);
      foreach (string file in files)
      {
        if (file != projectFile)
          items.Add(new ProjectItem(dte, file, Constants.vsProjectItemKindPhysicalFile, new ProjectItems()));
      }
      return items;
    }

    public string Name
    {
      get { return Path.GetFileName(m_path); }
    }

    public string Kind { get; private set; }
    public ProjectItems ProjectItems { get; private set; }
    public Document Document { get; internal set; }

    public short FileCount
    {
      get { return 1; }
    }

    /// <summary>
    /// The index is ignored and the item's single path is returned, unlike Visual Studio, which
    /// picks the file by its one-based index.
    /// </summary>
    public string get_FileNames(short index)
    {
      return m_path;
    }

    public bool IsDirty
    {
      get { return Document != null && !Document.Saved; }
    }

    /// <summary> Opens the item's document, from its file the first time, as the active document. </summary>
    public Window Open(string viewKind)
    {
      if (Document == null)
        Document = new Document(m_path, File.ReadAllText(m_path), true);
      m_dte.ActiveDocument = Document;
      return new Window(this);
    }
  }

  public class Window
  {
    internal Window(ProjectItem projectItem)
    {
      ProjectItem = projectItem;
    }

    public ProjectItem ProjectItem { get; private set; }
  }

  public class ItemOperations
  {
    private DTE2 m_dte;

    internal ItemOperations(DTE2 dte)
    {
      m_dte = dte;
    }

    /// <summary> A new, unsaved document in Miscellaneous Files whose file lies in the solution's folder. </summary>
    public Window NewFile(string item, string name, string viewKind)
    {
      // The item template and the view kind are ignored, unlike Visual Studio, which creates the
      // file from the named template, so here the document always starts empty and unsaved.
      string path = Path.Combine(Path.GetDirectoryName(m_dte.Solution.FullName), name);
      ProjectItem projectItem = new ProjectItem(m_dte, path, Constants.vsProjectItemKindPhysicalFile, new ProjectItems());
      projectItem.Document = new Document(path, string.Empty, false);
      m_dte.Solution.Miscellaneous.ProjectItems.Add(projectItem);
      return projectItem.Open(viewKind);
    }
  }

  /// <summary> An open document: its text, kept until it is saved to its file. </summary>
  public class Document
  {
    private string m_path;
    private TextDocument m_textDocument;

    internal Document(string path, string text, bool saved)
    {
      m_path = path;
      Text = new StringBuilder(text);
      Saved = saved;
      m_textDocument = new TextDocument(this);
    }

    internal StringBuilder Text { get; private set; }
    public bool Saved { get; internal set; }

    public object Object(string modelKind)
    {
      return modelKind == "TextDocument" ? m_textDocument : null;
    }

    public vsSaveStatus Save(string fileName)
    {
      // Success is always reported here, while Visual Studio can also return vsSaveCancelled.
      File.WriteAllText(fileName ?? m_path, Text.ToString());
      Saved = true;
      return vsSaveStatus.vsSaveSucceeded;
    }
  }

  public class TextDocument
  {
    private Document m_document;

    internal TextDocument(Document document)
    {
      m_document = document;
      Selection = new TextSelection(document);
    }

    public TextPoint StartPoint
    {
      get { return new EditPoint(m_document, 0); }
    }

    public TextPoint EndPoint
    {
      get { return new EditPoint(m_document, m_document.Text.Length); }
    }

    public TextSelection Selection { get; private set; }
  }

  public class TextPoint
  {
    protected Document m_document;
    protected int m_offset;

    internal TextPoint(Document document, int offset)
    {
      m_document = document;
      m_offset = offset;
    }

    public bool AtEndOfDocument
    {
      get { return m_offset >= m_document.Text.Length; }
    }

    public EditPoint CreateEditPoint()
    {
      return new EditPoint(m_document, m_offset);
    }
  }

  public class EditPoint : TextPoint
  {
    internal EditPoint(Document document, int offset)
      : base(document, offset)
    {
    }

    /// <summary> Inserts the text here and moves past it. </summary>
    public void Insert(string text)
    {
      m_document.Text.Insert(m_offset, text);
      m_offset += text.Length;
      m_document.Saved = false;
    }
  }

  public class TextSelection
  {
    private Document m_document;
    private int m_start, m_length;

    internal TextSelection(Document document)
    {
      m_document = document;
    }

    public void SelectAll()
    {
      m_start = 0;
      m_length = m_document.Text.Length;
    }

    /// <summary> Replaces the selected text. </summary>
    public string Text
    {
      set
      {
        m_document.Text.Remove(m_start, m_length).Insert(m_start, value);
        m_length = value.Length;
        m_document.Saved = false;
      }
    }
  }
}

/*
 * Wraps one file of a Visual Studio solution as a text document that generated output can be
 * written into. The constructor either finds an existing item by name among the solution items and
 * the miscellaneous files, or creates a new file from a template, depending on the FileMode. It
 * then opens the file in a code window and takes the active document's TextDocument. Append writes
 * text at an edit point placed at the document's end, and Save and SaveIfDirty persist the file
 * through the project item's Document. Disposing through IDisposable saves the file when autoSave
 * was requested, while the finalizer never saves.
 */
using System;
using System.IO;
using EnvDTE;
using EnvDTE80;
using Draviria.VisualStudio.Knit.Interface;

namespace Draviria.VisualStudio.Knit.Components {
    /// <summary>
    /// Implementation of IKnitFile in the editor environment
    /// </summary>
    class KnitFile : IKnitFile, IDisposable {

        /// <summary>
        /// Recursive project item search
        /// </summary>
        /// <param name="projectItems">items to search, including their sub-items</param>
        /// <param name="name">item name to find</param>
        /// <returns>the found item, or null</returns>
        private ProjectItem findProjectItemByName(ProjectItems projectItems, string name) {
            ProjectItem res;
            if (projectItems == null) {
                return null;
            }
            // Depth-first search: an item's sub-items are searched before its own name is
            // compared, so a nested match under an earlier item is returned ahead of any later
            // item with the same name.
            foreach (ProjectItem item in projectItems) {
                if (item.ProjectItems != null) {
                    res = findProjectItemByName(item.ProjectItems, name);
                    if (res != null) {
                        return res;
                    }
                }
                if (item.Name == name) {
                    return item;
                }
            }
            return null;
        } // findProjectItemByName

        private ProjectItem findSolutionProjectItemByName(Solution solution, string name) {
            if (solution.Projects != null) {
                foreach (Project project in solution.Projects) {
                    // Only solution-items folders and the miscellaneous-files project are
                    // searched. Items inside ordinary projects are never found here, so for those
                    // names the constructor creates a new file, or throws for Open.
                    if (project.Kind == Constants.vsProjectKindSolutionItems ||
                            project.Kind == Constants.vsProjectKindMisc) { // solution items or a miscellanous project
                        ProjectItem res = findProjectItemByName(project.ProjectItems, name);
                        if (res != null) {
                            return res;
                        }
                    }
                }
            }
            return null;
        }

        private ProjectItem m_projectItem;
        private EditPoint m_editPoint;
        private Window m_window;
        private TextDocument m_textDocument;
        private string m_fileName;
        private bool m_autoSave;

        public KnitFile(DTE2 applicationObject, StatManager stats, string template, string fileName, FileMode fileMode, bool autoSave) {
            m_fileName = fileName;
            m_autoSave = autoSave;
            // Create is not listed, so no lookup happens for it and a new file is always made,
            // even when an item with this name already exists.
            switch (fileMode) {
                case FileMode.Open:
                case FileMode.OpenOrCreate:
                case FileMode.Truncate:
                case FileMode.Append:
                case FileMode.CreateNew:
                    // try to find existing file
                    m_projectItem = findSolutionProjectItemByName(applicationObject.Solution, fileName);
                    break;
            }
            // CreateNew throws when a file with this name exists.
            if (fileMode == FileMode.CreateNew && m_projectItem != null) {
                throw new InvalidOperationException("File already exists");
            }
            if (m_projectItem == null) {
                // Reached only when no item was found. For example, Open with no match throws
                // FileNotFoundException, while OpenOrCreate with no match creates the file from
                // the template and counts it as created.
                switch (fileMode) {
                    case FileMode.Create:
                    case FileMode.CreateNew:
                    case FileMode.OpenOrCreate:
                    case FileMode.Truncate:
                    case FileMode.Append:
                        m_window = applicationObject.ItemOperations.NewFile(template, fileName, Constants.vsViewKindCode);
                        m_projectItem = m_window.ProjectItem;
                        stats.Increment(KConstants.Stats.Scope.Solution, KConstants.Stats.TotalFilesCreated);
                        break;
                    case FileMode.Open:
                    default:
                        throw new FileNotFoundException("File Note Found", m_fileName);
                }
            } else {
                // An existing item is opened in code view and counted as updated rather than
                // created.
                m_window = m_projectItem.Open(Constants.vsViewKindCode);
                stats.Increment(KConstants.Stats.Scope.Solution, KConstants.Stats.TotalFilesUpdated);
            }

            // The document is read from the application's active document, which relies on the
            // window just opened or created being the active one. If the cast yields null, Valid
            // reports false and the later uses of m_textDocument fail.
            m_textDocument = applicationObject.ActiveDocument.Object("TextDocument") as TextDocument;
            // truncate support
            if (fileMode == FileMode.Truncate) {
                // clear content
                if (!m_textDocument.StartPoint.AtEndOfDocument) {
                    // Skipped when the document is already empty. A Truncate that created a new
                    // file also reaches this point.
                    m_textDocument.Selection.SelectAll();
                    m_textDocument.Selection.Text = "";
                }
            }
            // done
        }

        public void SaveIfDirty() {
            // Only an item with unsaved changes is saved, so an unchanged file is not written
            // again.
            if (m_projectItem.IsDirty) {
                Save();
            }
        }

        /// <summary>
        /// Save file with dependence on project file (may ask Source Server)
        /// </summary>
        /// <see cref="IKnitFile.Save"/>
        public void Save() {
            // A project item with no file on disk has nothing to save, so the method only writes a
            // trace message and returns.
            if (m_projectItem.FileCount == 0) {
                System.Diagnostics.Trace.WriteLine("no file name to save");
                return;
            }
            switch (m_projectItem.Document.Save(null)) {
                case EnvDTE.vsSaveStatus.vsSaveCancelled:
                    break;
                case EnvDTE.vsSaveStatus.vsSaveSucceeded:
                    break;
            }
        }

        #region IKnitFile Members
        /// <summary>
        /// Is .Net document valid
        /// </summary>
        public bool Valid {
            get { return m_textDocument != null; }
        }

        /// <summary>
        /// Local FS path
        /// </summary>
        public string Path {
            get {
                if (m_projectItem.FileCount == 0) {
                    return null;
                }
                // The file names of a project item are indexed from 1, so index 1 is its first
                // file.
                return m_projectItem.get_FileNames(1); // first file of project item
            }
        }

        /// <summary>
        /// Append text at the end of the file
        /// </summary>
        /// <param name="content">text to append</param>
        public void Append(string content) {
            // The edit point is created once, at the end of the document, and every later Append
            // inserts through this same point.
            if (m_editPoint == null) {
                // first append
                m_editPoint = m_textDocument.EndPoint.CreateEditPoint();
            }
            m_editPoint.Insert(content);
        }
        #endregion

        #region IDisposable Members
        protected void Dispose(bool disposing) {
            // A save happens only on an explicit Dispose with autoSave set. The finalizer path
            // passes false, so it never touches the editor objects.
            if (disposing && m_autoSave) {
                Save();
            }
        }

        #region IDisposable Members

        void IDisposable.Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        ~KnitFile() {
            Dispose(false);
        }
        #endregion



    }
}

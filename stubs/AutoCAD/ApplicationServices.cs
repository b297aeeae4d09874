// Plain stand-in for AutoCAD's API (AutoCAD is not here): the application, its documents and the host services.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using Microsoft.Win32;

namespace Autodesk.AutoCAD.ApplicationServices
{
    public sealed class Application
    {
        private static readonly Dictionary<string, object> _SystemVariables = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase)
        {
            { "TRUSTEDPATHS", "" }
        };

        private Application()
        {
        }

        public static DocumentCollection DocumentManager { get; } = new DocumentCollection();

        public static event EventHandler Idle;

        /// <summary>Seite des Hosts: AutoCAD ist untätig.</summary>
        internal static void OnIdle()
        {
            if (Idle != null)
                Idle(null, EventArgs.Empty);
        }

        public static object GetSystemVariable(string _Name)
        {
            // Only TRUSTEDPATHS is known in this stub, so any other name throws, whereas AutoCAD
            // answers for all of its system variables.
            if (!_SystemVariables.ContainsKey(_Name))
                throw new Autodesk.AutoCAD.Runtime.Exception(ErrorStatus.InvalidInput);
            return _SystemVariables[_Name];
        }

        public static void SetSystemVariable(string _Name, object _Value)
        {
            GetSystemVariable(_Name);
            _SystemVariables[_Name] = _Value;
        }

        public static DialogResult ShowModalDialog(Form _FormToShow)
        {
            return _FormToShow.ShowDialog();
        }

        public static void ShowModelessDialog(Form _FormToShow)
        {
            _FormToShow.Show();
        }

        /// <summary>Der Host hat kein Fenster: der Text geht auf die Standardausgabe.</summary>
        public static void ShowAlertDialog(string _Message)
        {
            Console.Write("\n" + _Message);
        }
    }

    public sealed class DocumentCollection : IEnumerable
    {
        private readonly List<Document> _Documents = new List<Document>();
        private Document _Active;

        internal DocumentCollection()
        {
        }

        /// <summary>AutoCAD beginnt mit einer Zeichnung: gibt es noch keine, macht die erste Abfrage "Zeichnung1.dwg".</summary>
        public Document MdiActiveDocument
        {
            get
            {
                // Creates a drawing when none exists, unlike AutoCAD, which returns null when no
                // drawing is open.
                return _Active ?? Add("");
            }
            set
            {
                _Active = value;
                HostApplicationServices.WorkingDatabase = value.Database;
            }
        }

        public int Count
        {
            get
            {
                return _Documents.Count;
            }
        }

        public Document Add(string _TemplateFileName)
        {
            // _TemplateFileName is ignored here; AutoCAD builds the new drawing from that
            // template.
            Document _Doc = new Document("Zeichnung" + (_Documents.Count + 1) + ".dwg", new Database(true, false));
            _Documents.Add(_Doc);
            MdiActiveDocument = _Doc;
            return _Doc;
        }

        public IEnumerator GetEnumerator()
        {
            return _Documents.GetEnumerator();
        }
    }

    public sealed class Document
    {
        internal Document(string _Name, Database _Db)
        {
            Name = _Name;
            Database = _Db;
            Editor = new Editor(this);
        }

        public string Name { get; private set; }
        public Database Database { get; private set; }
        public Editor Editor { get; private set; }

        /// <summary>Schreibt den Text in die anstehende Eingabe der Befehlszeile (ESC und ^C fallen weg).</summary>
        public void SendStringToExecute(string _Command, bool _Activate, bool _WrapUpInactiveDoc, bool _EchoCommand)
        {
            // _WrapUpInactiveDoc and _EchoCommand are ignored in this stub.
            if (_Activate)
                Application.DocumentManager.MdiActiveDocument = this;
            Editor.AddPendingInput(_Command.Replace("\x1b", "").Replace("\x03", ""));
        }
    }
}

namespace Autodesk.AutoCAD.DatabaseServices
{
    public class HostApplicationServices
    {
        private static HostApplicationServices _Current;
        private static Database _WorkingDatabase;

        /// <summary>Folgt der aktiven Zeichnung.</summary>
        public static Database WorkingDatabase
        {
            get
            {
                return _WorkingDatabase ?? Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Database;
            }
            set
            {
                _WorkingDatabase = value;
            }
        }

        /// <summary>Ein installiertes AutoCAD hat seinen Produktschlüssel in HKCU: die erste Abfrage legt ihn an.</summary>
        public static HostApplicationServices Current
        {
            get
            {
                if (_Current == null)
                {
                    _Current = new HostApplicationServices();
                    Registry.CurrentUser.CreateSubKey(_Current.RegistryProductRootKey).Close();
                }
                return _Current;
            }
        }

        /// <summary>AutoCAD 2011, deutsch</summary>
        public string RegistryProductRootKey
        {
            get
            {
                return @"Software\Autodesk\AutoCAD\R18.1\ACAD-9001:407";
            }
        }
    }
}

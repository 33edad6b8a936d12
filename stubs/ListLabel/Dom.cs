// Stand-in for combit List & Label 23's project object model (combit.ListLabel23.Dom). A project here
// is an XML file holding one report container with its named tables.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace combit.ListLabel23.Dom
{
    public enum LlDomFileMode { OpenExisting }
    public enum LlDomAccessMode { ReadWrite }
    public enum LlDomSettings { IgnoreFormulaErrors }

    public class ObjectBase { }

    public class SubItemBase
    {
        public string Name { get; set; }
    }

    public class SubItemTable : SubItemBase { }
    public class SubItemStaticTable : SubItemBase { }

    public class SubItemCollection : List<SubItemBase>
    {
        /// <summary>The table of that name, or null.</summary>
        public SubItemBase this[string name] => this.FirstOrDefault(s => s.Name == name);
        public SubItemTable AddNewTable() => InsertNewTable(Count);
        public SubItemStaticTable AddNewStaticTable() => InsertNewStaticTable(Count);
        public SubItemTable InsertNewTable(int index) { var t = new SubItemTable(); Insert(index, t); return t; }
        public SubItemStaticTable InsertNewStaticTable(int index) { var t = new SubItemStaticTable(); Insert(index, t); return t; }
    }

    public class ObjectReportContainer : ObjectBase
    {
        public SubItemCollection SubItems { get; } = new SubItemCollection();
    }

    public class ProjectList : IDisposable
    {
        string fileName;

        public ProjectList(ListLabel listLabel) { ListLabel = listLabel; }

        public ListLabel ListLabel { get; }
        public List<ObjectBase> Objects { get; } = new List<ObjectBase>();

        public void Open(string fileName, LlDomFileMode fileMode, LlDomAccessMode accessMode, LlDomSettings settings)
        {
            if (!File.Exists(fileName)) throw new FileNotFoundException(fileName);
            this.fileName = fileName;
            Objects.Clear();
            foreach (var container in XDocument.Load(fileName).Root.Elements("ReportContainer"))
            {
                var c = new ObjectReportContainer();
                foreach (var table in container.Elements())
                    c.SubItems.Add(table.Name == "StaticTable" ? (SubItemBase)new SubItemStaticTable { Name = (string)table.Attribute("Name") } : new SubItemTable { Name = (string)table.Attribute("Name") });
                Objects.Add(c);
            }
        }

        public void Save() =>
            new XElement("Project", Objects.OfType<ObjectReportContainer>().Select(c => new XElement("ReportContainer",
                c.SubItems.Select(s => new XElement(s is SubItemStaticTable ? "StaticTable" : "Table", new XAttribute("Name", s.Name ?? "")))))).Save(fileName);

        public void Dispose() { }
    }
}

// Stand-in for Microsoft.SharePoint.Client.List, ListItemCollection, ListItem and CamlQuery (SharePoint's client library).
// A list is the file Lists/<title>.xml in its web's folder:
// <List><Field Name="..."/>...<Item ID="1" FieldName="value" .../></List>
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.SharePoint.Client
{
    /// <summary>
    /// A list by title; its file is read only when a queued Fill or change runs, not when the list
    /// is created.
    /// </summary>
    public class List
    {
        private readonly string title;

        internal List(ClientContext context, string title)
        {
            Context = context;
            this.title = title;
        }

        internal ClientContext Context { get; private set; }

        /// <summary>
        /// The collection stays empty until ClientContext.Load queues its Fill and ExecuteQuery
        /// runs it; every item in the file is then loaded.
        /// </summary>
        public ListItemCollection GetItems(CamlQuery query)
        {
            return new ListItemCollection(this);
        }

        public ListItem GetItemById(int id)
        {
            return new ListItem(this, id);
        }

        private string FilePath
        {
            get { return Context.MapPath(new Uri(Context.Url).LocalPath + "/Lists/" + title + ".xml"); }
        }

        internal XDocument Read()
        {
            if (!System.IO.File.Exists(FilePath))
            {
                // The message follows SharePoint's own wording, which tests look for.
                throw new InvalidOperationException(string.Format("List '{0}' does not exist at site with URL '{1}'.", title, Context.Url));
            }
            return XDocument.Load(FilePath);
        }

        /// <summary>
        /// Each call reads the file afresh, changes one item and saves, so queued changes run by
        /// one ExecuteQuery apply in order; Single throws unless exactly one item has the ID.
        /// </summary>
        internal void Change(int id, Action<XElement> change)
        {
            var document = Read();
            change(document.Root.Elements("Item").Single(item => (int)item.Attribute("ID") == id));
            document.Save(FilePath);
        }
    }

    public class ListItemCollection : IEnumerable<ListItem>
    {
        private readonly List list;
        private readonly List<ListItem> items = new List<ListItem>();

        internal ListItemCollection(List list)
        {
            this.list = list;
        }

        internal void Fill()
        {
            var document = list.Read();
            // Only attributes named by Field elements become FieldValues; a field missing on an
            // item is stored as null.
            var fields = document.Root.Elements("Field").Select(field => (string)field.Attribute("Name")).ToList();
            items.Clear();
            foreach (var element in document.Root.Elements("Item"))
            {
                var item = new ListItem(list, (int)element.Attribute("ID"));
                foreach (var field in fields)
                {
                    item.FieldValues[field] = (string)element.Attribute(field);
                }
                items.Add(item);
            }
        }

        public IEnumerator<ListItem> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class ListItem
    {
        private readonly List list;
        /// <summary>
        /// Every field set through the indexer since this item was made; it is never cleared, so a
        /// later Update sends earlier changes again.
        /// </summary>
        private readonly Dictionary<string, object> changes = new Dictionary<string, object>();

        internal ListItem(List list, int id)
        {
            this.list = list;
            Id = id;
            FieldValues = new Dictionary<string, object>();
        }

        public int Id { get; private set; }

        public Dictionary<string, object> FieldValues { get; private set; }

        public object this[string fieldName]
        {
            get { return FieldValues[fieldName]; }
            set { FieldValues[fieldName] = changes[fieldName] = value; }
        }

        public void Update()
        {
            // The changes are copied now, so values set after Update are not part of this queued
            // write.
            var values = changes.ToList();
            // Nothing is written until ExecuteQuery runs the queued action.
            list.Context.Pending.Add(() => list.Change(Id, item => values.ForEach(value => item.SetAttributeValue(value.Key, value.Value))));
        }

        public void DeleteObject()
        {
            // Queued like Update; the item leaves the file only when ExecuteQuery runs.
            list.Context.Pending.Add(() => list.Change(Id, item => item.Remove()));
        }
    }

    public class CamlQuery
    {
        public string ViewXml { get; set; }
    }
}

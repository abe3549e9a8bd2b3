// Stand-in for SharePoint's context, site, web, lists and items (see the README): one web held in memory,
// loaded once from the XML file that the environment variable SP_DATA_FILE names, relative to the
// application's folder.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using System.Xml.Linq;

namespace Microsoft.SharePoint
{
    public enum SPBasePermissions { ViewListItems }

    // One per HTTP request: the site and web of the request, and the list (?List=) and item (&ID=, else a
    // new one) of a form.
    public class SPContext
    {
        private SPContext(HttpRequest request)
        {
            Site = new SPSite(request);
            Web = Site.OpenWeb();
            if (request.QueryString["List"] == null) return;
            List = Web.Lists[new Guid(request.QueryString["List"])];
            Item = request.QueryString["ID"] == null ? new SPListItem(List, 0, new Dictionary<string, object>())
                : List.GetItemById(int.Parse(request.QueryString["ID"]));
        }
        public static SPContext Current
        {
            get
            {
                HttpContext http = HttpContext.Current;
                if (http == null) return null;
                if (http.Items["SPContext"] == null) http.Items["SPContext"] = new SPContext(http.Request);
                return (SPContext)http.Items["SPContext"];
            }
        }
        public SPSite Site { get; private set; }
        public SPWeb Web { get; private set; }
        public SPList List { get; private set; }
        public SPListItem Item { get; private set; }
    }

    public class SPSite
    {
        internal readonly string Url;

        internal SPSite(HttpRequest request)
        {
            Url = request.Url.GetLeftPart(UriPartial.Authority);
            HostName = request.Url.Host;
            CatchAccessDeniedException = true;
        }
        public string HostName { get; private set; }
        public bool CatchAccessDeniedException { get; set; }
        public SPWeb OpenWeb() { return new SPWeb(this); }
    }

    public class SPWeb : IDisposable
    {
        /// <summary>
        /// Loaded once per app domain and shared by every web, request and test, so added fields
        /// and saved items live only in memory; SharePoint reads these from its content database
        /// instead.
        /// </summary>
        internal static readonly List<SPList> All = XDocument.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
            Environment.GetEnvironmentVariable("SP_DATA_FILE"))).Root.Elements("List").Select(list => new SPList(list)).ToList();
        private static readonly Guid WebId = Guid.NewGuid();

        internal SPWeb(SPSite site)
        {
            Site = site;
            Lists = new SPListCollection(site);
        }
        public Guid ID { get { return WebId; } }
        public string Url { get { return Site.Url; } }
        public SPSite Site { get; private set; }
        public SPListCollection Lists { get; private set; }
        /// <summary>
        /// Does nothing here, while SharePoint's Dispose releases the web's resources.
        /// </summary>
        public void Dispose() { }
    }

    public class SPListCollection : IEnumerable
    {
        private readonly SPSite site;

        internal SPListCollection(SPSite site) { this.site = site; }
        // A list the user cannot view throws when the site does not catch access denied itself.
        public SPList this[Guid uniqueID]
        {
            get
            {
                SPList list = SPWeb.All.First(l => l.ID == uniqueID);
                if (list.NoAccess && !site.CatchAccessDeniedException) throw new UnauthorizedAccessException();
                return list;
            }
        }
        /// <summary>
        /// An unknown title throws InvalidOperationException from First, where SharePoint throws
        /// ArgumentException.
        /// </summary>
        public SPList this[string strListName] { get { return SPWeb.All.First(l => l.Title == strListName); } }
        public IEnumerator GetEnumerator() { return SPWeb.All.GetEnumerator(); }
    }

    public class SPList
    {
        internal readonly bool NoAccess;
        internal readonly Dictionary<int, Dictionary<string, object>> Rows = new Dictionary<int, Dictionary<string, object>>();

        internal SPList(XElement list)
        {
            ID = Guid.NewGuid();
            Title = (string)list.Attribute("Title");
            Hidden = (bool?)list.Attribute("Hidden") ?? false;
            NoAccess = (bool?)list.Attribute("NoAccess") ?? false;
            Fields = new SPFieldCollection();
            foreach (XElement item in list.Elements("Item"))
                Rows[Rows.Count + 1] = new Dictionary<string, object> { { "Title", (string)item.Attribute("Title") } };
        }
        public Guid ID { get; private set; }
        public string Title { get; private set; }
        public bool Hidden { get; private set; }
        public SPFieldCollection Fields { get; private set; }
        public IEnumerable<SPListItem> Items { get { return Rows.Keys.ToList().Select(GetItemById); } }
        /// <summary>
        /// Ignores the mask and checks only the NoAccess flag, unlike SharePoint, which tests the
        /// permissions asked for.
        /// </summary>
        public bool DoesUserHavePermissions(SPBasePermissions permissionMask) { return !NoAccess; }
        /// <summary>
        /// An id with no row throws KeyNotFoundException here, where SharePoint throws
        /// ArgumentException.
        /// </summary>
        public SPListItem GetItemById(int id) { return new SPListItem(this, id, new Dictionary<string, object>(Rows[id])); }
    }

    // A copy of a stored item: Update validates every field of the list, then stores the copy
    // with an empty value as null.
    public class SPListItem
    {
        private readonly SPList list;
        private readonly Dictionary<string, object> values;

        internal SPListItem(SPList list, int id, Dictionary<string, object> values)
        {
            this.list = list;
            this.values = values;
            ID = id;
        }
        public int ID { get; private set; }
        public object this[string fieldName]
        {
            get
            {
                object value;
                values.TryGetValue(fieldName, out value);
                return value;
            }
            set { values[fieldName] = value; }
        }
        public void Update()
        {
            foreach (SPField field in list.Fields)
            {
                string value = field.GetValidatedString(this[field.InternalName]);
                SPFieldLookup lookup = field as SPFieldLookup;
                if (lookup != null && !string.IsNullOrEmpty(value))
                {
                    int id = new SPFieldLookupValue(value).LookupId;
                    value = id + ";#" + SPWeb.All.First(l => l.ID == new Guid(lookup.LookupList)).GetItemById(id)[lookup.LookupField];
                }
                values[field.InternalName] = value == "" ? null : value;
            }
            if (ID == 0) ID = list.Rows.Count + 1;
            list.Rows[ID] = new Dictionary<string, object>(values);
        }
    }
}

// Stand-in for SharePoint's /_vti_bin/lists.asmx web service (see the README): answers the SOAP call
// GetListItems from the lists in memory: the list by id or title, rowLimit, and the query's BeginsWith
// and OrderBy (ascending), with the rows' ows_ID and ows_Title.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Xml.Linq;

namespace Microsoft.SharePoint
{
    public class ListsService : IHttpHandler
    {
        public bool IsReusable { get { return true; } }

        public void ProcessRequest(HttpContext context)
        {
            XElement call = XDocument.Load(context.Request.InputStream).Descendants().First(e => e.Name.LocalName == "GetListItems");
            Func<string, XElement> find = name => call.Descendants().FirstOrDefault(e => e.Name.LocalName == name);
            string listName = find("listName").Value;
            Guid id;
            SPListCollection lists = SPContext.Current.Web.Lists;
            // A listName that matches no list throws from First here and the request fails; the
            // real service answers with a SOAP fault instead.
            IEnumerable<SPListItem> items = (Guid.TryParse(listName, out id) ? lists[id] : lists[listName]).Items;
            XElement begins = find("BeginsWith");
            if (begins != null)
            {
                string field = (string)begins.Elements().First(e => e.Name.LocalName == "FieldRef").Attribute("Name");
                string start = begins.Elements().First(e => e.Name.LocalName == "Value").Value;
                items = items.Where(i => ((string)i[field] ?? "").StartsWith(start, StringComparison.CurrentCultureIgnoreCase));
            }
            XElement order = find("OrderBy");
            if (order != null)
            {
                string field = (string)order.Elements().First().Attribute("Name");
                items = items.OrderBy(i => (string)i[field], StringComparer.CurrentCultureIgnoreCase);
            }
            int rowLimit;
            // With no positive rowLimit, every row comes back, while the real service falls back
            // to the view's row limit.
            if (int.TryParse((string)find("rowLimit"), out rowLimit) && rowLimit > 0) items = items.Take(rowLimit);

            XNamespace soap = "http://schemas.xmlsoap.org/soap/envelope/", sp = "http://schemas.microsoft.com/sharepoint/soap/";
            XNamespace rs = "urn:schemas-microsoft-com:rowset", z = "#RowsetSchema";
            List<XElement> rows = items.Select(i => new XElement(z + "row", new XAttribute("ows_ID", i.ID), new XAttribute("ows_Title", i["Title"] ?? ""))).ToList();
            context.Response.ContentType = "text/xml";
            new XDocument(new XElement(soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", soap),
                new XElement(soap + "Body", new XElement(sp + "GetListItemsResponse", new XElement(sp + "GetListItemsResult",
                    new XElement(sp + "listitems", new XAttribute(XNamespace.Xmlns + "rs", rs), new XAttribute(XNamespace.Xmlns + "z", z),
                        new XElement(rs + "data", new XAttribute("ItemCount", rows.Count), rows))))))).Save(context.Response.Output);
        }
    }
}

<%@ Page Language="C#" %>
<%@ Import Namespace="Microsoft.SharePoint" %>
<%-- The example site's start page: links each visible list's column page and item forms. --%>
<html>
<body>
<% foreach (SPList list in SPContext.Current.Web.Lists) if (!list.Hidden) { string at = "?List=" + list.ID; %>
  <h3><%: list.Title %></h3>
  <p><a href="column.aspx<%= at %>">New column</a>
  <% foreach (SPField field in list.Fields) { %>
    | <a href="column.aspx<%= at %>&amp;Field=<%: Server.UrlEncode(field.InternalName) %>">Change column <%: field.InternalName %></a>
  <% } %></p>
  <p><a href="item.aspx<%= at %>&amp;mode=New">New item</a>
  <% foreach (SPListItem item in list.Items) { %>
    | <%: item["Title"] %> <a href="item.aspx<%= at %>&amp;ID=<%= item.ID %>&amp;mode=Edit">Edit</a>
    <a href="item.aspx<%= at %>&amp;ID=<%= item.ID %>&amp;mode=Display">Display</a>
  <% } %></p>
<% } %>
</body>
</html>

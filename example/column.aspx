<%@ Page Language="C#" %>
<%@ Import Namespace="System.Linq" %>
<%@ Import Namespace="System.Xml.Linq" %>
<%@ Import Namespace="System.Collections.Generic" %>
<%@ Import Namespace="Microsoft.SharePoint" %>
<%@ Import Namespace="Microsoft.SharePoint.WebControls" %>
<script runat="server">
// The host's column page: creates a column of the type that XML/fldtypes_CustomLookup.xml registers on the
// list ?List=, or changes its column &Field=, through the type's editor control.
Dictionary<string, string> fieldType;
SPField field;
IFieldEditor editor;

protected override void OnInit(EventArgs e)
{
    base.OnInit(e);
    fieldType = XDocument.Load(Server.MapPath("~/XML/fldtypes_CustomLookup.xml")).Root.Element("FieldType")
        .Elements("Field").ToDictionary(f => (string)f.Attribute("Name"), f => f.Value);
    if (Request.QueryString["Field"] != null) field = SPContext.Current.List.Fields[Request.QueryString["Field"]];
    Control control = LoadControl("~" + fieldType["FieldEditorUserControl"]);
    editor = (IFieldEditor)control;
    editor.InitializeWithField(field);
    Editor.Controls.Add(control);
    if (field == null || IsPostBack) return;
    Name.Text = field.InternalName;
    Name.Enabled = false;
    Required.Checked = field.Required;
}

void Save(object sender, EventArgs e)
{
    bool isNew = field == null;
    if (isNew) field = (SPField)Activator.CreateInstance(Type.GetType(fieldType["FieldTypeClass"], true),
        SPContext.Current.List.Fields, fieldType["TypeName"], Name.Text);
    field.Required = Required.Checked;
    editor.OnSaveChange(field, isNew);
    if (isNew) SPContext.Current.List.Fields.Add(field);
    else field.Update();
    Response.Redirect("default.aspx");
}
</script>
<html>
<body>
<form runat="server">
  <h3>Column on <%: SPContext.Current.List.Title %></h3>
  <p>Column name <asp:TextBox ID="Name" runat="server" /> <asp:CheckBox ID="Required" Text="Required" runat="server" /></p>
  <asp:PlaceHolder ID="Editor" runat="server" />
  <asp:Button ID="SaveButton" Text="Save" OnClick="Save" runat="server" />
</form>
</body>
</html>

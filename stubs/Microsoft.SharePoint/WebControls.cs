// Stand-in for SharePoint's form controls (see the README): only the members that this project and its
// example call. A field control fills itself from the RenderingTemplate that DefaultTemplateName names,
// found in the site's ~/_controltemplates/*.ascx.
using System;
using System.IO;
using System.Web.UI;

namespace Microsoft.SharePoint.WebControls
{
    public enum SPControlMode { Invalid, Display, Edit, New }

    public interface IFieldEditor
    {
        void InitializeWithField(SPField field);
        void OnSaveChange(SPField field, bool isNewField);
        bool DisplayAsNewSection { get; }
    }

    public class TemplateContainer : Control { }

    [ParseChildren(true)]
    public class RenderingTemplate : Control
    {
        [PersistenceMode(PersistenceMode.InnerProperty), TemplateContainer(typeof(TemplateContainer))]
        public ITemplate Template { get; set; }
    }

    public class BaseFieldControl : Control, INamingContainer
    {
        public string FieldName { get; set; }
        public SPControlMode ControlMode { get; set; }
        public SPField Field { get { return SPContext.Current.List.Fields[FieldName]; } }
        protected TemplateContainer TemplateContainer { get; private set; }
        protected virtual string DefaultTemplateName { get { return null; } }
        public virtual object Value { get; set; }
        public virtual object ItemFieldValue
        {
            get { return SPContext.Current.Item[FieldName]; }
            set { SPContext.Current.Item[FieldName] = value; }
        }
        protected override void CreateChildControls()
        {
            TemplateContainer = new TemplateContainer();
            Controls.Add(TemplateContainer);
            if (ControlMode == SPControlMode.Display) return;
            foreach (string file in Directory.GetFiles(Page.Server.MapPath("~/_controltemplates"), "*.ascx"))
            {
                RenderingTemplate template = Page.LoadControl("~/_controltemplates/" + Path.GetFileName(file)).FindControl(DefaultTemplateName) as RenderingTemplate;
                if (template == null) continue;
                template.Template.InstantiateIn(TemplateContainer);
                return;
            }
        }
        // The Edit form shows the item's stored value when it first loads.
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if (ControlMode != SPControlMode.Edit || Page.IsPostBack) return;
            EnsureChildControls();
            Value = ItemFieldValue;
        }
        // The Display form shows the stored lookup title.
        protected override void Render(HtmlTextWriter output)
        {
            string value = ItemFieldValue as string;
            if (ControlMode != SPControlMode.Display)
                base.Render(output);
            else if (!string.IsNullOrEmpty(value))
                output.WriteEncodedText(new SPFieldLookupValue(value).LookupValue);
        }
    }
}

/*
 * Field editor panel that picks the lookup list and edits the suggestion limit and prefix length.
 * InitializeWithField loads either the selectable lists or the current list and values.
 * CreateChildControls copies the values into the text boxes, and OnSaveChange reads them back. For
 * a new field the values are staged in the field's per-context store, for the Update that OnAdded
 * runs to persist; for an existing field they are set on the field directly.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;

namespace CustomLookupFieldWithAJAX
{
    public class CustomLookupFieldEditor : UserControl, IFieldEditor
    {
        /// <summary>
        /// These defaults match the field's own defaults, 10 and 1.
        /// </summary>
        private uint ItemLimitValue = 10;
        private uint PrefixValue = 1;        
        protected DropDownList TargetLookupList;
        protected TextBox ItemLimitControl;
        protected TextBox PrefixControl;
        SPFieldLookup CurrentField;

        public void InitializeWithField(SPField field)
        {
            CurrentField = field as SPFieldLookup;
            CustomLookup lk = field as CustomLookup;      
            using (SPWeb web = SPContext.Current.Site.OpenWeb())
            {
                // With no lookup field, every non-hidden list in the web is offered by title. An
                // existing field shows only its own list, locked, because OnSaveChange sets the
                // target only for a new field.
                if (CurrentField == null)
                {
                    TargetLookupList.Enabled = true;
                    foreach (SPList list in web.Lists)
                        if (!list.Hidden)
                            TargetLookupList.Items.Add(new ListItem(list.Title));
                }
                else
                {
                    ItemLimitValue = lk.ItemLimit;
                    PrefixValue = lk.Prefix;
                    TargetLookupList.Items.Add(new ListItem(web.Lists[new Guid(CurrentField.LookupList)].Title));
                    TargetLookupList.Enabled = false;
                }
            }
        }
        protected override void CreateChildControls()
        {
            base.CreateChildControls();
            ItemLimitControl.Text = ItemLimitValue.ToString();
            PrefixControl.Text = PrefixValue.ToString();
        }
        public void OnSaveChange(SPField field, bool bNewField)
        {
            SPFieldLookup fld = (SPFieldLookup)field;
            CustomLookup lk = field as CustomLookup;
            // An empty box keeps the loaded value; any other text goes through uint.Parse, which
            // throws on negative or non-numeric input.
            if (ItemLimitControl.Text != "")
                ItemLimitValue = uint.Parse(ItemLimitControl.Text);
            if (PrefixControl.Text != "")
                PrefixValue = uint.Parse(PrefixControl.Text);
            if (bNewField)
            {
                // Staged rather than set, so the Prefix and ItemLimit getters return these values
                // when OnAdded calls Update.
                lk.UpdateItemLimitProp(ItemLimitValue);
                lk.UpdatePrefixProp(PrefixValue);
                using (SPWeb web = SPContext.Current.Site.OpenWeb())
                {
                    // The list chosen by title is stored as its ID, and the lookup shows its Title
                    // column.
                    fld.LookupList = web.Lists[TargetLookupList.SelectedItem.Text].ID.ToString();
                    fld.LookupWebId = web.ID;
                    fld.LookupField = "Title";
                }
            }
            else
            {                
                // Sets the instance values, which Update saves when it runs.
                lk.Prefix = PrefixValue;
                lk.ItemLimit = ItemLimitValue;
            }
        }
        public bool DisplayAsNewSection
        {
            get
            {
                return true;
            }
        }
    }
}

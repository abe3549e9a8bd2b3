/*
 * Renders an edit box that searches the lookup list as the user types and shows matching titles in
 * a floating table below it. CreateChildControls finds the template's boxes, checks that the user
 * may read the lookup list, wires a keyup handler and registers a per-instance script. Render then
 * writes either the suggestion table or a no-access message. In the browser the keyup handler
 * posts a GetListItems SOAP call and the answer handler fills the table. A click copies the title
 * into the visible box and the item ID into the hidden box, whose text becomes the field value;
 * UniqueID suffixes keep several instances apart on one page.
 */
using System;
using System.Text;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;

namespace CustomLookupFieldWithAJAX
{
    public class CustomLookupFieldControl : BaseFieldControl
    {
        #region Field Control
        private const string DefaultTemplate = "CustomLookupFieldControl";
        private const string ClientScriptOnLoad = "ClientScriptOnLoad";
        protected override string DefaultTemplateName
        {
           get
           {  
              return DefaultTemplate;
           }
        }
        #endregion
        public override object Value
        {
            get
            {
                EnsureChildControls();                
                // An empty hidden box means nothing was chosen and yields an empty string;
                // otherwise its text is parsed as a lookup value. The browser script writes only
                // the chosen item ID there, while the setter writes the full stored value string.
                return (LookupHiddenValue.Text == "") ? "" :  new SPFieldLookupValue(LookupHiddenValue.Text);
            }
            set
            {                
                    // Both boxes are filled from ItemFieldValue: the hidden box gets the stored
                    // lookup string and the visible box only its display text.
                    if (ItemFieldValue != null)
                    {
                        LookupHiddenValue.Text = ItemFieldValue.ToString();                        
                        LookupValue.Text = new SPFieldLookupValue(ItemFieldValue.ToString()).LookupValue;
                    }                
            }
        }
        public override object ItemFieldValue
        {
 
            get
            {
                return base.ItemFieldValue;
            }
            set
            {
                base.ItemFieldValue = value;
            }
        }
        /// <summary>
        /// Starts true and is set false in just one place, when the permission check throws
        /// UnauthorizedAccessException; Render reads it to choose what to draw.
        /// </summary>
        private bool AccessListOk = true;
        /// <summary>
        /// Id prefix for the suggestion table. CreateChildControls appends UniqueID to it once, and
        /// the keyup script and Render both use the result.
        /// </summary>
        public string ClientListValues = "LookupListValue_";
        SPFieldLookup CurrentField = null;
        CustomLookup CurrentCustomLookup = null;
        public TextBox LookupValue = null;
        public TextBox LookupHiddenValue = null;
        public Label ErrorLabel = null;
        protected override void CreateChildControls()
        {
            SPWeb web;
            // Returning here, or at the lookup check below, leaves the three box references null.
            if (Field == null) return;
            base.CreateChildControls();
            // The Single field editor is for editing mode
            if (ControlMode == SPControlMode.Display) return;
            CurrentField = Field as SPFieldLookup;
            CurrentCustomLookup = Field as CustomLookup;
            if (CurrentField == null)
            {
                return;
            }
            try
            {
                ErrorLabel = TemplateContainer.FindControl("ErrorLabel") as Label;
                LookupHiddenValue = TemplateContainer.FindControl("LookupHiddenValue") as TextBox;
                LookupValue = TemplateContainer.FindControl("LookupValue") as TextBox;
                // We test if it is posisble to access the lookup list
                using (web = SPContext.Current.Site.OpenWeb())
                {
                    try
                    {
                        // With this off, an access-denied failure surfaces as
                        // UnauthorizedAccessException, which the catch below turns into the
                        // no-access state instead of leaving it to SharePoint's own access-denied
                        // handling.
                        web.Site.CatchAccessDeniedException = false;
                        // LookupList holds the target list's GUID as a string.
                        if (web.Lists[new Guid(CurrentField.LookupList)].DoesUserHavePermissions(SPBasePermissions.ViewListItems))
                            AccessListOk = true;
                    }
                    catch (UnauthorizedAccessException)
                    {
                        AccessListOk = false;
                    }
                }
                if (AccessListOk)
                {
                    // Makes the table id unique per control: "LookupListValue_" followed by this
                    // control's UniqueID. The same string is the id Render writes and the target
                    // the keyup script fills.
                    ClientListValues += UniqueID;
                    LookupValue.Attributes.Add("onkeyup", ClientCodeOnKeyUp());
                    // The hidden box stays in the form so its value posts back, but the user does
                    // not see it.
                    LookupHiddenValue.Attributes.Add("style", "visibility:hidden");
                    // The key includes UniqueID, so each instance registers its own set of
                    // functions, once per page.
                    Page.ClientScript.RegisterClientScriptBlock(GetType(), String.Format("_{0}{1}", UniqueID, ClientScriptOnLoad), ClientCodeOnLoad());
                }
                else
                {
                    // Without read access the search boxes are hidden and Render shows the message
                    // instead.
                    LookupValue.Visible = false;
                    LookupHiddenValue.Visible = false;
                }
            }
            catch (Exception ex)
            {
                // A failure anywhere in the lookups, permission check or wiring goes onto the
                // template's error label when it exists. Otherwise it is rethrown as an
                // ApplicationException carrying only the message.
                if (ErrorLabel != null)
                    ErrorLabel.Text = ex.Message;
                else
                    throw new ApplicationException(ex.Message);
            }
        }
        /// <summary>
        /// Builds one script block of functions whose names end in UniqueID. The keyup handler and
        /// the cell click handlers call them by those names.
        /// </summary>
        private string ClientCodeOnLoad()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("<script language='javascript'>");
            // Writes the chosen title into the visible box and the item ID into the hidden box;
            // either box is skipped if its element is not found.
            sb.AppendFormat("function SetTextField_{0}(strvalue,strstr)",UniqueID);
            sb.Append("{");
            sb.AppendFormat("var TextField = GetTargetField_{0}();",UniqueID);
            sb.Append("if(TextField != null)");
            sb.Append("{");
            sb.Append("   TextField.value=strstr;");
            sb.Append("}");
            sb.AppendFormat("var TextFieldValue = GetTargetFieldValue_{0}();",UniqueID);
            sb.Append("if(TextFieldValue != null)");
            sb.Append("{");
            sb.Append("TextFieldValue.value=strvalue;");
            sb.Append("}");
            sb.Append("}");
            sb.AppendFormat("function GetTargetField_{0}()", UniqueID);
            sb.Append("{");
            sb.AppendFormat("return document.getElementById('{0}');",LookupValue.ClientID);
            sb.Append("}");
            sb.AppendFormat("function GetTargetFieldValue_{0}()", UniqueID);
            sb.Append("{");
            sb.AppendFormat("return document.getElementById('{0}');", LookupHiddenValue.ClientID);
            sb.Append("}");
            // Runs on each readyState change of the current QueryHandler, the page-wide global
            // that the keyup handler assigns. It acts only on a completed request with status 200
            // and otherwise reports failure in the status bar.
            sb.AppendFormat("function AjaxAnswer_{0}()",UniqueID);
            sb.Append("    {\t ");
            sb.Append("        if (QueryHandler==null || typeof(QueryHandler)=='undefined')");
            sb.Append("        {");
            sb.Append("            return false;");
            sb.Append("        }");
            sb.Append("        if (QueryHandler.HttpObject.readyState==4 && QueryHandler.HttpObject.status==200)");
            sb.Append("        {");
            sb.Append("            window.status = 'SOAP request successfully processed...';");
            sb.Append("            var xml = QueryHandler.HttpObject.responseXML;");
            sb.Append("            if (xml.documentElement) ");
            sb.Append("            {");
            // Rows are looked up first by their prefixed tag name and, only when that finds none,
            // by the bare name.
            sb.Append("\t\t        var rows = xml.documentElement.getElementsByTagName('z:row');");
            sb.Append("\t\t        if (rows.length==0)");
            sb.Append(" \t\t        {");
            sb.Append("\t\t\t        rows = xml.documentElement.getElementsByTagName('row');");
            sb.Append("\t\t        }    \t\t        \t\t    ");
            // Swapping in a fresh body clears earlier suggestions before new ones are added, so an
            // answer with no rows leaves the table empty.
            sb.Append("    \t\t    QueryHandler.TargetObject.removeChild(QueryHandler.TargetObject.tBodies[0]);");
            sb.Append("    \t\t    QueryHandler.TargetObject.appendChild(document.createElement('TBODY'));");
            sb.Append("\t\t        if (rows.length > 0) ");
            sb.Append("\t\t        {                         ");
            sb.Append("\t\t\t        for (var i = 0; i < rows.length; i++) ");
            sb.Append("\t\t\t        {");
            sb.Append("\t\t\t\t        var TitleValue = '';");
            sb.Append("\t\t\t\t        var IdValue = '';");
            sb.Append("\t\t\t\t        if (rows[i].getAttributeNode('ows_Title')!=null)");
            sb.Append("\t\t\t\t        {");
            sb.Append("\t\t\t\t\t        TitleValue = rows[i].getAttributeNode('ows_Title').nodeValue;");
            sb.Append("\t\t\t\t        }");
            sb.Append("\t\t\t\t        if (rows[i].getAttributeNode('ows_ID')!=null)");
            sb.Append("\t\t\t\t        {");
            sb.Append("\t\t\t\t\t        IdValue = rows[i].getAttributeNode('ows_ID').nodeValue;");
            sb.Append("\t\t\t\t        }");
            sb.Append("\t\t\t\t        var NewRow = document.createElement('TR');");
            sb.Append("\t\t\t\t        var NewCell = document.createElement('TD');");
            sb.Append("\t\t\t\t        NewCell.appendChild(document.createTextNode(TitleValue));");
            // The item ID is kept on a custom ID property of the cell, not the DOM id, and the
            // click handlers read it back from there.
            sb.Append("                       NewCell.ID = IdValue;");
            // With addEventListener the handler gets the cell as this; the attachEvent branch uses
            // the IE variants, which read the cell from event.srcElement.
            sb.Append("\t\t\t\t        if(window.addEventListener)");
            sb.Append("\t\t\t\t        {");
            sb.Append("\t\t\t\t            NewCell.addEventListener('mouseover',ChangeBackGround,false);");
            sb.AppendFormat("\t\t\t\t            NewCell.addEventListener('click',SetFieldValue_{0},false);", UniqueID);
            sb.Append("\t\t\t\t            NewCell.addEventListener('mouseout',ResetBackGround,false);");
            sb.Append("\t\t\t\t        }");
            sb.Append("\t\t\t\t        else");
            sb.Append("\t\t\t\t        {");
            sb.Append("\t\t\t\t            NewCell.attachEvent('onmouseover',ChangeBackGroundIE);");
            sb.AppendFormat("\t\t\t\t            NewCell.attachEvent('onclick',SetFieldValueIE_{0});", UniqueID);
            sb.Append("\t\t\t\t            NewCell.attachEvent('onmouseout',ResetBackGroundIE);");
            sb.Append("\t\t\t\t        }");
            sb.Append("\t\t\t\t        NewRow.appendChild(NewCell);");
            sb.Append("\t\t\t\t        QueryHandler.TargetObject.tBodies[0].appendChild(NewRow);");
            sb.Append("\t\t\t        }   \t\t\t\t\t    ");
            sb.Append("\t\t        }\t\t      ");
            sb.Append("            }");
            sb.Append("      }");
            sb.Append("      else");
            sb.Append("      {");
            sb.Append("            window.status = 'SOAP request failed...';");
            sb.Append("      }");
            sb.Append("}  ");
            // Called with new, so each qualifying keystroke builds a fresh object holding its
            // request and target table, and the global QueryHandler keeps only the latest one.
            sb.AppendFormat("function AjaxQuery_{0}(Host, SiteURL, ListName, Query, QueryOptions, ItemLimit,TgtObject)",UniqueID);
            sb.Append("{  ");
            sb.Append("\tvar SpCAMLQuery; ");
            sb.Append("\tthis.HttpObject = null;\t");
            sb.Append("\tthis.TargetObject = document.getElementById(TgtObject);\t");
            // The suggestion table becomes visible as soon as a query starts, before any answer
            // arrives.
            sb.Append("\tthis.TargetObject.style.visibility='visible';\t");
            // Wraps list name, row limit, CAML query and options in a GetListItems SOAP envelope.
            // The arguments are concatenated exactly as passed, with no escaping at this step.
            sb.Append("\tSpCAMLQuery= '<?xml version=\"1.0\" encoding=\"utf-8\"?>';");
            sb.Append("\tSpCAMLQuery+='<soap:Envelope xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\">';");
            sb.Append("\tSpCAMLQuery+='<soap:Body>';");
            sb.Append("\tSpCAMLQuery+='<GetListItems xmlns=\"http://schemas.microsoft.com/sharepoint/soap/\">'; ");
            sb.Append("\tSpCAMLQuery+='<listName>'+ListName+'</listName>' ;");
            sb.Append("\tSpCAMLQuery+='<rowLimit>'+ItemLimit+'</rowLimit>' ;");
            sb.Append("\tSpCAMLQuery+='<query>'+Query+'</query>' ;\t\t");
            sb.Append("\tSpCAMLQuery+='<queryOptions>'+QueryOptions+'</queryOptions>' ;\t");
            sb.Append("\tSpCAMLQuery+='</GetListItems></soap:Body></soap:Envelope>' ;");
            sb.Append("\tvar serverUrl = SiteURL+'/_vti_bin/Lists.asmx?wsdl' ;");
            sb.Append("\tif (this.HttpObject==null)");
            sb.Append("\t{");
            sb.Append("\t\tif (window.XMLHttpRequest)");
            sb.Append("\t\t{ ");
            sb.Append("\t\t\tthis.HttpObject = new XMLHttpRequest();\t\t");
            sb.Append("\t\t} ");
            sb.Append("\t\telse if (window.ActiveXObject)");
            sb.Append("\t\t{ ");
            sb.Append("\t\t\tthis.HttpObject = new ActiveXObject(\"MSXML2.XMLHTTP.3.0\");");
            sb.Append("\t\t}");
            sb.Append("\t}\t    ");
            // Posts asynchronously to the site's lists.asmx, with a SOAPAction header naming
            // GetListItems.
            sb.Append("\tthis.HttpObject.open(\"POST\", SiteURL + \"/_vti_bin/lists.asmx\", true); \t");
            sb.Append("\tthis.HttpObject.setRequestHeader(\"Content-Type\",\"text/xml; charset=utf-8\"); ");
            sb.Append("\tthis.HttpObject.setRequestHeader(\"Host\", Host); ");
            sb.Append("\tthis.HttpObject.setRequestHeader(\"SOAPAction\",\"http://schemas.microsoft.com/sharepoint/soap/GetListItems\");");
            // Binds the answer handler for this same UniqueID, so each instance's answers fill its
            // own table.
            sb.AppendFormat("\tthis.readyStateChangeHandler = AjaxAnswer_{0};\t",UniqueID);
            sb.Append("\tthis.HttpObject.onreadystatechange = this.readyStateChangeHandler; \t\t");
            sb.Append("\tthis.HttpObject.send(SpCAMLQuery); \t");
            sb.Append("\twindow.status = \"SOAP request sent...\";");
            sb.Append("}");
            sb.AppendFormat("function SetFieldValue_{0}()", UniqueID);
            sb.Append("{");
            // Picking a suggestion fills both boxes and hides the table again.
            sb.AppendFormat("  SetTextField_{0}(this.ID,this.innerHTML);QueryHandler.TargetObject.style.visibility='hidden';", UniqueID);
            sb.Append("}");
            sb.AppendFormat("function SetFieldValueIE_{0}(event)", UniqueID);
            sb.Append("{");
            sb.AppendFormat("  SetTextField_{0}(event.srcElement.ID,event.srcElement.innerText);QueryHandler.TargetObject.style.visibility='hidden';", UniqueID);
            sb.Append("}");
            sb.Append("</script>");
            return sb.ToString();
        }
        /// <summary>
        /// Builds the inline onkeyup script. The Prefix, ItemLimit, host name, web URL and list ID
        /// are fixed into the text when the page is built.
        /// </summary>
        private string ClientCodeOnKeyUp()
        {
            StringBuilder sb = new StringBuilder();
            // Queries only once the box holds at least Prefix characters. With Prefix 2, typing
            // "a" does nothing and "ab" sends a request; between one and Prefix-1 characters
            // neither branch runs, so the earlier suggestions stay.
            sb.AppendFormat("if(this.value != '' && this.value.length >= {0})",CurrentCustomLookup.Prefix);
            sb.Append("{");
            // Key codes 26 to 90, which include letters, digits, space and the arrow keys, and 8
            // for backspace start a search; other keys do not.
            sb.Append("if((event.keyCode > 25 && event.keyCode<=90)||event.keyCode==8){");            
            sb.AppendFormat("QueryHandler = new AjaxQuery_{0}(",UniqueID);
            sb.AppendFormat("\"http://{0}/\",",SPContext.Current.Site.HostName);
            sb.AppendFormat("\"{0}\",",SPContext.Current.Web.Url);
            sb.AppendFormat("unescape(\"{0}\"),",CurrentField.LookupList);
            // Searches titles that begin with the typed text, ordered by title; the text passes
            // through CAMLCompliant before it is inserted into the CAML.
            sb.Append("\"<Query><OrderBy><FieldRef Name='Title'/></OrderBy><Where><BeginsWith><FieldRef Name='Title'/><Value Type='Text'>\"+CAMLCompliant(this.value)+\"</Value></BeginsWith></Where></Query>\",");
            sb.Append("\"<QueryOptions><IncludeMandatoryColumns>TRUE</IncludeMandatoryColumns></QueryOptions>\",");
            // The field's ItemLimit becomes the request's rowLimit, capping the number of
            // suggestions.
            sb.AppendFormat("{0},",CurrentCustomLookup.ItemLimit);
            sb.AppendFormat("\"{0}\")",ClientListValues);
            sb.Append("}");
            sb.Append("}");
            // Clearing the box empties the suggestion table and the chosen value without a server call.
            sb.Append("else if(this.value == '')");
            sb.Append("{");
            sb.AppendFormat("var TheTarget=document.getElementById(\"{0}\");TheTarget.removeChild(TheTarget.tBodies[0]);TheTarget.appendChild(document.createElement('TBODY'));GetTargetFieldValue_{1}().value='';",ClientListValues,UniqueID);
            sb.Append("}");
            return sb.ToString();
        }
        /// <summary>
        /// Base rendering comes first, so the table is written after the template's boxes; display
        /// mode adds nothing.
        /// </summary>
        protected override void Render(HtmlTextWriter output)
        {
            base.Render(output);
            if (ControlMode == SPControlMode.Edit || ControlMode == SPControlMode.New)
            {
                if (AccessListOk)
                {
                    // Positioned absolutely with a high z-index so suggestions float over the
                    // form. Its id equals ClientListValues, which the script fills.
                    output.Write("<br/><table style=\"background-color:white;font-family:verdana;font-size:10px;position:absolute;z-index:100000\" id=\"{0}\"><tbody></tbody></table>",ClientListValues);
                }
                else
                {
                    output.Write("<br/><table style=\"background-color:white;color:red;position:absolute\"><tbody><tr><td>You don't have access to the source list</td></tr></tbody></table>");
                }
            }
        }
    }
}

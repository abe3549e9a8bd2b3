/*
 * Tests the custom lookup field's editor against the in-memory example web, each inside the fake
 * request that InRequest sets up. The nested Editor subclass gives the tests handles on the
 * dropdown and two text boxes that the editor otherwise gets from its .ascx. Each test first calls
 * InitializeWithField, with null for a new field or with a stored field from Existing. It then
 * either reads the boxes, or fills them and calls OnSaveChange. Saved values are checked on a
 * fresh instance taken from Fields, because the collection keeps its own copy of each field's
 * settings.
 */
using System;
using System.Linq;
using System.Web.UI.WebControls;
using CustomLookupFieldWithAJAX;
using Microsoft.SharePoint;
using Xunit;

public class CustomLookupFieldEditorTests : InRequest
{
    // The boxes that the editor's .ascx declares.
    class Editor : CustomLookupFieldEditor
    {
        /// <summary>
        /// Fills the editor's control slots with fresh boxes, because no page loads the editor's
        /// template in these tests.
        /// </summary>
        public Editor()
        {
            TargetLookupList = new DropDownList();
            ItemLimitControl = new TextBox();
            PrefixControl = new TextBox();
        }
        public DropDownList Lists { get { return TargetLookupList; } }
        /// <summary>
        /// EnsureChildControls runs first, so whatever the editor's CreateChildControls does to the
        /// box has already happened before a test reads or writes it.
        /// </summary>
        public TextBox ItemLimit { get { EnsureChildControls(); return ItemLimitControl; } }
        public TextBox Prefix { get { EnsureChildControls(); return PrefixControl; } }
    }

    /// <summary>
    /// Add copies the field's settings before ItemLimit and Prefix are set, so Update is needed to
    /// store 4 and 3; the field returned is a new instance built from that stored copy.
    /// </summary>
    static CustomLookup Existing(string name)
    {
        CustomLookup field = NewField(name);
        field.LookupList = List("Countries").ID.ToString();
        Fields.Add(field);
        field.ItemLimit = 4;
        field.Prefix = 3;
        field.Update();
        return (CustomLookup)Fields[name];
    }

    [Fact]
    public void A_new_field_is_offered_the_visible_lists_and_the_defaults()
    {
        Editor editor = new Editor();
        editor.InitializeWithField(null);
        Assert.Equal(new[] { "Countries", "Salaries", "Orders" }, editor.Lists.Items.Cast<ListItem>().Select(i => i.Text));
        Assert.True(editor.Lists.Enabled);
        Assert.Equal("10", editor.ItemLimit.Text);
        Assert.Equal("1", editor.Prefix.Text);
    }

    [Fact]
    public void An_existing_field_shows_its_values_and_its_list_fixed()
    {
        Editor editor = new Editor();
        editor.InitializeWithField(Existing("Shown"));
        // An existing field is offered only the list it already points at.
        Assert.Equal(new[] { "Countries" }, editor.Lists.Items.Cast<ListItem>().Select(i => i.Text));
        Assert.False(editor.Lists.Enabled);
        Assert.Equal("4", editor.ItemLimit.Text);
        Assert.Equal("3", editor.Prefix.Text);
    }

    [Fact]
    public void Saving_a_new_field_points_it_at_the_chosen_list_and_stores_the_values_when_added()
    {
        Editor editor = new Editor();
        editor.InitializeWithField(null);
        // The dropdown is chosen by the value "Orders", yet the saved field must hold that list's
        // id rather than its title.
        editor.Lists.SelectedValue = "Orders";
        editor.ItemLimit.Text = "3";
        editor.Prefix.Text = "2";
        CustomLookup field = NewField("Created");
        // For a new field the editor saves before the field is in the collection; the assertions
        // below read a fresh copy, so they see only what Add stored.
        editor.OnSaveChange(field, true);
        Fields.Add(field);
        CustomLookup stored = (CustomLookup)Fields["Created"];
        Assert.Equal(List("Orders").ID.ToString(), stored.LookupList);
        Assert.Equal(SPContext.Current.Web.ID, stored.LookupWebId);
        Assert.Equal("Title", stored.LookupField);
        Assert.Equal(3u, stored.ItemLimit);
        Assert.Equal(2u, stored.Prefix);
    }

    [Fact]
    public void Saving_an_existing_field_sets_the_values_an_empty_box_keeps_one_and_text_throws()
    {
        CustomLookup field = Existing("Changed");
        Editor editor = new Editor();
        editor.InitializeWithField(field);
        editor.ItemLimit.Text = "6";
        // An empty box leaves the stored Prefix of 3 in place.
        editor.Prefix.Text = "";
        editor.OnSaveChange(field, false);
        Assert.Equal(6u, field.ItemLimit);
        Assert.Equal(3u, field.Prefix);
        editor.ItemLimit.Text = "six";
        Assert.Throws<FormatException>(() => editor.OnSaveChange(field, false));
    }
}

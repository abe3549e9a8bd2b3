/*
 * Gives every test a fresh fake request, so SPContext.Current builds a new context over the
 * in-memory web loaded from site.xml, then tests how the custom lookup field stores and validates
 * values. Test parallelization is turned off; the stub's lists are static, and the tests add
 * fields to them.
 */
using System;
using System.IO;
using System.Web;
using CustomLookupFieldWithAJAX;
using Microsoft.SharePoint;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test runs in a request of its own on the example's web; field names keep tests apart.
public abstract class InRequest
{
    protected InRequest()
    {
        // This must be set before the stub first touches SPWeb, whose static list is loaded only
        // once and never reads the variable again.
        Environment.SetEnvironmentVariable("SP_DATA_FILE", "site.xml");
        // A new HttpContext starts with empty Items, so SPContext.Current builds a fresh context
        // for this test.
        HttpContext.Current = new HttpContext(new HttpRequest("", "http://localhost/", ""), new HttpResponse(TextWriter.Null));
    }
    protected static SPList List(string title) { return SPContext.Current.Web.Lists[title]; }
    protected static SPFieldCollection Fields { get { return List("Orders").Fields; } }
    /// <summary>
    /// The new field is not in Orders' collection until Fields.Add is called.
    /// </summary>
    protected static CustomLookup NewField(string name) { return new CustomLookup(Fields, "CustomLookup", name); }
}

public class CustomLookupTests : InRequest
{
    [Fact]
    public void Init_reads_the_stored_values_else_10_and_1()
    {
        CustomLookup field = NewField("Stored");
        Assert.Equal(10u, field.ItemLimit);
        Assert.Equal(1u, field.Prefix);
        Fields.Add(field);
        field.ItemLimit = 4;
        field.Prefix = 3;
        // Add copied the field before 4 and 3 were set, so without Update the read below would
        // still give 10 and 1.
        field.Update();
        CustomLookup again = (CustomLookup)Fields["Stored"];
        Assert.Equal(4u, again.ItemLimit);
        Assert.Equal(3u, again.Prefix);
    }

    [Fact]
    public void Values_cached_for_a_new_field_are_written_when_it_is_added_then_dropped()
    {
        CustomLookup field = NewField("Cached");
        field.UpdateItemLimitProp(7);
        field.UpdatePrefixProp(5);
        Fields.Add(field);
        CustomLookup stored = (CustomLookup)Fields["Cached"];
        Assert.Equal(7u, stored.ItemLimit);
        Assert.Equal(5u, stored.Prefix);
        // A second new field gets the defaults again, so nothing cached for the first one carries
        // over.
        CustomLookup other = NewField("Other");
        Assert.Equal(10u, other.ItemLimit);
        Assert.Equal(1u, other.Prefix);
    }

    [Fact]
    public void A_required_field_refuses_an_empty_value_and_one_that_is_not_passes_it_on()
    {
        CustomLookup field = NewField("Validated");
        field.Required = true;
        foreach (object empty in new object[] { null, "" })
            Assert.Equal("Please fill in this mandatory field", Assert.Throws<SPFieldValidationException>(() => field.GetValidatedString(empty)).Message);
        // A non-empty value passes through as its string: "2" + ";#" + "Belgium" gives
        // "2;#Belgium".
        Assert.Equal("2;#Belgium", field.GetValidatedString(new SPFieldLookupValue("2;#Belgium")));
        field.Required = false;
        Assert.Null(field.GetValidatedString(null));
        // When the field is not required, "" comes back unchanged; SPListItem.Update later stores
        // an empty value as null.
        Assert.Equal("", field.GetValidatedString(""));
    }
}

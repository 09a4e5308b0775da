/*
 * Checks client rules that run without a server: name and phone normalisation, consent mapping,
 * display-value fallbacks on users and ticket rows, row copying, search querystring building and
 * its guards, search-option lookup precedence, and how API error bodies and statuses become
 * exception fields. Most tests call static helpers or build models directly. Only the catalog test
 * goes through an HTTP path, using a private handler that is also the client factory and serves
 * options from a dictionary the test changes between lookups.
 */
using System.Net;
using System.Text.Json;
using Landelin.Glpi.Client.Models.Assets;
using Landelin.Glpi.Client.Models.Dropdowns;
using Landelin.Glpi.Client.Models.Tickets;
using Landelin.Glpi.Client.Models.Users;
using Landelin.Glpi.Client.Search;
using Microsoft.Extensions.Logging.Abstractions;

namespace Landelin.Glpi.Client.Tests;

/// <summary>Rules that need no server: names, numbers, display values (job 23), search building, error bodies.</summary>
public class RulesTests
{
    [Fact]
    public void NomeCanonico_ignores_case_and_redundant_spaces()
    {
        // Normalizza upper-cases, trims and collapses inner runs of spaces to one, so "  alfa
        // srl " becomes "ALFA SRL".
        Assert.Equal("ALFA SRL", NomeCanonico.Normalizza("  alfa   srl "));
        // Coincidono compares after normalising, so case and spacing differences still match while
        // different words do not.
        Assert.True(NomeCanonico.Coincidono("ALFA SRL", "Alfa  Srl"));
        Assert.False(NomeCanonico.Coincidono("Alfa Srl", "Alfa Spa"));
        // SoloCifre keeps only digits, so the hyphen is dropped.
        Assert.Equal("12345678901", NomeCanonico.SoloCifre("12345-678901"));
    }

    [Fact]
    public void NumeroTelefono_cleans_and_splits_fields()
    {
        // The +39 prefix and the spaces are removed, leaving ten digits.
        Assert.Equal("3331234567", NumeroTelefono.Normalizza("+39 333 1234567"));
        // A short part after the slash replaces the tail of the first number: "12" takes the place
        // of the last two digits of 0742368011, giving 0742368012.
        Assert.Equal(["0742368011", "0742368012"], NumeroTelefono.Separa("0742368011/12")!);
        // A full number after the slash stands alone, and spaces around the slash and inside each
        // number are removed; the next line shows that the +39 prefix is also dropped from the
        // first part.
        Assert.Equal(["3331234567", "0742368011"], NumeroTelefono.Separa("333 1234567 / 0742368011")!);
        Assert.Equal(["3331234567", "0742368011"], NumeroTelefono.Separa("+39 333 1234567 / 0742368011")!);
        // Normalizza expects a single number and returns null when the field holds two.
        Assert.Null(NumeroTelefono.Normalizza("333 1234567 / 0742368011"));
        // Text that is not a number makes Separa return null rather than a partial list.
        Assert.Null(NumeroTelefono.Separa("interno 12"));
        // The whole field is rejected when any part is rejected, even though the first part is
        // valid here.
        Assert.Null(NumeroTelefono.Separa("3331234567 / 123 45"));
        // A blank field gives an empty list, not null, so callers can tell "no number" from
        // "unreadable".
        Assert.Empty(NumeroTelefono.Separa(" ")!);
        Assert.True(NumeroTelefono.EFisso("0742368011"));
    }

    [Fact]
    public void ConsensoMapper_maps_consent_both_ways()
    {
        // The value 1 gives null while the field is not yet confirmed, so an unconfirmed flag
        // counts as unknown rather than true.
        Assert.Null(ConsensoMapper.ToConsenso(1, giaConfermati: false));
        // Once confirmed, 1 maps to true and a missing value maps to false.
        Assert.True(ConsensoMapper.ToConsenso(1, giaConfermati: true));
        Assert.False(ConsensoMapper.ToConsenso(null, giaConfermati: true));
        // In the other direction, true is written as 1 and an unknown null as 0.
        Assert.Equal(1, ConsensoMapper.ToGlpi(true));
        Assert.Equal(0, ConsensoMapper.ToGlpi(null));
    }

    [Fact]
    public void User_display_values_fall_back_in_order()
    {
        // Initials take the first letter of the first name and of the surname, upper-cased.
        Assert.Equal("MR", new UserModel { Firstname = "mario", Realname = "rossi" }.Initials);
        Assert.Equal("XI", new UserModel { Name = "x" }.Initials);
        // With only a blank login, Initials falls back to the fixed "IT".
        Assert.Equal("IT", new UserModel { Name = " " }.Initials);
        // FullName prefers first name plus surname over the login and keeps the case as given.
        Assert.Equal("mario rossi", new UserModel { Firstname = "mario", Realname = "rossi", Name = "mrossi" }.FullName);
        Assert.Equal("mrossi", new UserModel { Name = "mrossi" }.FullName);

        // DisplayName puts the surname before the first name.
        Assert.Equal("Rossi Mario", new UserLookupResult(1, "mrossi", "Rossi", "Mario", null).DisplayName);
        // A blank surname falls back to the login, and with no names at all the next line falls
        // back to "#" followed by the id.
        Assert.Equal("mrossi", new UserLookupResult(1, "mrossi", " ", null, null).DisplayName);
        Assert.Equal("#42", new UserLookupResult(42, null, null, null, null).DisplayName);
    }

    [Fact]
    public void Ticket_row_gives_display_and_type_values()
    {
        // Keys are search-option ids written as strings: field 5 holds technicians as an array and
        // field 14 holds the type as a string.
        var row = JsonSerializer.Deserialize<TicketSearchResponseDetailModel>(
            """{"2": 7, "12": 2, "5": ["alice", "", "bob"], "8": 12, "14": "2"}""")!;
        // Field 12 with value 2 is read as PROCESSING_ASSIGNED.
        Assert.Equal(TicketStatus.PROCESSING_ASSIGNED, row.Status);
        // Empty names in the technician array are dropped and the rest are joined with a comma and
        // a space.
        Assert.Equal("alice, bob", row.TechnicianDisplayName);
        // The group field holds the number 12, and it is shown as the text "12".
        Assert.Equal("12", row.AssignedGroupDisplayName);
        // The type string "2" is parsed to the integer 2.
        Assert.Equal(2, row.TicketTypeId);

        // A null technician list gives null rather than an empty string, and an empty type string
        // gives a null id.
        var empty = JsonSerializer.Deserialize<TicketSearchResponseDetailModel>("""{"2": 8, "5": null, "14": ""}""")!;
        Assert.Null(empty.TechnicianDisplayName);
        Assert.Null(empty.TicketTypeId);
    }

    [Fact]
    public void DeepCopy_copies_the_row_and_shares_the_printer_model()
    {
        var original = new DevicesSearchModel { Id = 3, Name = "Toner", SerialNumber = "S1", PrinterModel = new PrinterModel { Model = "M" } };
        // Changing the copy's Name leaves the original alone, while PrinterModel stays the same
        // object in both.
        var copy = original.DeepCopy();
        copy.Name = "Altro";
        Assert.Equal("Toner", original.Name);
        Assert.Equal("S1", copy.SerialNumber);
        Assert.Same(original.PrinterModel, copy.PrinterModel);
    }

    [Fact]
    public void SearchQuery_builds_the_querystring()
    {
        var query = GlpiSearchQuery.For("Computer")
            .Where(1, SearchType.Contains, "a b")
            .And(5, SearchType.Equals)
            .AndNot(6, SearchType.NotEquals, "x")
            .Display(2, 1, 2)
            .Range(0, 49)
            .SortBy(1, SortOrder.Desc)
            .WithUidColumns()
            .WithRawData(false);

        // Criteria are numbered in call order. The first has no link and later ones carry AND or
        // "AND NOT", with the space escaped as %20. A missing value is written as empty, Display
        // emits one forcedisplay entry per id, and the range is written as start-end.
        Assert.Equal(
            "search/Computer?criteria[0][field]=1&criteria[0][searchtype]=contains&criteria[0][value]=a%20b"
            + "&criteria[1][field]=5&criteria[1][searchtype]=equals&criteria[1][value]=&criteria[1][link]=AND"
            + "&criteria[2][field]=6&criteria[2][searchtype]=notequals&criteria[2][value]=x&criteria[2][link]=AND%20NOT"
            + "&forcedisplay[0]=2&forcedisplay[1]=1&range=0-49&sort=1&order=DESC&uid_cols=true&rawdata=false",
            query.Build());
        // With nothing added, Build still ends in "?".
        Assert.Equal("search/User?", GlpiSearchQuery.For("User").Build());
    }

    [Fact]
    public void SearchQuery_rejects_misplaced_criteria_and_bad_ranges()
    {
        // Or before any Where throws because a linked criterion needs one before it, and a second
        // Where throws because Where only starts the list.
        Assert.Throws<InvalidOperationException>(() => GlpiSearchQuery.For("User").Or(1, SearchType.Contains, "a"));
        Assert.Throws<InvalidOperationException>(() => GlpiSearchQuery.For("User").Where(1, SearchType.Contains).Where(2, SearchType.Contains));
        // A negative start and an end below the start are both out of range, and a blank item type
        // is rejected.
        Assert.Throws<ArgumentOutOfRangeException>(() => GlpiSearchQuery.For("User").Range(-1, 3));
        Assert.Throws<ArgumentOutOfRangeException>(() => GlpiSearchQuery.For("User").Range(5, 4));
        Assert.Throws<ArgumentException>(() => GlpiSearchQuery.For(" "));
    }

    [Fact]
    public async Task Catalog_prefers_uid_then_field_then_uid_suffix_then_name()
    {
        // Each option matches "serial" through a different key: the name on 1, a uid ending in
        // ".serial" on 2, the field on 3 and the whole uid on 4.
        var options = new Dictionary<string, string>
        {
            ["1"] = """{"name": "serial", "uid": "T.a", "field": "b"}""",
            ["2"] = """{"name": "x", "uid": "T.Sub.serial", "field": "c"}""",
            ["3"] = """{"name": "y", "uid": "T.d", "field": "serial"}""",
            ["4"] = """{"name": "z", "uid": "serial", "field": "e"}""",
        };
        var catalog = new GlpiSearchOptionCatalog(new ListSearchOptions(options), NullLogger<GlpiSearchOptionCatalog>.Instance);
        // After each lookup the loop removes the winning option and clears the cache, so each pass
        // shows the next tier in the order 4, 3, 2, 1; querying "SERIAL" shows that matching
        // ignores case.
        foreach (var expected in new[] { 4, 3, 2, 1 })
        {
            Assert.Equal(expected, (await catalog.FindAsync("T", "SERIAL"))!.Id);
            options.Remove(expected.ToString());
            // Without Invalidate the catalog would return its cached list and find the removed
            // option again.
            catalog.Invalidate();
        }
    }

    /// <summary>Answers listSearchOptions with the options it holds at the time of the call.</summary>
    private sealed class ListSearchOptions(Dictionary<string, string> options) : DelegatingHandler, IHttpClientFactory
    {
        /// <summary>
        /// The client does not own the handler, so disposing a client leaves this instance usable
        /// for later calls.
        /// </summary>
        public HttpClient CreateClient(string name) => new(this, disposeHandler: false) { BaseAddress = new Uri("http://glpi/") };

        /// <summary>
        /// The body is built on every call from the current dictionary, after a non-numeric
        /// "common" entry, so removals by the test show up on the next load.
        /// </summary>
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken) =>
            Task.FromResult(new HttpResponseMessage(HttpStatusCode.OK)
            {
                Content = new StringContent("{\"common\": \"x\"" + string.Concat(options.Select(o => $", \"{o.Key}\": {o.Value}")) + "}"),
            });
    }

    /// <summary>
    /// In an array body the first string is the code and the element after it is the message, so a
    /// leading status number is passed over and extra elements are ignored. An object, non-JSON or
    /// null body gives no code and a message ending with the resource.
    /// </summary>
    [Theory]
    [InlineData("""["ERROR_ITEM_NOT_FOUND", "Item non trovato"]""", "ERROR_ITEM_NOT_FOUND", "ERROR_ITEM_NOT_FOUND - Item non trovato")]
    [InlineData("""[404, "ERROR_X", "msg", "altro"]""", "ERROR_X", "ERROR_X - msg")]
    [InlineData("""["ERROR_SOLO"]""", "ERROR_SOLO", "ERROR_SOLO - ")]
    [InlineData("""{"message": "oggetto"}""", null, "su 'Ticket/1'.")]
    [InlineData("<html>", null, "su 'Ticket/1'.")]
    [InlineData(null, null, "su 'Ticket/1'.")]
    public void ApiException_reads_the_error_body(string? body, string? code, string messageEnd)
    {
        var exception = GlpiApiException.FromResponse(HttpStatusCode.BadRequest, body, "Ticket/1");
        Assert.Equal(code, exception.ErrorCode);
        Assert.EndsWith(messageEnd, exception.Message);
        // The raw body is kept unchanged in every case, including null.
        Assert.Equal(body, exception.RawBody);
    }

    /// <summary>
    /// A 400 counts as a validation error, a 502 as a server error, and a 401 as neither.
    /// </summary>
    [Theory]
    [InlineData(HttpStatusCode.BadRequest, true, false)]
    [InlineData(HttpStatusCode.Unauthorized, false, false)]
    [InlineData(HttpStatusCode.BadGateway, false, true)]
    public void ApiException_classifies_the_status(HttpStatusCode status, bool validation, bool server)
    {
        var exception = GlpiApiException.FromResponse(status, null, "x");
        Assert.Equal(validation, exception.IsValidationError);
        Assert.Equal(server, exception.IsServerError);
    }
}

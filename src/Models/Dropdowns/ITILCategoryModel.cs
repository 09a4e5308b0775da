/*
 * Binds GLPI ITIL categories in two shapes: ITILCategoryModel takes a full category item by its
 * named fields, and ITILCategoryModelSearch takes a search row whose columns come under numeric
 * keys. System.Text.Json fills both, and the three ignored flags are left for other code to set.
 */
using System.Text.Json.Serialization;
using Landelin.Glpi.Client.Models.Common;

namespace Landelin.Glpi.Client.Models.Dropdowns;

public class ITILCategoryModel
{
    [JsonPropertyName("id")]
    public int Id { get; set; }

    /// <summary>
    /// Only this id is nullable, so a JSON null here deserializes to null; a null in any other int
    /// property makes System.Text.Json throw.
    /// </summary>
    [JsonPropertyName("entities_id")]
    public int? EntitiesId { get; set; }

    /// <summary>
    /// Flags such as this are ints, so the payload must send 0 or 1; a JSON true or false fails to
    /// deserialize.
    /// </summary>
    [JsonPropertyName("is_recursive")]
    public int IsRecursive { get; set; }

    [JsonPropertyName("itilcategories_id")]
    public int ItilcategoriesId { get; set; }

    [JsonPropertyName("name")]
    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// Strings without an initializer stay null when the key is absent, unlike Name, which defaults
    /// to empty.
    /// </summary>
    [JsonPropertyName("completename")]
    public string Completename { get; set; }

    [JsonPropertyName("comment")]
    public string Comment { get; set; }

    [JsonPropertyName("level")]
    public int Level { get; set; }

    [JsonPropertyName("knowbaseitemcategories_id")]
    public int KnowbaseitemcategoriesId { get; set; }

    [JsonPropertyName("users_id")]
    public int UsersId { get; set; }

    [JsonPropertyName("groups_id")]
    public int GroupsId { get; set; }

    [JsonPropertyName("code")]
    public string Code { get; set; }

    [JsonPropertyName("ancestors_cache")]
    public string AncestorsCache { get; set; }

    [JsonPropertyName("sons_cache")]
    public string SonsCache { get; set; }

    [JsonPropertyName("is_helpdeskvisible")]
    public int IsHelpdeskvisible { get; set; }

    [JsonPropertyName("tickettemplates_id_incident")]
    public int TickettemplatesIdIncident { get; set; }

    [JsonPropertyName("tickettemplates_id_demand")]
    public int TickettemplatesIdDemand { get; set; }

    [JsonPropertyName("changetemplates_id")]
    public int ChangetemplatesId { get; set; }

    [JsonPropertyName("problemtemplates_id")]
    public int ProblemtemplatesId { get; set; }

    [JsonPropertyName("is_incident")]
    public int IsIncident { get; set; }

    [JsonPropertyName("is_request")]
    public int IsRequest { get; set; }

    [JsonPropertyName("is_problem")]
    public int IsProblem { get; set; }

    [JsonPropertyName("is_change")]
    public int IsChange { get; set; }

    [JsonPropertyName("date_mod")]
    public string DateMod { get; set; }

    [JsonPropertyName("date_creation")]
    public string DateCreation { get; set; }

    [JsonPropertyName("links")]
    public List<Link> Links { get; set; }

    /// <summary>
    /// Ignored by the serializer in both directions, so these three flags are always false after
    /// deserialization until set elsewhere.
    /// </summary>
    [JsonIgnore]
    public bool MandatoryCf { get; set; }

    [JsonIgnore]
    public bool NeedTechnicalApprovance { get; set; }

    [JsonIgnore]
    public bool RequireManagerValidation { get; set; }
}

public class ITILCategoryModelSearch
{
    /// <summary>
    /// Keys must match the search row's column keys exactly, as strings; a column absent from the
    /// row leaves the property at its default.
    /// </summary>
    [JsonPropertyName("2")]
    public int Id { get; set; }

    [JsonPropertyName("76676")]
    public int HomeVisibility { get; set; }

    [JsonPropertyName("76682")]
    public string MacroCategory { get; set; }

    [JsonPropertyName("76677")]
    public string Template { get; set; }

    [JsonPropertyName("76683")]
    public string Icon { get; set; }

    [JsonPropertyName("76685")]
    public string SubTitle { get; set; }

    [JsonPropertyName("76691")]
    public string ExternalLink { get; set; }
}

/*
 * Wraps a user edit payload under the "input" JSON key.
 */
using System.Text.Json.Serialization;

namespace Landelin.Glpi.Client.Models.Users;

public class UserEditRoot
{
    [JsonPropertyName("input")]
    public required UserEditInput Input { get; set; }
}

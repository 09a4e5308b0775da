using System.ComponentModel.DataAnnotations;

namespace Landelin.Glpi.Client;

/// <summary>
/// Impostazioni del client GLPI, lette dalla sezione "Glpi" o impostate da codice.
/// </summary>
public sealed class GlpiOptions
{
    /// <summary>Indirizzo assoluto dell'API REST, con la barra finale (es. <c>https://glpi/apirest.php/</c>).</summary>
    [Required]
    public string ApiUri { get; set; } = string.Empty;

    [Required]
    public string AppToken { get; set; } = string.Empty;

    [Required]
    public string UserToken { get; set; } = string.Empty;

    public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(30);

    /// <summary>Durata oltre la quale il Session-Token viene riaperto.</summary>
    public TimeSpan SessionLifetime { get; set; } = TimeSpan.FromMinutes(20);

    /// <summary>Searchoption del richiedente di un ticket.</summary>
    public int TicketRequesterFieldId { get; set; } = 4;
}

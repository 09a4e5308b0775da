using System.Text.Json.Serialization;

namespace Landelin.Glpi.Client.Models.Users
{
    /*info tabelle GLPI
        Settore – id 76679
        Stanza – id 76680
        Piano – id 76678
        Accettazione Privacy – id 76681
        Contatto Ufficio – id 76697

        Contatto Ufficio Rubrica – id 76700
        Contatto Ufficio Ai – id 76701

        Recapito Uno – id 76702
        Recapito Uno Rubrica – id 76703
        Recapito Uno Ai – id 76704

        Recapito Due – id 76705
        Recapito Due Rubrica – id 76706
        Recapito Due Ai – id 76707

        Recapiti Confermati Il – id 76708
    */
    public record UserSearchResponseDetailModel(
        [property: JsonPropertyName("2")]
        int Id,

        [property: JsonPropertyName("1")]
        string Name,

        [property: JsonPropertyName("15")]
        int AuthType,

        [property: JsonPropertyName("76678")]
        string Piano,

        [property: JsonPropertyName("76679")]
        string Settore,

        [property: JsonPropertyName("76680")]
        string Stanza,

        [property: JsonPropertyName("76681")]
        string AccettazionePrivacy,

        [property: JsonPropertyName("76697")]
        string? ContattoUfficio = null,

        [property: JsonPropertyName("76700")]
        int? ContattoUfficioRubrica = null,

        [property: JsonPropertyName("76701")]
        int? ContattoUfficioAi = null,

        [property: JsonPropertyName("76702")]
        string? RecapitoUno = null,

        [property: JsonPropertyName("76703")]
        int? RecapitoUnoRubrica = null,

        [property: JsonPropertyName("76704")]
        int? RecapitoUnoAi = null,

        [property: JsonPropertyName("76705")]
        string? RecapitoDue = null,

        [property: JsonPropertyName("76706")]
        int? RecapitoDueRubrica = null,

        [property: JsonPropertyName("76707")]
        int? RecapitoDueAi = null,


        [property: JsonPropertyName("76708")]
        string? RecapitiConfermatiIl = null);



}

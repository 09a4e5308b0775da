/*
 * Maps a GLPI user JSON object onto settable properties and derives display values from them.
 * Initials and FullName are recomputed on each read and skipped by JSON serialization. Both rely
 * on the Iniziale helpers, which trim a value and keep its leading characters.
 */
using System.Text.Json.Serialization;

using Landelin.Glpi.Client.Models.Common;

namespace Landelin.Glpi.Client.Models.Users
{
    public class UserModel
    {
        #region Proprietà fornite direttamente da GLPI
        [JsonPropertyName("id")]
        public int Id { get; set; }

        [JsonPropertyName("phone")]
        public string Phone { get; set; }
            
        [JsonPropertyName("phone2")]
        public object Phone2 { get; set; }

        [JsonPropertyName("mobile")]
        public object Mobile { get; set; }

        [JsonPropertyName("realname")]
        public string Realname { get; set; }

        [JsonPropertyName("firstname")]
        public string Firstname { get; set; }

        [JsonPropertyName("locations_id")]
        public int LocationsId { get; set; }

        [JsonPropertyName("entities_id")]
        public int? EntitiesId { get; set; }

        [JsonPropertyName("is_active")]
        public int IsActive { get; set; }

        [JsonPropertyName("is_deleted")]
        public int IsDeleted { get; set; }

        [JsonPropertyName("user_dn")]
        public string UserDn { get; set; }

        [JsonPropertyName("is_deleted_ldap")]
        public int IsDeletedLdap { get; set; }

        [JsonPropertyName("name")]
        public string Name { get; set; } = string.Empty;

        [JsonPropertyName("links")]
        public List<Link> Links { get; set; }
        #endregion

        #region Proprietà derivata
        [JsonIgnore]
        public string Initials
        {
            get
            {
                string iniziale1 = Iniziale(Firstname);
                string iniziale2 = Iniziale(Realname);
                string finto = Iniziale(Name, 2);

                // The trailing "IT" keeps the string at least two characters long, so the slice
                // cannot fail; e.g. "anna"/"rossi"/"mario" gives "ARMAIT" → "AR", only Name "x"
                // gives "XIT" → "XI", and all empty gives "IT".
                return $"{iniziale1}{iniziale2}{finto}IT".ToUpperInvariant()[..2];
            }
        }

        /// <summary>
        /// Null parts concatenate as empty, so Name is used only when both parts are missing or
        /// blank; Trim drops the joining space when one part is absent.
        /// </summary>
        [JsonIgnore]
        public string FullName => !string.IsNullOrWhiteSpace(Firstname + Realname) ? (Firstname + " " + Realname).Trim() : Name;
        #endregion
        #region Proprietà di utilità

        internal static string Iniziale(string valore)
        {
            return Iniziale(valore, 1);
        }

        /// <summary>
        /// Null or blank input yields an empty string; otherwise the trimmed value is cut to quante
        /// characters, or returned whole if shorter.
        /// </summary>
        internal static string Iniziale(string valore, int quante)
        {
            if (string.IsNullOrWhiteSpace(valore))
            { return string.Empty; }

            string pulito = valore.Trim();

            if (pulito.Length >= quante)
            { return pulito[..quante]; }

            return pulito;
        }
        #endregion



    }
}

namespace Landelin.Glpi.Client.Models.Users
{
    /// <summary>
    /// Converte i consensi privacy tra il formato booleano dell'app (true/false/null)
    /// e quello dei campi dropdown GLPI (1 = sì, 0 = no).
    /// </summary>
    public static class ConsensoMapper
    {
        /// <summary>
        /// Restituisce null se i recapiti non sono ancora stati confermati (etichetta da mostrare),
        /// altrimenti true/false in base al valore intero del campo.
        /// </summary>
        public static bool? ToConsenso(int? raw, bool giaConfermati) =>
            giaConfermati ? raw == 1 : null;

        /// <summary>Converte true/false/null al valore 1/0 da inviare a GLPI.</summary>
        public static int ToGlpi(bool? consenso) => consenso == true ? 1 : 0;
    }
}

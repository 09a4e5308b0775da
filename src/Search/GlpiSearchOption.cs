namespace Landelin.Glpi.Client.Search
{
    /// <summary>
    /// Una voce di GLPI::Search::getOptions(), gia' risolta. <see cref="Id"/> e' l'id numerico
    /// della colonna, quello usato da <c>criteria[n][field]</c>; <see cref="Uid"/> e' la chiave
    /// stabile (es. "User.realname") che resta uguale fra installazioni.
    /// </summary>
    public sealed record GlpiSearchOption(
        int Id,
        string Name,
        string Uid,
        string Table,
        string Field,
        string Datatype);
}

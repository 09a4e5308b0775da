using System;

namespace Landelin.Glpi.Client.Session;

/// <summary>Session-Token GLPI con il momento di acquisizione (per stimare la scadenza).</summary>
public sealed record GlpiSessionToken(string Value, DateTimeOffset AcquiredAt);

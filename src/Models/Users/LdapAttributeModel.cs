using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Landelin.Glpi.Client.Models.Users
{
    /// <summary>
    /// Reflects the Ldap original models.
    /// </summary>
    public record LdapAttributeModel(
        [property: JsonPropertyName("lastLogoff")] string LastLogoff,
        [property: JsonPropertyName("logonCount")] string LogonCount,
        [property: JsonPropertyName("telephoneNumber")] string TelephoneNumber,
        [property: JsonPropertyName("mail")] string Mail,
        [property: JsonPropertyName("selfReset1")] string SelfReset1,
        [property: JsonPropertyName("lastLogonTimestamp")] string LastLogonTimestamp,
        [property: JsonPropertyName("accountExpires")] string AccountExpires,
        [property: JsonPropertyName("displayName")] string DisplayName,
        [property: JsonPropertyName("description")] string Description,
        [property: JsonPropertyName("distinguishedName")] string DistinguishedName,
        [property: JsonPropertyName("codiceFiscale")] string CodiceFiscale,
        [property: JsonPropertyName("countryCode")] string CountryCode,
        [property: JsonPropertyName("objectGUID")] string ObjectGUID,
        [property: JsonPropertyName("dSCorePropagationData")] string DSCorePropagationData,
        [property: JsonPropertyName("uSNCreated")] string USNCreated,
        [property: JsonPropertyName("sn")] string Sn,
        [property: JsonPropertyName("memberOf")] IReadOnlyList<string> MemberOf,
        [property: JsonPropertyName("lockoutTime")] string LockoutTime,
        [property: JsonPropertyName("codePage")] string CodePage,
        [property: JsonPropertyName("userAccountControl")] string UserAccountControl,
        [property: JsonPropertyName("userPrincipalName")] string UserPrincipalName,
        [property: JsonPropertyName("lastLogon")] string LastLogon,
        [property: JsonPropertyName("ipPhone")] string IpPhone,
        [property: JsonPropertyName("physicalDeliveryOfficeName")] string PhysicalDeliveryOfficeName,
        [property: JsonPropertyName("whenCreated")] string WhenCreated,
        [property: JsonPropertyName("badPasswordTime")] string BadPasswordTime,
        [property: JsonPropertyName("uSNChanged")] string USNChanged,
        [property: JsonPropertyName("sAMAccountName")] string SAMAccountName,
        [property: JsonPropertyName("givenName")] string GivenName,
        [property: JsonPropertyName("instanceType")] string InstanceType,
        [property: JsonPropertyName("objectClass")] string ObjectClass,
        [property: JsonPropertyName("cn")] string Cn,
        [property: JsonPropertyName("whenChanged")] string WhenChanged,
        [property: JsonPropertyName("primaryGroupID")] string PrimaryGroupID,
        [property: JsonPropertyName("sAMAccountType")] string SAMAccountType,
        [property: JsonPropertyName("name")] string Name,
        [property: JsonPropertyName("objectSid")] string ObjectSid,
        [property: JsonPropertyName("badPwdCount")] string BadPwdCount,
        [property: JsonPropertyName("pwdLastSet")] string PwdLastSet,
        [property: JsonPropertyName("objectCategory")] string ObjectCategory
    );
}

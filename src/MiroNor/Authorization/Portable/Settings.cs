/*
 * Holds the authentication settings: sign-in and sign-out addresses, the signed-in user's name,
 * domain and reference, the access and refresh tokens with their timestamps, terms texts and
 * policy strings. Each value is read and written through the AppSettings base class's Get and Set,
 * which are passed a selector for the property itself. Every stored property is a data-contract
 * member, and those marked ExternalConfiguration include the addresses, terms and policies. The
 * two constructors differ only in whether a settings store is handed to the base.
 */
using System;
using System.Runtime.Serialization;
using MiroNor.Authorization.Portable.Resources;
using MiroNor.Common.Application.Policies;
using MiroNor.Common.Configuration;
using MiroNor.Common.Text;

namespace MiroNor.Authorization.Portable
{
    [DataContract]
    public sealed class Settings : 
        AppSettings<Settings>, 
        ISettings,
        IPoliciesSettings
    {
        /// <summary>
        /// Chains to the store-taking constructor with null, so the base receives no store.
        /// </summary>
        public Settings()
        : this(null)
        {
        }

        public Settings(ISettingsStore settingsStore)
        : base(settingsStore)
        {
        }

        [ExternalConfiguration]
        [DataMember]
        public string SignInUri
        {
            // Each accessor passes a selector for its own property; a property copied from a
            // neighbour must have its selector changed too, or it would reach the neighbour's
            // value.
            get => Get(p => p.SignInUri);
            set => Set(p => p.SignInUri, value);
        }

        [ExternalConfiguration]
        [DataMember]
        public string SignOutUri
        {
            get => Get(p => p.SignOutUri);
            set => Set(p => p.SignOutUri, value);
        }

        [DataMember]
        public string SignInDomain
        {
            get => Get(p => p.SignInDomain);
            set => Set(p => p.SignInDomain, value);
        }

        [DataMember]
        public string Username
        {
            get => Get(p => p.Username);
            set => Set(p => p.Username, value);
        }

        [DataMember]
        public string UserRef
        {
            get => Get(p => p.UserRef);
            set => Set(p => p.UserRef, value);
        }

        [DataMember]
        public string AccessToken
        {
            get => Get(p => p.AccessToken);
            set => Set(p => p.AccessToken, value);
        }

        [DataMember]
        public string RefreshToken
        {
            get => Get(p => p.RefreshToken);
            set => Set(p => p.RefreshToken, value);
        }

        /// <summary>
        /// AccountViewModel treats DateTime.MinValue converted to UTC as "not set" for these
        /// timestamps, so that value means no sign-in or token yet.
        /// </summary>
        [DataMember]
        public DateTime SignedInAt
        {
            get => Get(p => p.SignedInAt);
            set => Set(p => p.SignedInAt, value);
        }

        [DataMember]
        public DateTime TokenIssuedAt
        {
            get => Get(p => p.TokenIssuedAt);
            set => Set(p => p.TokenIssuedAt, value);
        }

        [DataMember]
        public DateTime TokenExpiresAt
        {
            get => Get(p => p.TokenExpiresAt);
            set => Set(p => p.TokenExpiresAt, value);
        }

        [ExternalConfiguration]
        [DataMember]
        public string WebAuthenticationSignInUri
        {
            get => Get(p => p.WebAuthenticationSignInUri);
            set => Set(p => p.WebAuthenticationSignInUri, value);
        }

        [ExternalConfiguration]
        [DataMember(Name="TermsAndConditionsGeneric")]
        public MultiLingualText GenericTermsAndConditions
        {
            get => Get(p => p.GenericTermsAndConditions);
            set => Set(p => p.GenericTermsAndConditions, value);
        }

        [ExternalConfiguration]
        [DataMember(Name="TermsAndConditionsCustomer")]
        public MultiLingualText CustomerTermsAndConditions
        {
            get => Get(p => p.CustomerTermsAndConditions);
            set => Set(p => p.CustomerTermsAndConditions, value);
        }

        [ExternalConfiguration]
        [DataMember]
        public string DomainsUri
        {
            get => Get(p => p.DomainsUri);
            set => Set(p => p.DomainsUri, value);
        }

        [ExternalConfiguration]
        [DataMember]
        public string Policies
        {
            get => Get(p => p.Policies);
            set => Set(p => p.Policies, value);
        }

        [ExternalConfiguration]
        [DataMember]
        public string PoliciesMetadata
        {
            get => Get(p => p.PoliciesMetadata);
            set => Set(p => p.PoliciesMetadata, value);
        }

        /// <summary>
        /// These three are computed, have no DataMember attribute and no setter, so they are
        /// neither stored nor serialized.
        /// </summary>
        public string ApplicationKey => "Auth";
        public string ApplicationVersion => "";
        public SettingsType SettingsType => SettingsType.Authentication;
    }
}

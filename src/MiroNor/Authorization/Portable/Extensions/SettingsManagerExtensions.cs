/*
 * Typed accessors over ISettingsManager for three kinds of stored state: the username of a sign-in
 * attempt, the username signed in through ADAL, and the accepted generic and customer terms and
 * conditions. Each setting lives under its own private string key, and every group offers set, get
 * and async delete. Terms are stored as an XML string and parsed back on read.
 */
using System.Threading.Tasks;
using MiroNor.Common.Configuration;
using MiroNor.Common.Text;

namespace MiroNor.Authorization.Portable.Extensions
{
    internal static class SettingsManagerExtensions
    {
        #region Sign in attempt

        /// <summary>
        /// Renaming any of these keys leaves values saved under the old key unread and undeleted by
        /// these methods.
        /// </summary>
        private const string SignInAttemptUsernameKey = "Attempt.SignIn.Username";

        public static void SetSignInAttemptUsername(this ISettingsManager @this, string username)
        {
            // The update callback ignores the previous value and returns the new username, so an
            // existing entry is replaced with the same value an add would store.
            @this.AddOrUpdate(SignInAttemptUsernameKey, username, (key, prev) => username);
        }

        public static string GetSignInAttemptUsername(this ISettingsManager @this)
        {
            return @this.GetOrDefault<string>(SignInAttemptUsernameKey);
        }

        public static Task DeleteSignInAttemptUsernameAsync(this ISettingsManager @this)
        {
            return @this.DeleteAsync(SignInAttemptUsernameKey);
        }

        #endregion


        #region Currently signed in through ADAL

        private const string CurrentSignedInUsernameSignedInThroughAdalKey = "SignedInThroughAdal.SignedIn.Username";

        public static void SetCurrentSignedInUsernameSignedInThroughAdal(this ISettingsManager @this, string username)
        {
            @this.AddOrUpdate(CurrentSignedInUsernameSignedInThroughAdalKey, username, (key, prev) => username);
        }

        public static string GetCurrentSignedInUsernameSignedInThroughAdal(this ISettingsManager @this)
        {
            return @this.GetOrDefault<string>(CurrentSignedInUsernameSignedInThroughAdalKey);
        }

        public static Task DeleteCurrentSignedInUsernameSignedInThroughAdalAsync(this ISettingsManager @this)
        {
            return @this.DeleteAsync(CurrentSignedInUsernameSignedInThroughAdalKey);
        }

        #endregion


        #region Terms and conditions

        #region Generic

        private const string AcceptedGenericTermsAndConditionsKey = "AcceptedGenericTermsAndConditions";

        public static MultiLingualText GetAcceptedGenericTermsAndConditions(this ISettingsManager @this)
        {
            // Example: after SetAcceptedGenericTermsAndConditions(null) the stored value is null,
            // so this check returns null without trying to parse.
            var xml = @this.GetOrDefault<string>(AcceptedGenericTermsAndConditionsKey);

            if (string.IsNullOrWhiteSpace(xml))
            {
                return null;
            }

            // Stored text that MultiLingualText.TryParse rejects also yields null, so callers
            // cannot tell a corrupt entry from a missing one.
            return MultiLingualText.TryParse(xml, out var multiLingualText) ? multiLingualText : null;
        }

        public static void SetAcceptedGenericTermsAndConditions(this ISettingsManager @this, MultiLingualText termsAndConditions)
        {
            // The null-conditional keeps a null argument from throwing. Null is then stored, and
            // the getter reads it back as null. Each save writes the element name mlText.
            var xml = termsAndConditions?.ToXml("mlText").ToString();

            @this.AddOrUpdate(AcceptedGenericTermsAndConditionsKey, xml, (key, current) => xml);
        }

        public static Task DeleteAcceptedGenericTermsAndConditionsAsync(this ISettingsManager @this)
        {
            return @this.DeleteAsync(AcceptedGenericTermsAndConditionsKey);
        }

        #endregion


        #region Customer

        private const string AcceptedCustomerTermsAndConditionsKey = "AcceptedCustomerTermsAndConditions";

        /// <summary>
        /// Same round trip as the generic terms, under a separate key so the two acceptances are
        /// kept apart.
        /// </summary>
        public static MultiLingualText GetAcceptedCustomerTermsAndConditions(this ISettingsManager @this)
        {
            var xml = @this.GetOrDefault<string>(AcceptedCustomerTermsAndConditionsKey);

            if (string.IsNullOrWhiteSpace(xml))
            {
                return null;
            }

            return MultiLingualText.TryParse(xml, out var multiLingualText) ? multiLingualText : null;
        }

        public static void SetAcceptedCustomerTermsAndConditions(this ISettingsManager @this, MultiLingualText termsAndConditions)
        {
            var xml = termsAndConditions?.ToXml("mlText").ToString();

            @this.AddOrUpdate(AcceptedCustomerTermsAndConditionsKey, xml, (key, current) => xml);
        }

        public static Task DeleteAcceptedCustomerTermsAndConditionsAsync(this ISettingsManager @this)
        {
            return @this.DeleteAsync(AcceptedCustomerTermsAndConditionsKey);
        }

        #endregion

        #endregion
    }
}

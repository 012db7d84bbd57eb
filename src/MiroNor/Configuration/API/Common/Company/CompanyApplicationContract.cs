/*
 * Pairs one company's info with one application's contract, the shape returned by
 * GetCompanyApplicationAsync.
 */
using System.Runtime.Serialization;
using MiroNor.Configuration.Common.Model;

namespace MiroNor.Configuration.API.Common.Company
{
    [DataContract(Namespace = "")]
    public class CompanyApplicationContract
    {
        [DataMember]
        public CompanyInfoContract Company { get; set; }

        [DataMember]
        public ApplicationContract Application { get; set; }
    }
}

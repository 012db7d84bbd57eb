/*
 * Extends the company contract with the strings listed under Applications, and adds a New that
 * maps an ICompanyInfoDetails, returning null for a null source.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using MiroNor.Configuration.Common.Model;

namespace MiroNor.Configuration.API.Common.Company
{
    [DataContract(Namespace = "")]
    public class CompanyInfoDetailsContract : CompanyInfoContract, ICompanyInfoDetails
    {
        [DataMember]
        public IEnumerable<string> Applications { get; set; } = Enumerable.Empty<string>();


        /// <summary>
        /// Hides the base New. Because both are static, the type named at the call site decides
        /// which one runs, so CompanyInfoContract.New called on details drops Applications.
        /// </summary>
        public static new CompanyInfoDetailsContract New(ICompanyInfoDetails company)
        {
            if (company == null)
            {
                return null;
            }

            return new CompanyInfoDetailsContract
            {
                Cid = company.Cid,
                Domain = company.Domain,
                Name = company.Name,
                FromVersion = company.FromVersion,
                UntilVersion = company.UntilVersion,
                Applications = company.Applications
            };
        }
    }
}

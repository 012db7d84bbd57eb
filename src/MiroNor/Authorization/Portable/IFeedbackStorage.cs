/*
 * Contract for storing a non-null feedback string asynchronously.
 */
using System.Threading.Tasks;
using MiroNor.Common.Annotations;

namespace MiroNor.Authorization.Portable
{
    public interface IFeedbackStorage
    {
        Task AddAsync([NotNull] string feedback);
    }
}

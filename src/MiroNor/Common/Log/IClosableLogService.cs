/*
 * Adds a Close operation to the log service contract, for log services that can be closed.
 */
using System.Diagnostics.CodeAnalysis;
using System.Xml.Serialization;
using MiroNor.Common.Annotations;
using MiroNor.Common.Text;

namespace MiroNor.Common.Log
{
	public interface IClosableLogService : ILogService
	{
		void Close();
	}
}

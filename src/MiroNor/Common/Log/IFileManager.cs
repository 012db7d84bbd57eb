/*
 * Declares file access in Try form: each call returns success and passes any writer, file list or
 * content out.
 */
using System.Collections.Generic;
using System.IO;

namespace MiroNor.Common.Log
{
    public interface IFileManager
    {
        bool TryCreate(string fileName, out TextWriter textWriter);

        bool TryDelete(string fileName);

        bool TryGetFiles(string searchPattern, out IEnumerable<string> files);

        bool TryRead(string fileName, out byte[] content);
    }
}

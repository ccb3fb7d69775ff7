/*
 * File contract exposing a path, description and read-only property list.
 */
using System.Collections.Generic;

namespace CommonLib
{
    public interface IFile
    {
        string Path { get; }
        string Description { get; }
        IReadOnlyList<FileProperty> Properties { get; }
    }
}

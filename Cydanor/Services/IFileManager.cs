namespace Cydanor.Services
{
    /// <summary>
    /// Files kept on the phone: each platform maps a name or URL to a path of its own storage.
    /// </summary>
    public interface IFileManager
    {
        string GetPath(string filePath);

        bool FileExists(string filePath);

        void DeleteFile(string filePath);
    }
}

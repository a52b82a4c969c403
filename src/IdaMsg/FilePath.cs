namespace IdaMsg
{
    /// <summary>
    /// A folder or file location as the database stores it (as XML).
    /// </summary>
    public class FilePath
    {
        public string path;
    }
}

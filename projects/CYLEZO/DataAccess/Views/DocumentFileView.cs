namespace CYLEZO.DataAccess.Views
{
    /// <summary>
    /// Файл документа: вміст у FileBody або, для великих файлів, шлях у FilePath.
    /// </summary>
    public class DocumentFileView
    {
        public int Id { get; set; }
        public string NameFile { get; set; }
        public int Length { get; set; }
        public string FilePath { get; set; }
        public byte[] FileBody { get; set; }
        public string Hash { get; set; }
    }
}

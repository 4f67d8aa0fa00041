/*
 * Data object with the editable settings of an owner document type, matching field for field what
 * UpdateOwnerDocumentType copies. It has no signer list.
 */
namespace CYLEZO.DataAccess.Views
{
    public class OwnerDocumentTypeView : IPrimaryKey
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string UserDocumentTypeOid { get; set; }
        public bool IsParallel { get; set; }
        public bool StrictSignCheck { get; set; }
        public bool AutoSending { get; set; }
        public bool AutoProcessing { get; set; }
        public bool UseOuterProcessor { get; set; }
        public string InDirectoryPath { get; set; }
        public string OutDirectoryPath { get; set; }
        public string StartFileName { get; set; }
        public string FinishFileName { get; set; }
        public string ResultFileName { get; set; }
        public bool DocumentUploading { get; set; }
        public string DocUploadingPath { get; set; }
    }
}

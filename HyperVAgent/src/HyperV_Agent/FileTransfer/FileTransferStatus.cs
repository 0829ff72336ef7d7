/*
 * Progress record for one DD transfer, keyed by FileId and TaskId, that starts at 0 bytes and
 * grows with each chunk. GetFinishedStatus returns a record with Finished true, null ids and 0
 * bytes.
 */
namespace HyperV_Agent.FileTransfer
{
    public class FileTransferStatus
    {
        public string FileId { get; }
        public string TaskId { get; }
        public bool Finished { get; }
        public long BytesTransferred { get; set; }

        public FileTransferStatus(string fileId, string taskId)
        {
            BytesTransferred = 0;
            FileId = fileId;
            TaskId = taskId;
            Finished = false;
        }

        private FileTransferStatus(bool finished)
        {
            Finished = finished;
        }

        public static FileTransferStatus GetFinishedStatus()
        {
            return new FileTransferStatus(true);
        }

        public void UpdateBytesTransferred(long bytesTransferred)
        {
            BytesTransferred += bytesTransferred;
        }
    }
}

/*
 * Pairs a SAS upload URI with its associated FileLink record.
 */
using MELLETIX.Server.Models.melletix;

namespace MELLETIX.Server.Models
{
    public class UploadRequestResponse
    {
        public string SasUri { get; set; }
        public FileLink FileLink { get; set; }
    }

}

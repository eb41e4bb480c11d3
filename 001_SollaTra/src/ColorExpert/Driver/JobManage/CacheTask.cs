/*
 * Carries one cached task: its type code, job id and payload bytes.
 */
namespace SollaTra.ColorExpert.Driver.JobManage
{
    internal class CacheTask
    {
        public int TaskType{ get; set; }

        public int JobId { get; set; }

       public byte[] ObjData { get; set; }
    }
}

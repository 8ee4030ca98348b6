/*
 * Holds a start and an end user id, stored as given with no check that start is not above end.
 */
namespace ObdaLor.Api.Models
{
    public class MassUserIdModel
    {
        public MassUserIdModel()
        {

        }

        public MassUserIdModel(long startId, long endId)
        {
            StartId = startId;
            EndId = endId;
        }

        public long StartId { get; set; }
        public long EndId { get; set; }
    }
}

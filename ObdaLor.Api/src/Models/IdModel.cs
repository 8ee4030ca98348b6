/*
 * Wraps a single long id in an object.
 */
namespace ObdaLor.Api.Models
{
    public class IdModel
    {
        public IdModel()
        {
        }

        public IdModel(long id)
        {
            Id = id;
        }

        public long Id { get; set; }
    }
}

/*
 * Kinds of traffic record, numbered from 0. StaticHelpers.GetTrafficName subtracts one from the id
 * it receives, so id 1 gives "Normal", id 3 gives "Exit" and id 22 gives "Vacation8".
 */
namespace ObdaLor.Api.Definition
{
    public enum TrafficTypes
    {
        Normal          = 0,
        Enter           = 1,
        Exit            = 2,
        ServiceDelay    = 3,
        NotUsed1        = 4,
        NotUsed2        = 5,
        Assignment1     = 6,
        Assignment2     = 7,
        Assignment3     = 8,
        Assignment4     = 9,
        Assignment5     = 10,
        Assignment6     = 11,
        Assignment7     = 12,
        Assignment8     = 13,
        Vacation1       = 14,
        Vacation2       = 15,
        Vacation3       = 16,
        Vacation4       = 17,
        Vacation5       = 18,
        Vacation6       = 19,
        Vacation7       = 20,
        Vacation8       = 21,
    }
}

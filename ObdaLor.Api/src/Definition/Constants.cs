/*
 * The leading three bytes of a gzip stream: two ID bytes, then the deflate method.
 */
namespace ObdaLor.Api.Definition
{
    public class Constants
    {
        public static readonly byte GZIP_0 = 31;

        public static readonly byte GZIP_1 = 139;
        
        public static readonly byte GZIP_2 = 8;
    }
}

using System;
using System.ComponentModel;
using System.Globalization;

namespace Solmevel
{
	/// <summary>
	/// An IPv4 address. Its four bytes are kept in address order (127.0.0.1 is 7F 00 00 01),
	/// which is what BitConverter gives for the address's number on a little-endian machine.
	/// </summary>
	[TypeConverter( typeof( IPv4TypeConverter ) )]
	public class IPv4
	{
		private readonly Byte[] prvBytes;

		/// <param name="bytes">The four bytes in address order.</param>
		/// <param name="copy">True to keep a copy of the array rather than the array itself.</param>
		public IPv4( Byte[] bytes, bool copy )
		{
			prvBytes = copy ? (Byte[])bytes.Clone() : bytes;
		}

		/// <summary>
		/// Accepts only the dotted form ToString gives (no spaces, no leading zeros), so text
		/// converted to IPv4 and back is the same text.
		/// </summary>
		public static bool TryParse( String text, out IPv4 result )
		{
			result = null;
			String[] parts = text.Split( '.' );
			if ( parts.Length != 4 )
			{
				return false;
			}
			Byte[] bs = new Byte[4];
			for ( int i = 0; i < 4; i++ )
			{
				if ( parts[i].Length == 0 || ( parts[i].Length > 1 && parts[i][0] == '0' ) || !Byte.TryParse( parts[i], NumberStyles.None, CultureInfo.InvariantCulture, out bs[i] ) )
				{
					return false;
				}
			}
			result = new IPv4( bs, false );
			return true;
		}

		public UInt32 ToUInt32()
		{
			return BitConverter.ToUInt32( prvBytes, 0 );
		}

		public override String ToString()
		{
			return String.Format( CultureInfo.InvariantCulture, "{0}.{1}.{2}.{3}", prvBytes[0], prvBytes[1], prvBytes[2], prvBytes[3] );
		}
	}
}
